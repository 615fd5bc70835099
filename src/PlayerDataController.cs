/*
 * Owns the live PlayerData and its storage. Awake loads the encrypted JSON from the "data"
 * PlayerPrefs key, falling back to PlayerData.Default when the key is missing or deserializes to
 * null, then runs Validate, saves, and resets per-version counters when the app version changed.
 * Save encrypts and stores the JSON, WriteToDisk flushes it together with achievements, and while
 * alive it listens to IAPController to credit purchased coins and record past purchases.
 */
using Object = UnityEngine.Object;
using UnityEngine.Purchasing;
using System;
using Newtonsoft.Json;

public class PlayerDataController : UnityEngine.MonoBehaviour
{
    public static PlayerDataController Instance { get; private set; }

    public static System.Action<int> OnSeenBuilding;
    public static System.Action<bool> OnQualityChanged;

    public PlayerData data;
    public bool b_newSave;
    public bool b_newVersion;

    public static System.Action<int> OnMPLvlUp;
    public static System.Action<string,int> OnCharReadyLvlUp;

    /// <summary>
    /// Coin total at the end of Awake.
    /// </summary>
    private int i_cachedCoins;

    /// <summary>
    /// Stores the encrypted JSON in PlayerPrefs only; WriteToDisk makes it durable.
    /// </summary>
    public void Save() {
		string save = JsonConvert.SerializeObject(data);
		string encrypted = SimpleEncryption.EncryptString(save);
		UnityEngine.PlayerPrefs.SetString("data", encrypted);
    }

	public void WriteToDisk() {
		AchievementController.Instance.Save();
		UnityEngine.PlayerPrefs.Save();
	}

	public bool IsDoubleCoin() {
		// True while the timed boost is unexpired or the permanent b_doubleGem flag is set.
		return TimeController.Instance.d_currentTime <= data.d_doubleCoin || PlayerData.Instance.b_doubleGem;
	}

	public TimeSpan GetDoubleCoinTimeLeft() {
		// Truncated to whole seconds and negative once expired, e.g. end 1000, now 1100.5 gives
		// -100 seconds.
		return TimeSpan.FromSeconds((int)(data.d_doubleCoin - TimeController.Instance.d_currentTime));
	}

	public void addListeners() {
		IAPController.OnPurchaseSuccess += _OnPurchaseSuccess;
		IAPController.OnFinishedInitialization += _OnFinishedInit;
	}

	public void removeListeners() {
		IAPController.OnPurchaseSuccess -= _OnPurchaseSuccess;
		IAPController.OnFinishedInitialization -= _OnFinishedInit;
	}

	private void _OnFinishedInit() {
		// Only ever sets b_boughtIAP to true, from purchases IAPController reports after
		// initializing.
		if (!PlayerData.Instance.b_boughtIAP) {
			if (IAPController.GetInstance().HasBoughtAnyIAP()) {
				PlayerData.Instance.b_boughtIAP = true;
			}
		}
	}

	private void _OnPurchaseSuccess(InAppPurchaseInfo _info) {
		// Purchases with no amount add nothing; coins are saved and flushed before ReportG runs.
		if (_info.amount > 0) {
			PlayerData.Instance.i_coins += _info.amount;
			PlayerData.SaveAndWrite();
			ClientServerController.Instance.ReportG(true, null, null);
		}
	}

	private void Awake() {
		UnityEngine.Debug.Log("Awake: " + UnityEngine.Time.realtimeSinceStartup);

		// Must come before loading: PlayerData.SaveAndWrite and PlayerData.Instance go through
		// this Instance.
		Instance = this;

		if (UnityEngine.PlayerPrefs.HasKey("data")) {
			// best data
			string save = SimpleEncryption.DecryptString(UnityEngine.PlayerPrefs.GetString("data"));
			data = JsonConvert.DeserializeObject<PlayerData>(save);
			if (data == null) {
				// Data that deserializes to null is replaced by a fresh save, but b_newSave stays
				// false.
				data = PlayerData.Default();
				data.d_creationTime = Ixnonia.Utils.DateTimeToUnixTimestamp(DateTime.Now);
				PlayerData.SaveAndWrite();
			}
		} else {
			data = PlayerData.Default();
			data.d_creationTime = Ixnonia.Utils.DateTimeToUnixTimestamp(DateTime.Now);
			PlayerData.SaveAndWrite();
			UnityEngine.Debug.Log("New Save");
			b_newSave = true;
		}

		// Validate runs on every load, then its repairs are persisted.
		data.Validate();
		PlayerData.SaveAndWrite();

		// check new version
		if (PlatformSettings.currentPlatform.version != data.s_version) {
			UnityEngine.Debug.Log("New Version: " + PlatformSettings.currentPlatform.version);
			data.s_version = PlatformSettings.currentPlatform.version;
			data.i_completedGamesThisVersion = 0;
			data.i_watchedAds = 0;
			data.b_askedRating = false;
			data.b_ratingLater = false;
			PlayerData.SaveAndWrite();
			b_newVersion = true;
		}

		i_cachedCoins = PlayerData.Instance.i_coins;
	}

	private void Start() {
		// Subscribed in Start and removed in OnDestroy, so events only reach a live controller.
		addListeners();
	}

	private void OnDestroy() {
		removeListeners();
		Instance = null;
	}

	[UnityEngine.ContextMenu("Debug")]
	private void d_debug() {
		// Removes the save and two other keys; the data in memory is untouched until the next
		// Awake.
		UnityEngine.PlayerPrefs.DeleteKey("data");
		UnityEngine.PlayerPrefs.DeleteKey("Save");
		UnityEngine.PlayerPrefs.DeleteKey("Save_Unsafe");
	}

	[UnityEngine.ContextMenu("Clear All")]
	private void d_c() {
		UnityEngine.PlayerPrefs.DeleteAll();
	}
}
