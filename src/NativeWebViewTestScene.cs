using UnityEngine;

public class NativeWebViewTestScene : MonoBehaviour
{	
	public string m_url = "https://www.facebook.com/pages/examplepage";

	public void OnButtonClick(string buttonName)
	{
		if (buttonName == "ViewWebsite")
		{
			if (!Application.isEditor)
			{
				#if (UNITY_IPHONE || UNITY_ANDROID || UNITY_WP8)
					Singleton<NativeWebViewHandler>.Instance.openURL(m_url);
				#endif
			}
			else
			{
				Debug.Log("WebViewTestScene:: Cannot view WebView in Editor.");
			}
		}
	}
}
