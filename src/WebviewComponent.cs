/*
 * Shows a video in a native web view placed over a UI widget. InitVideo stores the video ID and
 * wires the close button. When showing finishes, the widget's screen rectangle is turned into edge
 * margins for the web view. The back button, checked in LateUpdate, runs the same close callback.
 */
using Ixnonia;
using UnityEngine;

public class WebviewComponent : GenericMenuViewComponent
{
	[Space(20)]
	public UIWidget wid_video;

	[Space(20)]
	public GenericMenuViewBtn btn_close;

	[Space(20)]
	public string s_ytID;

	public void InitVideo(string _s)
	{
		s_ytID = _s;
		btn_close.SetCallback(delegate
		{
			WebViewHandler.CloseWebView();
			UIController_MP.Instance.Char_SkillPreview_Close();
		});
	}

	protected override void OnFinishShow()
	{
		base.OnFinishShow();

		Vector3[] corners = wid_video.worldCorners;
		// NGUI world corners are ordered bottom-left, top-left, top-right, bottom-right.
		float left = UICamera.mainCamera.WorldToScreenPoint(corners[0]).x;
		float right = UICamera.mainCamera.WorldToScreenPoint(corners[2]).x;
		float top = UICamera.mainCamera.WorldToScreenPoint(corners[1]).y;
		float bottom = UICamera.mainCamera.WorldToScreenPoint(corners[0]).y;

		// Each margin is the distance from a screen edge plus a 15 px inset. For example, a widget
		// spanning x 100 to 900 on a 1080-wide screen gives left 115 and right 195.
		int i_left = (int)left + 15;
		int i_right = (int)(Screen.width - right) + 15;
		int i_bottom = (int)(Screen.height - top) + 15;
		int i_top = (int)bottom + 15;

		WebViewHandler.OpenVideo(s_ytID, i_left, i_bottom, i_right, i_top);
	}

	void LateUpdate()
	{
		if(!isShowing)
		{
			return;
		}

		if(UIController.Instance.LateUpdate_BackBtn(UIView.Webview))
		{
			btn_close.a_callback.Invoke();
		}
	}

	#region DEBUG

	[ContextMenu("Debug")]
	void d_debug()
	{
	}

	#endregion
}
