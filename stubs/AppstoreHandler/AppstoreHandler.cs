// Stand-in for the app-store link plugin (AppstoreHandler): opens the store page of an app through Application.OpenURL.
using UnityEngine;

public class AppstoreHandler : MonoBehaviour
{
    public void openAppInStore(string appID)
    {
        if (Application.platform == RuntimePlatform.IPhonePlayer)
            Application.OpenURL("itms-apps://itunes.apple.com/app/id" + appID);
        else
            Application.OpenURL("market://details?id=" + appID);
    }
}
