/*
 * Keeps a single shared web view, held in a static field, that can show either a URL or a YouTube
 * embed. OpenURL and OpenVideo both call NewWebView, which first closes the current view, then
 * creates, sets up and shows a new one with the given margins. CloseWebView hides the view and
 * destroys it.
 */
using System;
using UnityEngine;

public class WebViewHandler : MonoBehaviour
{
	/// <summary>
	/// Shared by every caller, so opening any content replaces whatever view was showing.
	/// </summary>
	public static WebViewObject webViewObject;

	private static string _ytHTML = @"
<html>
	<body style='margin:0px;padding:0px;background-color:#000000'>
		<iframe id='playerId' width='100%' height='100%' type='text/html' src='http://www.youtube.com/embed/{0}?enablejsapi=0&rel=0&playsinline=1' frameborder='0'></iframe>
	</body>
</html>
";

	public WebViewHandler()
    {
    }

	public static void OpenURL(string _URL, int _margin_left = 0, int _margin_top = 0, int _margin_right = 0, int _margin_bottom = 0)
	{
		webViewObject = WebViewHandler.NewWebView (_margin_left, _margin_top, _margin_right, _margin_bottom);

		if (_URL.StartsWith ("http")) {
			webViewObject.LoadURL (_URL.Replace (" ", "%20"));
		}
	}

	public static void OpenVideo(string _ytID, int _margin_left = 0, int _margin_top = 0, int _margin_right = 0, int _margin_bottom = 0) {
		webViewObject = WebViewHandler.NewWebView (_margin_left, _margin_top, _margin_right, _margin_bottom);

		// The ID is placed into the embed URL, and the iframe fills the whole view.
		webViewObject.LoadHTML(string.Format(_ytHTML, (object)_ytID), string.Empty);
	}

	public static WebViewObject NewWebView(int _margin_left = 0, int _margin_top = 0, int _margin_right = 0, int _margin_bottom = 0) {
		// Closing first keeps only one view alive, because the static field is about to be
		// overwritten.
		WebViewHandler.CloseWebView ();

		webViewObject = (new GameObject("WebViewObject")).AddComponent<WebViewObject>();
		webViewObject.Init(
			(msg) => {
			},
			true,
			string.Empty,
			(msg) => {
			},
			(msg) => {
				webViewObject.EvaluateJS(@"Unity.call('ua=' + navigator.userAgent)");
			},
			true);

		webViewObject.SetMargins(_margin_left, _margin_top, _margin_right, _margin_bottom);
		webViewObject.SetVisibility(true);

		return webViewObject;
	}

	public static void CloseWebView() {
		if (webViewObject != null) {
			webViewObject.SetVisibility(false);
			// The field is not cleared here, but Unity's overloaded == treats the destroyed object
			// as null, so a second close call does nothing.
			DestroyImmediate (webViewObject.gameObject);
		}
	}

	public void addListeners()
	{
	}

	public void removeListeners()
	{
	}

	void Awake()
	{
	}

	void Start()
	{
		addListeners();
	}

	void OnDestroy()
	{
		removeListeners();
	}

	// Update is called once per frame
	void Update()
	{
	}

	[ContextMenu("Debug")]
	void d_debug ()
	{
	}
}
