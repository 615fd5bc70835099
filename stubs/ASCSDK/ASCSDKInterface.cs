// Stand-in for the publisher SDK (ASCSDKInterface): login, payment, ads, rating, exit and gift codes are not here.
// Its callbacks carry the game's own enums CallBackStatus and GiftBagType (Enum.cs), which the stand-in library cannot
// see, so the game's project compiles this folder. A payment always answers unpaid (only a test may set
// d_answerPaid), a gift code is refused, a rewarded video reports that it was watched.
using System;
using System.Collections;
using UnityEngine;

public class ASCLoginResult
{
}

public class ASCExtraGameData
{
	public int dataType;
}

public class ASCPayParams
{
	public int productId;
	public string productName;
	public string productDesc;
	public int price;
	public int buyNum;
	public int coinNum;
	public string serverId;
	public string serverName;
	public string roleId;
	public string roleName;
	public int roleLevel;
	public string payNotifyUrl;
	public string vip;
}

public class ASCSDKInterface : MonoBehaviour
{
	public delegate void GetGiftInfo(int propNumber, string msg, GiftBagType type);

	/// <summary>
	/// For tests only: makes Pay answer paid. Off by default; nothing in the game sets it.
	/// </summary>
	public static bool d_answerPaid;

	static ASCSDKInterface s_instance;

	public static ASCSDKInterface Instance
	{
		get
		{
			if (s_instance == null)
			{
				GameObject _go = new GameObject("ASCSDKInterface");
				_go.hideFlags = HideFlags.HideInHierarchy;
				DontDestroyOnLoad(_go);
				s_instance = _go.AddComponent<ASCSDKInterface>();
			}
			return s_instance;
		}
	}

	public GetGiftInfo OnGetGiftInfo;
	public Action<ASCLoginResult> OnLoginSuc;
	public Action OnLogout;
	public Action<CallBackStatus> OnVideoCallBack;
	public Action<CallBackStatus, int> OnPayCallBack;

	public void Init() { Debug.Log("ASCSDK (not here): init"); }

	public void SubmitGameData(ASCExtraGameData _data) { Debug.Log("ASCSDK (not here): game data " + _data.dataType); }

	public void ShowBanner() { Debug.Log("ASCSDK (not here): banner"); }

	public bool GetVideoFlag() { return true; }
	public bool GetIntersFlag() { return true; }
	public bool GetRateFlag() { return true; }

	/// <summary>
	/// The rewarded video counts as watched to the end, on a later frame.
	/// </summary>
	public void ShowVideo()
	{
		Debug.Log("ASCSDK (not here): rewarded video shown");
		StartCoroutine(Later(() => { if (OnVideoCallBack != null) OnVideoCallBack(CallBackStatus.Complete); }));
	}

	/// <summary>
	/// The interstitial counts as shown (ASCSDKBridge reports that itself); it earns no reward, so
	/// the video callback is not raised.
	/// </summary>
	public void ShowInters(string _pos) { Debug.Log("ASCSDK (not here): interstitial shown at " + _pos); }

	/// <summary>
	/// Answers unpaid, on a later frame.
	/// </summary>
	public void Pay(ASCPayParams _pay)
	{
		bool _paid = d_answerPaid;
		Debug.Log("ASCSDK (not here): pay " + _pay.price + " for " + _pay.productName + (_paid ? ": paid (test)" : ": unpaid"));
		StartCoroutine(Later(() => { if (OnPayCallBack != null) OnPayCallBack(_paid ? CallBackStatus.Complete : CallBackStatus.FAILURE, _pay.productId); }));
	}

	/// <summary>
	/// Refuses every code, on a later frame: message "0", nothing given.
	/// </summary>
	public void ExchangeGift(string _code)
	{
		Debug.Log("ASCSDK (not here): gift code " + _code + " refused");
		StartCoroutine(Later(() => { if (OnGetGiftInfo != null) OnGetGiftInfo(0, "0", GiftBagType.Other); }));
	}

	public void Evaluation() { Debug.Log("ASCSDK (not here): rating page"); }

	public void SDKExit()
	{
		Debug.Log("ASCSDK: exit");
		Application.Quit();
	}

	IEnumerator Later(Action _a)
	{
		yield return null;
		_a();
	}
}
