/*
 * Tracks play sessions across pauses and restarts, using PlayerPrefs timestamps taken from
 * TimeController. Pausing stores a session end time, while waking or resuming arms validation. The
 * next TimeController refresh then either continues the stored session, or, after more than
 * d_newSessionInterval seconds away, logs the old session's length and starts a new one. Static
 * start, continue and end actions notify listeners, and quitting logs the session length directly.
 */
using UnityEngine;
using System;
using Ixnonia;

/// <summary>Track the player's game session.
public class SessionController : MonoBehaviour {
    /// <summary>
    /// Raised by SessionStart, ContinueSession and SessionEnd respectively.
    /// </summary>
    public static Action OnSessionStart;
    public static Action OnSessionContinue;
    public static Action OnSessionEnd;

    public DateTime session_start;
    /// <summary>
    /// Set in Awake and on resume and cleared at the start of ValidateSession, so each arming leads
    /// to at most one validation.
    /// </summary>
    public bool b_readyToValidate;

    /// <summary>
    /// Realtime since startup at the moment validation was armed; its difference from the current
    /// value is added to a new session's start.
    /// </summary>
    public float f_validationTimeSinceStartUp;
    /// <summary>
    /// How many seconds the app may be paused or closed before the next validation starts a new
    /// session.
    /// </summary>
    public double d_newSessionInterval = 180d;

    #region API.
    public void ValidateSession() {
        b_readyToValidate = false;
        if (TimeController.Instance.b_isAvailable) {
            if (PlayerPrefs.HasKey("session_start")) {
                // Timestamps are stored as strings holding Unix-timestamp numbers.
                double _start = Convert.ToDouble(PlayerPrefs.GetString("session_start", "0"));
                if (PlayerPrefs.HasKey("session_end")) {
                    double _end = Convert.ToDouble(PlayerPrefs.GetString("session_end", "0"));
                    // Use persisting time for accuracy, since `Time.timeSinceLevelLoad` only begin when the level is loaded.
                    // When AppOpens/Restart game, play timer from when you applicationlostfocus and ended it
                    if (Utils.DateTimeToUnixTimestamp(TimeController.Instance.currentTime) - _end > d_newSessionInterval) {
                        // Example: start 1000, end 1600, now 1800 gives 200 > 180, so a 600-second
                        // session is logged and a new one begins; at now 1700 the old session
                        // continues instead.
                        SessionEnd(_end - _start);
                        SessionStart(TimeController.Instance.currentTime.AddSeconds(Time.realtimeSinceStartup - f_validationTimeSinceStartUp));
                    } else {
                        ContinueSession(Utils.UnixTimeStampToDateTime_Local(_start));
                    }
                } else {
                    // With no stored end, no pause has been recorded since the start, so the
                    // stored session continues.
                    ContinueSession(Utils.UnixTimeStampToDateTime_Local(_start));
                }
            } else {
                // With no stored start, e.g. on first run or after SessionEnd deleted it, a new
                // session starts.
                SessionStart(TimeController.Instance.currentTime.AddSeconds(Time.realtimeSinceStartup - f_validationTimeSinceStartUp));
            }
        }
    }

    // Save session start time on local and send event.
    public void SessionStart(DateTime _time) {
        session_start = _time;
        PlayerPrefs.SetString("session_start", "" + Utils.DateTimeToUnixTimestamp(_time));
        // Deleting the end key stops an old end time from being compared against the new start.
        PlayerPrefs.DeleteKey("session_end");

        // Event.
        if (OnSessionStart != null)
            OnSessionStart();
    }

    public void ContinueSession(DateTime _time) {
        session_start = _time;

        // Event.
        if (OnSessionContinue != null)
            OnSessionContinue();
    }

    // Send `session_time` event.
    public void SessionEnd(double _span) {
        // Both keys are removed, so the next validation starts a new session.
        AnalyticsController.LogEvent("session_time", "time", _span);
        PlayerPrefs.DeleteKey("session_start");
        PlayerPrefs.DeleteKey("session_end");

        // Event.
        if (OnSessionEnd != null)
            OnSessionEnd();
    }
    #endregion

    #region Event.
    public void addListeners() {
        // Validation runs on time refreshes because it needs TimeController's current time.
        TimeController.OnRefreshed += _OnRefreshedTime;
    }

    public void removeListeners() {
        TimeController.OnRefreshed -= _OnRefreshedTime;
    }

    private void _OnRefreshedTime() {
        if (b_readyToValidate)
            ValidateSession();
    }
    #endregion

    #region Unity.
    private void OnApplicationQuit() {
		// Logs the seconds elapsed since session_start as the session length.
		if (TimeController.Instance.b_isAvailable)
			SessionEnd((TimeController.Instance.currentTime - session_start).TotalSeconds);
	}

    private void OnApplicationPause(bool _b) {
        if (_b) {
            // Only the end is recorded on pause; the stored start is kept for the next validation.
            if (TimeController.Instance.b_isAvailable)
				PlayerPrefs.SetString("session_end", "" + Utils.DateTimeToUnixTimestamp(TimeController.Instance.currentTime));
        } else {    // Returning from Pause.
            // Resuming arms validation and records realtime, which sets the offset for a new
            // session's start.
            b_readyToValidate = true;
            f_validationTimeSinceStartUp = Time.realtimeSinceStartup;
        }
    }

    private void Awake() {
        b_readyToValidate = true;
        f_validationTimeSinceStartUp = Time.realtimeSinceStartup;
    }

    private void Start() {
        addListeners();
    }

    private void OnDestroy() {
        removeListeners();
    }

    private void Update() {
    }
    #endregion

    #region IDE Callback.
    [ContextMenu("Debug")]
    private void d_debug() {
    }
    #endregion
}
