/*
 * Bridges the game to the ASCSDKInterface singleton. It starts the SDK and forwards purchases,
 * video and interstitial ad requests, rating, exit and gift-code redemption. It turns the SDK's
 * callbacks into static Action events and into calls on IAPController. Init must be called
 * explicitly; it configures the SDK, and one second later InitAds raises OnInited and
 * OnBannerLoaded. Awake publishes the instance, Start installs the video and payment callbacks,
 * and OnDestroy clears the video callback and the instance.
 */
using System;
using UnityEngine;
using Ixnonia;

public class ASCSDKBridge : MonoBehaviour
{
    public static ASCSDKBridge Instance  { get; private set; }

    public static Action OnInited;
    public static Action OnIncentivizedAdCompleted;
    public static Action OnIncentivizedAdClosed;
    public static Action OnIncentivizedAdFailedShowing;
    public static Action OnIncentivizedAdIncompleted;
    public static Action OnInterstitialShowed;
    public static Action OnInterstitialFailedShowing;
    public static Action OnInterstitialFailedLoading;
    public static Action OnInterstitialAudioStarted;
    public static Action OnIncentivizedAdAudioStarted;
    public static Action OnVideoAudioStarted;
    public static Action OnInterstitialAudioFinished;
    public static Action OnIncentivizedAdAudioFinished;
    public static Action OnVideoAudioFinished;
    public static Action OnBannerLoaded;
    public static Action OnBannerShowInit;

    /// <summary>
    /// Holds the callback from the most recent GiftCode call; a new call replaces it, so only the
    /// latest request receives a result.
    /// </summary>
    public System.Action<bool, int> _gift_callback;

    /** PUBLIC **/

    public void Init ()
    {
        Debug.LogError ("ASCSDK: Init");

        ASCSDKInterface.Instance.Init();

        // The gift handler is installed here rather than in addListeners, so gift results are
        // handled only once Init has run; the login and logout handlers are set to do nothing.
        ASCSDKInterface.Instance.OnGetGiftInfo = new ASCSDKInterface.GetGiftInfo(OnGetGiftInfo);
        ASCSDKInterface.Instance.OnLoginSuc = (ASCLoginResult result) => { };
        ASCSDKInterface.Instance.OnLogout = () => { };

        // Reports game data of type 3 right after SDK setup; Quit reports type 5 after asking the
        // SDK to exit.
        SubmitGameDataAfferent(3);

        // InitAds runs one second after Init and schedules ShowBannerInit a second later, so
        // banner setup starts about two seconds after Init.
        Invoke("InitAds", 1f);
    }

    void SubmitGameDataAfferent(int type)
    {
        var _extraGameData = new ASCExtraGameData();
        _extraGameData.dataType = type;
        ASCSDKInterface.Instance.SubmitGameData(_extraGameData);
    }

    void InitAds ()
    {
        Debug.LogError("ASCSDK: Init Ads");

        Invoke("ShowBannerInit", 1f);

        onInited();
    }
    
    public void InitiatePurchase (CN_PB.Product _p)
    {
        Debug.LogError("ASCSDK: Purchase: " + _p.id);
        ASCPayParams pay = new ASCPayParams();

        pay.productId = _p.id;
        pay.productName = _p.s_name;
        pay.productDesc = _p.s_desc;
        // The cast to int drops any fraction, so an f_cost of 6.99 is sent as price 6; each
        // request buys one unit, and the server, role and notify fields are left empty.
        pay.price = (int)_p.f_cost;
        pay.buyNum = 1;
        pay.coinNum = 0;
        pay.serverId = string.Empty;
        pay.serverName = string.Empty;
        pay.roleId = string.Empty;
        pay.roleName = string.Empty;
        pay.roleLevel = 1;
        pay.payNotifyUrl = string.Empty;
        pay.vip = string.Empty;

        ASCSDKInterface.Instance.Pay(pay);
    }

    public bool CanShowVideoAd()
    {
        bool result = ASCSDKInterface.Instance.GetVideoFlag();

        return result;
    }

    public void ShowVideoAd ()
    {
        Debug.LogError ("ASCSDK: ShowVideoAd");
        ASCSDKInterface.Instance.ShowVideo();
    }

    public bool CanShowInterstitialAd()
    {
        var result = ASCSDKInterface.Instance.GetIntersFlag();

        return result;
    }

    public void ShowInterstitialAd ()
    {
        Debug.LogError ("ASCSDK: ShowInterstitialAd");

        // OnInterstitialShowed is raised right after the request is handed to the SDK, without
        // waiting for any SDK report that the ad appeared.
        ASCSDKInterface.Instance.ShowInters("0");

        Utils.Callback(OnInterstitialShowed);
    }

    public void ShowBannerInit ()
    {
    }

    public void ShowBanner ()
    {
        Debug.LogError("ASCSDK: ShowBanner");
    }

    public bool ShowingBanner ()
    {
        return true;
    }

    public void ToRating ()
    {
        // The rating screen opens only when the SDK's rate flag is set; otherwise the call does
        // nothing.
        if (ASCSDKInterface.Instance.GetRateFlag())
        {
            ASCSDKInterface.Instance.Evaluation();
        }
    }

    public void Quit ()
    {
        ASCSDKInterface.Instance.SDKExit();

        SubmitGameDataAfferent(5);
    }

    public void GiftCode (string _s, System.Action<bool, int> _callback)
    {
        _gift_callback = _callback;
       ASCSDKInterface.Instance.ExchangeGift(_s);
    }
  
    /** PRIVATE **/
    
    void OnGetGiftInfo(int propNumber, string msg, GiftBagType type)
    {
        // A msg of "0" ends the request with (false, 0), whatever the gift type.
        if (msg == "0")
        {
           // 兑换失败               
           Utils.Callback<bool, int>(_gift_callback, false, 0);
           return;
        }
        // Each listed gift type passes (true, propNumber); a type outside these cases invokes no
        // callback at all.
        switch(type)
        {
            case GiftBagType.Golds:
               // 元宝数量
               Utils.Callback<bool,int>(_gift_callback, true ,propNumber);
               break;
            case GiftBagType.Diamonds:
               // 钻石数量
               Utils.Callback<bool,int>(_gift_callback, true, propNumber);
               break;
            case GiftBagType.Other:
               // 其他道具数量
                Utils.Callback<bool,int>(_gift_callback, true, propNumber);
               break;
        }
    }

    public void onInited()
    {
        Utils.Callback(OnInited);
        Utils.Callback(OnBannerLoaded);
    }

    public void onPlayVideoSuc (bool _success)
    {
        Debug.Log("onPlayVideoSuc "+_success);

        // Both outcomes raise OnIncentivizedAdClosed after the result event, so listeners always
        // see the close after completed or incompleted.
        if (_success)
        {
            Utils.Callback(OnIncentivizedAdCompleted);
            Utils.Callback(OnIncentivizedAdClosed);
        }
        else
        {
            Utils.Callback(OnIncentivizedAdIncompleted);
            Utils.Callback(OnIncentivizedAdClosed);
        }
    }

    public void onPaySuc (string _id, bool _success)
    {
        if (_success)
        {
            IAPController.GetInstance().ProcessPurchase(_id);
        }
        else
        {
            IAPController.GetInstance().OnPurchaseFailed(_id);
        }
    }

    /** MONO **/

    public void addListeners ()
    {
        // Any status other than Complete is treated as an unfinished video.
        ASCSDKInterface.Instance.OnVideoCallBack = (CallBackStatus status) =>
        {
            if (status == CallBackStatus.Complete)
            {
                onPlayVideoSuc(true);
            }
            else
            {
                onPlayVideoSuc(false);
            }
        };

        ASCSDKInterface.Instance.OnPayCallBack = (CallBackStatus status, int productId) =>
        {
          if (status == CallBackStatus.Complete)
          {
            // The SDK reports the product id as an int; its decimal string must match the id that
            // IAPController uses for the product.
            onPaySuc(productId.ToString(), true);
          }
          else
          {
             onPaySuc(productId.ToString(), false);
           }
        };
    }

    public void removeListeners ()
    {
        ASCSDKInterface.Instance.OnVideoCallBack = null;
    }

    void Awake ()
    {
        Instance = this;
    }
    
    void Start ()
    {
        addListeners ();
    }

    void OnDestroy ()
    {
        removeListeners ();

        Instance = null;
    }

    void Update ()
    {
        
    }

    

    [ContextMenu("Debug")]
    void d_debug ()
    {
        // Editor context-menu entry that redeems a fixed code and logs the resulting pair.
        GiftCode("yy3f60", (_b, _i) =>
        {
            Debug.LogError(_b+" "+_i);
        });
    }
}
