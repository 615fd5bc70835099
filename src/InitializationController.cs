/*
 * Boots the app. Awake shows go_cn and hides go_us. Start enables logging, initializes the push,
 * SDK and store services, begins login and the remote-config fetch, and subscribes to the fetch's
 * completed and failed events. The first of either event or the 10-second wait in Start calls
 * startGame. startGame unsubscribes, applies runtime settings, loads the "start" scene and raises
 * OnFinishedLoading.
 */
using Newtonsoft.Json;
using UnityEngine;
using System.Collections;
using DG.Tweening;

public class InitializationController : MonoBehaviour {
	
    public System.Action OnFinishedLoading;

    public GameObject go_cn;
    public GameObject go_us;

    void Awake() {
        go_cn.SetActive(true);
        go_us.SetActive(false);
    }

	
	// Use this for initialization
	IEnumerator Start () {
        if (Application.isEditor || Debug.isDebugBuild) {
            Debug.Log("Debug Log: true");
            Debug.logger.logEnabled = true;
        } else {
            Debug.Log("Debug Log: false");
            Debug.logger.logEnabled = false;
        }
        Debug.logger.logEnabled = true;

        Screen.fullScreen = true;

        addListeners();

        PushNotificationController.GetInstance();
        ASCSDKBridge.Instance.Init();
        IAPController.GetInstance().InitIAP();

        // Login's success and failure callbacks are empty, so startup does not wait on its result.
        ClientServerController.Instance.Login(() => { }, (i, s) => { });

        RemoteServiceController.GetRemoteAppConfig();

        Debug.Log("Start: " + Time.realtimeSinceStartup);

        // If neither remote-config event has fired within 10 seconds, the game starts anyway with
        // the config marked as failed.
        yield return new WaitForSeconds(10.0f);
        
        print("!! RemoteServiceController not yet trigger callback, start game directly");
        startGame(true);
    }        

    void addListeners() {
        RemoteServiceController.OnGetRemoteAppConfigCompleted += onAppConfigLoaded;
        RemoteServiceController.OnGetRemoteAppConfigFailed += onAppConfigLoadedFailed;
    }

    void removeListeners() {
        RemoteServiceController.OnGetRemoteAppConfigCompleted -= onAppConfigLoaded;
        RemoteServiceController.OnGetRemoteAppConfigFailed -= onAppConfigLoadedFailed;
    }

    void onAppConfigLoaded() {
        startGame();
    }

    void onAppConfigLoadedFailed(string error) {
        startGame();
    }

    void startGame(bool failedRemoteConfig = false) {
        // Unsubscribing first means a later config event cannot call startGame again.
        removeListeners();

        if (Application.internetReachability == NetworkReachability.NotReachable) {
            AnalyticsController.LogEvent("offline_launch");
        }

        if (failedRemoteConfig) {
            RemoteServiceController.ForceGetRemoteAppConfigFailed();
        }

        Application.targetFrameRate = 60;

        string t1 = JsonConvert.SerializeObject(new Progress());

        DOTween.Init(true, false, LogBehaviour.ErrorsOnly);
        // Sets room for 2000 tweeners and 2000 sequences.
        DOTween.SetTweensCapacity(2000, 2000);

        PhotonNetwork.BackgroundTimeout = 3f;

        Debug.Log("Device Model: " + SystemInfo.deviceModel);
        Debug.Log("Load start: " + Time.realtimeSinceStartup);

        Application.LoadLevel("start");
        // OnFinishedLoading is raised in the same call that requests the scene load.
        if (OnFinishedLoading != null) {
            OnFinishedLoading();
        }
    }

    [ContextMenu("test")]
    public void d_test() {

    }
}
