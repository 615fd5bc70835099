using UnityEngine;

public class AppstoreTestScene : MonoBehaviour
{	
	public string m_appID_IOS = "YOUR_APP_STORE_ID"; // Use https://developer.apple.com/ to find the ID for your app
	public string m_appID_Android = "com.example.app"; // Use the "Bundle ID" of your app in Unity under Edit->Settings->"Player Settings"

	public void OnButtonClick(string buttonName)
	{
		if (buttonName == "ViewApp")
		{
			if (!Application.isEditor)
			{
				#if UNITY_IPHONE
					Singleton<AppstoreHandler>.Instance.openAppInStore(m_appID_IOS);
				#elif UNITY_ANDROID
					Singleton<AppstoreHandler>.Instance.openAppInStore(m_appID_Android);
				#endif
			}
			else
			{
				Debug.Log("AppstoreTestScene:: Cannot view app in Editor.");
			}
		}
	}
}
