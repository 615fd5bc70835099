/*
 * Demo component that shows web content below a 100-pixel strip reserved for IMGUI buttons. _Start
 * builds its own web view showing a sized YouTube iframe. The buttons instead go through
 * WebViewHandler, and only when ConnectionTester reports a connection. Messages from the page,
 * error callbacks and the "No Connection" notice are all shown in the status GUIText, and its
 * animation is played each time.
 */
using System.Collections;
using UnityEngine;

public class SampleWebView : MonoBehaviour
{
    public string Url;
    public GUIText status;
	public string s_stat = string.Empty;
    WebViewObject webViewObject;
	
	bool _testingConnection = false;
	bool _testedConnection = false;
	bool _hasConnection = false;

	/// <summary>
	/// {0} and {1} receive the pixel width and height computed in _Start.
	/// </summary>
	private string ytHTML = @"
<html>
<body style='margin:0px;padding:0px;background-color:#000000'>
<iframe id='playerId' width={0} height={1} type='text/html' src='http://www.youtube.com/embed/53NcDOliCiM?enablejsapi=0&rel=0&playsinline=1' frameborder='0'></iframe>
</body>
</html>";

	IEnumerator _Start() {
        webViewObject = (new GameObject("WebViewObject")).AddComponent<WebViewObject>();
        // After the page loads, it evaluates script that sends the user agent back through
        // Unity.call, and the first callback then shows it in status.
        webViewObject.Init(
            (msg) => {
                Debug.Log(string.Format("CallFromJS[{0}]", msg));
                status.text = msg;
                status.GetComponent<Animation>().Play();
            },
            true,
            string.Empty,
            (msg) => {
                Debug.Log(string.Format("CallOnError[{0}]", msg));
                status.text = msg;
                status.GetComponent<Animation>().Play();
            },
            (msg) => {
                Debug.Log(string.Format("CallOnLoaded[{0}]", msg));
                webViewObject.EvaluateJS(@"Unity.call('ua=' + navigator.userAgent)");
            },
            true);
		webViewObject.SetMargins(0, 100, 0, 0);

		int _width = Screen.width;
		// Subtracting 100 matches the 100-pixel top margin, so a 1920x1080 screen gives a 1920x980
		// iframe.
		int _height = Screen.height - 100;


        webViewObject.SetVisibility(true);
			webViewObject.LoadHTML(string.Format(ytHTML, (object)_width, (object)_height), string.Empty);
        yield break;
    }

	void OnGUI()
	{
		if (GUI.Button (new Rect(10, 10, 80, 80), "Show Video")) {
			if (webViewObject != null) {
				// Any view built by _Start is removed so it does not stay on screen under the
				// handler's view.
				Destroy (webViewObject.gameObject);
			}

			if (ConnectionTester.Instance.b_hasConnection) {
				WebViewHandler.OpenVideo("53NcDOliCiM", 0, 100, 0, 0);
			} else {
				status.text = "No Connection";
				status.GetComponent<Animation>().Play();
			}
		}

		if (GUI.Button (new Rect(100, 10, 80, 80), "Show URL")) {
			if (webViewObject != null) {
				Destroy (webViewObject.gameObject);
			}

			if (ConnectionTester.Instance.b_hasConnection) {
				WebViewHandler.OpenURL("http://www.google.com", 0, 100, 0, 0);
			} else {
				status.text = "No Connection";
				status.GetComponent<Animation>().Play();
			}

		}

		if (GUI.Button (new Rect(200, 10, 80, 80), "Hide")) {
			WebViewHandler.CloseWebView ();
		}

		// While a test is running, this shows "testing" whatever the last result was.
		GUI.Label(new Rect(300, 20, 500, 100), ConnectionTester.Instance.b_testingConnection ? "Internet: testing" : (ConnectionTester.Instance.b_hasConnection ? "Internet: true" : "Internet: false"));
	}
}
