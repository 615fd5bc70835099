// Stand-in for the SimpleAndroidNotifications plugin's NotificationManager: the device's local notifications. It keeps
// what is scheduled (one per id: a later one with the same id replaces it) and logs what is scheduled and cancelled;
// nothing is shown and nothing fires. The plugin's own NotificationCallback (in the game's folder) is compiled beside it.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Assets.SimpleAndroidNotifications
{
    public class NotificationParams
    {
        public int Id;
        public TimeSpan Delay;
        public string Title;
        public string Message;
        public string CallbackData;
    }

    public static class NotificationManager
    {
        /// <summary>What the device holds, in the order it was scheduled.</summary>
        public static readonly List<NotificationParams> Scheduled = new List<NotificationParams>();

        public static void SendCustom(NotificationParams _p)
        {
            Scheduled.RemoveAll(__n => __n.Id == _p.Id);
            Scheduled.Add(_p);
            Debug.Log("Notifications (not here): scheduled " + _p.Id + " (" + _p.CallbackData + ") in " + (long)_p.Delay.TotalSeconds + " s: " + _p.Title + ": " + _p.Message);
        }

        public static void CancelAll()
        {
            Debug.Log("Notifications (not here): cancelled " + Scheduled.Count);
            Scheduled.Clear();
        }

        /// <summary>The notification that opened the app; none here, the app is opened from its icon.</summary>
        public static NotificationCallback GetNotificationCallback() { return null; }
    }
}
