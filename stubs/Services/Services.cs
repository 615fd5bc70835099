// Stand-ins for the company framework's hand-offs to services and devices that are not here (analytics, share sheet,
// leaderboard and its sign-in, push notifications, ad mediation, connection test): each logs what it was asked.
using UnityEngine;

public static class AnalyticsController
{
    public static void LogEvent(string _event) { Debug.Log("Analytics (not here): " + _event); }
    public static void LogEvent(string _event, string _param, double _value) { Debug.Log("Analytics (not here): " + _event + " " + _param + "=" + _value); }
}

public class ShareController
{
    public static readonly ShareController Instance = new ShareController();

    public void ShareText() { Debug.Log("Share sheet (not here): share text"); }
    public void ShareScreenshot() { Debug.Log("Share sheet (not here): share a screenshot"); }
    public void ShareText_Score(int _score) { Debug.Log("Share sheet (not here): share the score " + _score); }
}

// Nobody is signed in to a leaderboard here.
public class SocialController
{
    public static readonly SocialController Instance = new SocialController();

    public bool b_authenicated = false;

    public void ShowLeaderboard() { Debug.Log("Leaderboard (not here): not signed in"); }
}

public class PushNotificationController
{
    static PushNotificationController s_instance;

    public static PushNotificationController GetInstance()
    {
        if (s_instance == null)
        {
            Debug.Log("Push notifications (not here): registered nothing");
            s_instance = new PushNotificationController();
        }
        return s_instance;
    }
}

public class AdNetworkController
{
    public enum BannerPosition { Top, Bottom }
}

public class AdMediationController
{
    static readonly AdMediationController s_instance = new AdMediationController();

    public static AdMediationController GetInstance() { return s_instance; }

    public void showBannerAd(AdNetworkController.BannerPosition _position, string _placement)
    {
        Debug.Log("Ad mediation (not here): banner at " + _position + " for " + _placement);
    }
}

// There is no network test here: the device counts as connected.
public class ConnectionTester
{
    public static readonly ConnectionTester Instance = new ConnectionTester();

    public bool b_hasConnection = true;
    public bool b_testingConnection = false;
}
