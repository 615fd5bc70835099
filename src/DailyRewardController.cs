/*
 * Tracks two timed rewards, daily and first win, whose next-available Unix timestamps live in
 * PlayerData. Refresh methods copy each timestamp and its local DateTime into cached fields and
 * clear the ready flag; Check methods then set the flag when TimeController's current time has
 * passed it. Check stores a callback and asks TimeController to run CheckAll, which reports the
 * daily result to that callback. Update re-reads PlayerData whenever a stored timestamp changes
 * and, once TimeController has a time, marks rewards ready every frame the time is past.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Ixnonia;

[System.Serializable]
public class TimeZoneResponseZone
{
	public string countryCode;
	public string countryName;
	public string zoneName;
	public int gmtOffset;
	public double timestamp;
}

[System.Serializable]
public class TimeZoneResponse
{
	public string status;
	public string message;
	public List<TimeZoneResponseZone> zones;
}

public class DailyRewardController : MonoBehaviour
{
	#region Public fields

	/// <summary>
	/// Hour of day at which the daily reward becomes available again.
	/// </summary>
	public int i_rewardHour = 12;

	#endregion

	#region Public fields - Properties

	public static DailyRewardController Instance { get; private set; }

	public Action<bool> callback;
    public System.Action<bool> OnDailyRewardCached;
	public double d_cachedDailyReward;
	public DateTime dt_cachedDailyReward;
	public bool b_cachedDailyReward;
	public double d_cachedFirstWin;
	public DateTime dt_cachedFirstWin;
	public bool b_cachedFirstWin;

	#endregion

	#region Public methods

	public void Check(Action<bool> _callback)
	{
		callback = _callback;

        TimeController.Instance.Request(CheckAll);
	}

	public void CheckDailyReward()
	{
		RefreshDailyReward();

		// Strictly after: at exactly the cached time the reward is not yet ready.
		if(TimeController.Instance.currentTime > dt_cachedDailyReward)
		{
			b_cachedDailyReward = true;
			if(OnDailyRewardCached != null) OnDailyRewardCached(true);
			if(callback != null) callback(true);
		}
		else
		{
			if(callback != null) callback(false);
		}
	}

	public double GetNextDailyRewardTime()
	{
		DateTime currentDt = TimeController.Instance.currentTime;
		DateTime dt = currentDt.Date;
		// Example with hour 12: at 14:30 the result is tomorrow 12:00; at 09:00 it is today 12:00;
		// at exactly 12:00 it moves to tomorrow.
		if(currentDt.Hour >= i_rewardHour)
		{
			dt = dt.AddDays(1);
		}
		dt = dt.AddHours(i_rewardHour);

		return Utils.DateTimeToUnixTimestamp(dt);
	}

	public void RefreshDailyReward()
	{
		b_cachedDailyReward = false;
		this.d_cachedDailyReward = PlayerData.Instance.d_dailyReward;
		this.dt_cachedDailyReward = Utils.UnixTimeStampToDateTime_Local(d_cachedDailyReward);
        // Listeners first get false here; CheckDailyReward may then send true straight after.
        if(OnDailyRewardCached != null) OnDailyRewardCached(false);
	}

	// first win reward
    public void CheckFirstWin()
    {
        RefreshFirstWin();

		if(TimeController.Instance.currentTime > dt_cachedFirstWin)
		{
			b_cachedFirstWin = true;
		}
    }

    public double GetNextFirstWinTime()
    {
		// The next first-win reward is always eight hours from the current time.
		DateTime dt = TimeController.Instance.currentTime.AddHours(8);

		return Utils.DateTimeToUnixTimestamp(dt);
    }

    public void RefreshFirstWin()
    {
		b_cachedFirstWin = false;
		this.d_cachedFirstWin = PlayerData.Instance.d_firstWin;
		this.dt_cachedFirstWin = Utils.UnixTimeStampToDateTime_Local(d_cachedFirstWin);
    }
		
    public void RefreshAll()
    {
        RefreshDailyReward();
        RefreshFirstWin();
    }

    public void CheckAll()
    {
        CheckDailyReward();
        CheckFirstWin();
    }

	public void addListeners()
	{
	}

    public void removeListeners()
	{
	}

	#endregion

	#region Unity lifecycle

    void Awake()
    {
        Instance = this;
        // Reads PlayerData in Awake, so PlayerData.Instance must already exist when this object
        // wakes.
        RefreshAll();
    }

    void Start()
	{
        addListeners();
    }

	void OnDestroy()
	{
		removeListeners();
        Instance = null;
	}

	void Update()
	{
		if(d_cachedDailyReward != PlayerData.Instance.d_dailyReward)
		{
			RefreshDailyReward();
		}

        if(d_cachedFirstWin != PlayerData.Instance.d_firstWin)
        {
            // CheckFirstWin refreshes the cache before comparing, so the changed timestamp is
            // picked up in the same frame.
            CheckFirstWin();
        }

        if(TimeController.Instance.b_isAvailable)
        {
            if(TimeController.Instance.currentTime > dt_cachedDailyReward)
            {
                b_cachedDailyReward = true;
                // Runs every frame while the time is past, so OnDailyRewardCached(true) repeats
                // each frame.
                if(OnDailyRewardCached != null) OnDailyRewardCached(true);
            }

            if(TimeController.Instance.currentTime > dt_cachedFirstWin)
            {
                b_cachedFirstWin = true;
            }
        }
	}

	#endregion

	#region Debug

	[ContextMenu("Debug")]
	void d_debug()
	{
	}
	#endregion
}
