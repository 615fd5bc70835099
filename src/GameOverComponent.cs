/*
 * Game-over screen. Its return button and the back key both switch to the Result view, and its
 * share button passes the screenshot to ShareController.
 */
using DG.Tweening;
using UnityEngine;

public class GameOverComponent : GenericMenuViewComponent
{
    public GenericMenuViewBtn btn_return;

	public GenericMenuViewBtn btn_shareScreenshot;

	#region Implementation Methods
	protected override void OnBeginShow()
	{
		base.OnBeginShow();

		// Callbacks are rebound every time the screen shows.
		btn_return.SetCallback(()=>
			{
				UIController.Instance.SwitchView(UIView.Result, false, true, false);
			});

		btn_shareScreenshot.SetCallback(ShareController.Instance.ShareScreenshot);
	}

	#region Implementation Methods
	public void LateUpdate()
	{
		if (!isShowing) return;

		if (UIController.Instance.LateUpdate_BackBtn(UIView.GameOver))
		{
			UIController.Instance.SwitchView(UIView.Result, false, true, false);
		}
	}
	#endregion

	#endregion
	#region Debug
	[ContextMenu("Debug")]
	void d_debug()
	{
		
	}
	#endregion
}
