using System;
using UnityEngine;

/// <summary>
/// The game clock. There is no time server: the time is the machine's clock, read once and then
/// advanced by the engine's time since startup (so it keeps step with the frames), always
/// available. A refresh (on the first frame, on resume, or on Request) raises OnRefreshed so that listeners
/// revalidate sessions, sales and rewards.
/// </summary>
public class TimeController : MonoBehaviour
{
	static TimeController s_instance;

	public static TimeController Instance
	{
		get
		{
			if (s_instance == null)
			{
				s_instance = FindObjectOfType<TimeController>();
				if (s_instance == null)
				{
					GameObject _go = new GameObject("TimeController");
					DontDestroyOnLoad(_go);
					s_instance = _go.AddComponent<TimeController>();
				}
			}
			return s_instance;
		}
	}

	public static Action OnRefreshed;

	public bool b_isAvailable = true;

	static DateTime s_startUtc = DateTime.UtcNow.AddSeconds(-Time.realtimeSinceStartup);

	static DateTime utcNow { get { return s_startUtc.AddSeconds(Time.realtimeSinceStartup); } }

	/// <summary>Local time, as the daily-reward and session rules compare it.</summary>
	public DateTime currentTime { get { return utcNow.ToLocalTime(); } }

	/// <summary>Unix time in seconds.</summary>
	public double d_currentTime { get { return Ixnonia.Utils.DateTimeToUnixTimestamp(utcNow); } }

	bool b_refreshPending = true;

	/// <summary>Refreshes the clock at once, then calls _onDone.</summary>
	public void Request(Action _onDone)
	{
		Refresh();
		if (_onDone != null)
			_onDone();
	}

	/// <summary>True when now lies between the two Unix times (inclusive).</summary>
	public bool IsWithinTime(double _start, double _end)
	{
		double _now = d_currentTime;
		return _start <= _now && _now <= _end;
	}

	void Refresh()
	{
		b_refreshPending = false;
		b_isAvailable = true;
		if (OnRefreshed != null)
			OnRefreshed();
	}

	void Awake()
	{
		if (s_instance == null)
			s_instance = this;
	}

	void Update()
	{
		// The first frame comes after every Start of the loaded scene, so all listeners hear it.
		if (b_refreshPending)
			Refresh();
	}

	void OnApplicationPause(bool _paused)
	{
		if (!_paused)
			b_refreshPending = true;
	}
}
