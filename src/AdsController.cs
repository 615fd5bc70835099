/*
 * Wraps an ad SDK bridge so the game can show rewarded ("incentivized") and interstitial ads. In
 * the editor, or when d_disable is set, most calls skip the SDK: availability checks report true
 * and a rewarded request pays its callback at once. Awake registers the singleton, restores the
 * session ad count from PlayerPrefs and subscribes to the bridge and session events; OnDestroy
 * undoes both. A rewarded request stores its callback, and bridge events later decide when to
 * invoke it: on completion, or on close if completion came while the ad was on screen. Audio
 * events mute and restore game sound, and Update runs the retry timers.
 */
using UnityEngine;
using System;
using Ixnonia;
using Debug = UnityEngine.Debug;

public class AdsController : MonoBehaviour
{
	#region Public fields

	/// <summary>
	/// Raised by ShowBanner right after the bridge has been asked to show the banner.
	/// </summary>
	public static System.Action OnShowBanner;
	public static System.Action OnHideBanner;

	public bool b_showBanner;

	/// <summary>
	/// Time.time of the last ad request of either kind, or of SDK initialisation; f_lastAdsInterval
	/// measures from here.
	/// </summary>
	public float f_lastAdsShownTime;
	/// <summary>
	/// Reset to 0 whenever an ad is requested.
	/// </summary>
	public int i_games;
	/// <summary>
	/// Rewarded ads requested this session; written to PlayerPrefs key "session_ads" on every
	/// request so it survives a restart until _OnSessionEnd reports and resets it.
	/// </summary>
	public int i_incentiveAdsCurrentSession;

	public float f_retryIncentiveAdsTimer;
	public float f_retryInterstitialAdsTimer;
	/// <summary>
	/// Seconds Update waits after RetryIncentivizedAfter or RetryInterstitialAfter before it
	/// reloads.
	/// </summary>
	public float f_retryAdsInterval = 10f;
	public bool b_retryIncentiveAds;
	public bool b_retryInterstitialAds;

	/// <summary>
	/// True from ShowIncentivizedAd until the ad closes or fails; decides whether a completion pays
	/// at once or waits for close.
	/// </summary>
	public bool b_showingAds_inc;
	public bool b_showingAds_int;
	/// <summary>
	/// Set when completion arrives while the rewarded ad is still showing, so
	/// _OnIncentivizedAdClosed pays the reward.
	/// </summary>
	public bool b_rewardedAds;

	/// <summary>
	/// Static, so it affects every instance and is not reset by Awake.
	/// </summary>
	public static bool d_disable;

	#endregion

	#region Public fields - Properties

	public static AdsController Instance { get; private set; }

	/// <summary>
	/// Seconds since the last ad, e.g. an ad shown at Time.time 100 read at 130 gives 30.
	/// </summary>
	public float f_lastAdsInterval { get { return Time.time - f_lastAdsShownTime; } }

	#endregion

	#region Private fields

	/// <summary>
	/// Only one rewarded request is tracked; a new ShowIncentivizedAd replaces the stored callback.
	/// </summary>
	private Action _a_incentivizedAdCompleted;
	private Action _a_incentivizedAdFailed;

	private bool _readyShowInter;

	#endregion

	#region Public methods

	public bool CanShowIncentivizedAd()
	{
		if(Application.isEditor || d_disable)
		{
			return true;
		}
		return ASCSDKBridge.Instance.CanShowVideoAd();
	}

	/// <summary>
	/// Stores the callback, marks the ad as showing and clears b_rewardedAds before asking the
	/// bridge, so completion and close events from this ad pair up with this request.
	/// </summary>
	public void ShowIncentivizedAd(System.Action _callback)
	{
		if(Application.isEditor || d_disable)
		{
			// Called synchronously here; no counters, PlayerPrefs or PlayerData change in this
			// path.
			_callback();
			return;
		}

		Log("ShowIncentivzedAd");

		_a_incentivizedAdCompleted = _callback;
		_a_incentivizedAdFailed = null;

		b_showingAds_inc = true;
		b_rewardedAds = false;

		ASCSDKBridge.Instance.ShowVideoAd();

		// This bookkeeping runs as soon as the ad is requested, whether or not the viewer later
		// finishes it.
		i_games = 0;
		f_lastAdsShownTime = Time.time;
		i_incentiveAdsCurrentSession++;
		PlayerPrefs.SetInt("session_ads", i_incentiveAdsCurrentSession);
		PlayerData.Instance.i_watchedAds++;
		PlayerData.Save();
	}

	public bool IsLoadingIncentivizedAd()
	{
		if(Application.isEditor || d_disable)
		{
			return false;
		}
		return false;
	}

	public bool CanShowInterstitialAd()
	{
		if(Application.isEditor || d_disable)
		{
			return true;
		}
		return ASCSDKBridge.Instance.CanShowInterstitialAd();
	}

	public void ShowInterstitialAd()
	{
		if(Application.isEditor || d_disable)
		{
			return;
		}

		if(CanShowInterstitialAd())
		{
			Log("ShowInterstitialAd");
			if(!Application.isEditor)
			{
				b_showingAds_int = true;
				ASCSDKBridge.Instance.ShowInterstitialAd();
			}
			// Resets the interval clock only when an interstitial was actually available and
			// requested.
			i_games = 0;
			f_lastAdsShownTime = Time.time;
		}
	}

	public void LoadIncentivized()
	{
		if(Application.isEditor || d_disable)
		{
			return;
		}
	}

	public void RetryIncentivizedAfter()
	{
		if(Application.isEditor || d_disable)
		{
			return;
		}
		LogError("Retry loading incentivized ads after: " + f_retryAdsInterval);
		// Arms the timer in Update; resetting it to 0 restarts the full wait even if a retry was
		// already pending.
		b_retryIncentiveAds = true;
		f_retryIncentiveAdsTimer = 0f;
	}

	public void LoadInterstitial()
	{
		if(Application.isEditor || d_disable)
		{
			return;
		}
	}

	public void RetryInterstitialAfter()
	{
		if(Application.isEditor)
		{
			return;
		}
		LogError("Retry loading interstitial ads after: " + f_retryAdsInterval);
		b_retryInterstitialAds = true;
		f_retryInterstitialAdsTimer = 0f;
	}

	public void HideBanner()
	{
		if(Application.isEditor)
		{
			return;
		}

		if(!b_showBanner)
		{
			return;
		}
	}

	public void ShowBanner()
	{
		ASCSDKBridge.Instance.ShowBanner();
		if(OnShowBanner != null) OnShowBanner();
	}

	/// <summary>
	/// Called from Awake; each subscription here is mirrored in removeListeners, and calling this
	/// twice without removing would subscribe every handler twice.
	/// </summary>
	public void addListeners()
	{
		Debug.Log("AC:  addListeners");
		ASCSDKBridge.OnInited += _OnInited;
		ASCSDKBridge.OnIncentivizedAdCompleted += _OnIncentivizedAdCompleted;
		ASCSDKBridge.OnIncentivizedAdClosed += _OnIncentivizedAdClosed;
		ASCSDKBridge.OnIncentivizedAdFailedShowing += _OnIncentivizedAdFailedShowing;
		ASCSDKBridge.OnIncentivizedAdIncompleted += _OnIncentivizedAdIncompleted;
		ASCSDKBridge.OnInterstitialShowed += _OnInterstitialShowed;
		ASCSDKBridge.OnInterstitialFailedShowing += OnInterstitialFailedShowing;
		ASCSDKBridge.OnInterstitialFailedLoading += OnInterstitialFailedLoading;
		SessionController.OnSessionEnd += _OnSessionEnd;
		ASCSDKBridge.OnInterstitialAudioStarted += onInterstitialAudioStarted;
		ASCSDKBridge.OnIncentivizedAdAudioStarted += onIncentivizedAdAudioStarted;
		ASCSDKBridge.OnVideoAudioStarted += onVideoAudioStarted;
		ASCSDKBridge.OnInterstitialAudioFinished += onInterstitialAudioFinished;
		ASCSDKBridge.OnIncentivizedAdAudioFinished += onIncentivizedAdAudioFinished;
		ASCSDKBridge.OnVideoAudioFinished += onVideoAudioFinished;
	}

    public void removeListeners()
	{
		Debug.Log("AC:  removeListeners");
		ASCSDKBridge.OnInited -= _OnInited;
		ASCSDKBridge.OnIncentivizedAdCompleted -= _OnIncentivizedAdCompleted;
		ASCSDKBridge.OnIncentivizedAdClosed -= _OnIncentivizedAdClosed;
		ASCSDKBridge.OnIncentivizedAdFailedShowing -= _OnIncentivizedAdFailedShowing;
		ASCSDKBridge.OnIncentivizedAdIncompleted -= _OnIncentivizedAdIncompleted;
		ASCSDKBridge.OnInterstitialShowed -= _OnInterstitialShowed;
		ASCSDKBridge.OnInterstitialFailedShowing -= OnInterstitialFailedShowing;
		ASCSDKBridge.OnInterstitialFailedLoading -= OnInterstitialFailedLoading;
		SessionController.OnSessionEnd -= _OnSessionEnd;
		ASCSDKBridge.OnInterstitialAudioStarted -= onInterstitialAudioStarted;
		ASCSDKBridge.OnIncentivizedAdAudioStarted -= onIncentivizedAdAudioStarted;
		ASCSDKBridge.OnVideoAudioStarted -= onVideoAudioStarted;
		ASCSDKBridge.OnInterstitialAudioFinished -= onInterstitialAudioFinished;
		ASCSDKBridge.OnIncentivizedAdAudioFinished -= onIncentivizedAdAudioFinished;
		ASCSDKBridge.OnVideoAudioFinished -= onVideoAudioFinished;
	}

	#endregion

	#region Private methods

	/// <summary>
	/// Starts the ad interval clock at SDK readiness and allows the banner.
	/// </summary>
	private void _OnInited()
	{
        LoadIncentivized();
        f_lastAdsShownTime = Time.time;
		b_showBanner = true;
	}

	private void _OnIncentivizedAdCompleted()
	{
		Debug.Log("_OnIncentivizedAdCompleted");

		// Completion after the ad already closed pays immediately; during display it only records
		// the reward for the close handler.
		if(!b_showingAds_inc)
		{
			Log("_OnIncentivizedAdCompleted");
			Utils.Callback(_a_incentivizedAdCompleted);
		}
		else
		{
			b_rewardedAds = true;
		}
	}

	private void _OnIncentivizedAdClosed()
	{
        Debug.Log("_OnIncentivizedAdClosed");
		LoadIncentivized();

		// Cleared before the check so a completion arriving after close takes the immediate path.
		b_showingAds_inc = false;

		if(b_rewardedAds)
		{
			Log("_OnIncentivizedAdCompleted");
			Utils.Callback(_a_incentivizedAdCompleted);
		}
	}

	private void _OnIncentivizedAdFailedShowing()
	{
		Debug.LogWarning("_OnIncentivizedAdFailedLoading");

		Log("_OnIncentivizedAdFailedLoading");
		// Drops the stored reward callback so this failed request's reward is not kept for a later
		// event.
		_a_incentivizedAdCompleted = null;
		Utils.Callback(_a_incentivizedAdFailed);
		_a_incentivizedAdFailed = null;

		b_showingAds_inc = false;

		LoadIncentivized();
	}

	private void _OnIncentivizedAdIncompleted()
	{
		Debug.LogWarning("_OnIncentivizedAdIncompleted");

		Log("_OnIncentivizedAdIncompleted");
		_a_incentivizedAdCompleted = null;
		Utils.Callback(_a_incentivizedAdFailed);
		_a_incentivizedAdFailed = null;

		b_showingAds_inc = false;
		LoadIncentivized();
	}

	private void _OnInterstitialShowed()
	{
		Log("_OnInterstitialShowed");
		b_showingAds_int = false;
		LoadInterstitial();
	}

	private void OnInterstitialFailedShowing()
	{
		Log("OnInterstitialFailedShowing");

		b_showingAds_int = false;
		LoadInterstitial();
	}

	private void OnInterstitialFailedLoading()
	{
		Log("OnInterstitialFailedLoading");

		LoadInterstitial();
	}

	private void OnInterstitialFinishedLoaded()
	{
		// The flag is cleared before showing so one load event triggers at most one interstitial.
		if(_readyShowInter) 
		{
			_readyShowInter = false;
			ShowInterstitialAd();
		}
	}

	private void _OnSessionEnd()
	{
		Log("_OnSessionEnd");
		// Reports the session count, then zeroes it in memory and in PlayerPrefs.
		AnalyticsController.LogEvent("session_ads", "times", i_incentiveAdsCurrentSession);
		i_incentiveAdsCurrentSession = 0;
		PlayerPrefs.SetInt("session_ads", i_incentiveAdsCurrentSession);
		
	}

	/// <summary>
	/// Each ad kind's audio-start handler mutes and its audio-finish handler restores, through
	/// AudioSet.
	/// </summary>
	private void onInterstitialAudioStarted()
	{
		Log("onInterstitialAudioStarted");
		AudioSet.MuteAudioSetting();
	}

	private void onIncentivizedAdAudioStarted()
	{
		Log("onIncentivizedAdAudioStarted");
		AudioSet.MuteAudioSetting();
	}

	private void onVideoAudioStarted()
	{
		Log("onVideoAudioStarted");
		AudioSet.MuteAudioSetting();
	}

	private void onInterstitialAudioFinished()
	{
		Log("onInterstitialAudioFinished");
		AudioSet.ReturnAudioSetting();
	}

	private void onIncentivizedAdAudioFinished()
	{
		Log("onIncentivizedAdAudioFinished");
		AudioSet.ReturnAudioSetting();
	}

	private void onVideoAudioFinished()
	{
		Log("onVideoAudioFinished");
		AudioSet.ReturnAudioSetting();
	}

	#endregion

	#region Unity lifecycle

	void Awake()
	{
		Instance = this;
		// Restores the count saved by ShowIncentivizedAd, so a restart mid-session keeps it.
		i_incentiveAdsCurrentSession = PlayerPrefs.GetInt("session_ads", 0);
		addListeners();
	}

	void Start()
	{
	}

	void OnDestroy()
	{
		removeListeners();
		// Cleared after unsubscribing so callers of Instance see null once this object is
		// destroyed.
		Instance = null;
	}

	void Update()
	{
		if(b_retryIncentiveAds)
		{
			f_retryIncentiveAdsTimer += Time.deltaTime;
			// Example: with the 10 s interval, the timer must pass 10 s; the flag is cleared first
			// so the reload runs once.
			if(f_retryIncentiveAdsTimer > f_retryAdsInterval)
			{
				LogError("Retry loading incentivized ads");
				b_retryIncentiveAds = false;
				LoadIncentivized();
			}
		}
		if(b_retryInterstitialAds)
		{
			f_retryInterstitialAdsTimer += Time.deltaTime;
			if(f_retryInterstitialAdsTimer > f_retryAdsInterval)
			{
				LogError("Retry loading interstitial ads");
				b_retryInterstitialAds = false;
				LoadInterstitial();
			}
		}

	}

	#endregion

	/// <summary>
	/// These three logging methods discard their argument; only the direct Debug calls produce
	/// output.
	/// </summary>
	public void LogError(object _obj)
	{
	}

	public void Log(object _obj)
	{
	}

	public void LogWarning(object _obj)
	{
	}

	#region Debug

	[ContextMenu("Debug")]
	void d_debug()
	{
	}
	#endregion
}
