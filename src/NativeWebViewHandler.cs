/*
 * Singleton with URL and video methods. In the Unity editor the open methods only log a message,
 * and canOpenURL always returns false.
 */
using UnityEngine;

public class NativeWebViewHandler : Singleton<NativeWebViewHandler>
{
	public void openURL(string url)
	{
		if (!Application.isEditor)
		{
		}
		else
		{
			Debug.Log("WebViewHandler:: Cannot open WebView in Editor.");
		}
	}

	public bool canOpenURL(string url)
	{
		return false;
	}
	
	public void openVideo(string ID)
	{
		if (!Application.isEditor)
		{
		}
		else
		{
			Debug.Log("WebViewHandler:: Cannot open WebView in Editor.");
		}
	}
}
