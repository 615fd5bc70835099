using System;
using Assets.SimpleAndroidNotifications;
using UnityEngine;

public class NotificationController : MonoBehaviour
{
    public static NotificationController Instance {get;private set;}

    /// <summary>
    /// Cancels every pending notification and returns the data of the one that opened the app
    /// (e.g. "notif_daily_reward"), or null.
    /// </summary>
    public string detectAndCancelAllNotification()
    {
        NotificationCallback _cb = NotificationManager.GetNotificationCallback();
        NotificationManager.CancelAll();
        return _cb != null ? _cb.Data : null;
    }


    /// <summary>
    /// Schedules a local notification in that many seconds; one with the same id replaces it.
    /// </summary>
    public void setNotification(int second, string title, string desc, string _data = null, int _id = 0)
    {   
        NotificationManager.SendCustom(new NotificationParams { Id = _id, Delay = TimeSpan.FromSeconds(second), Title = title, Message = desc, CallbackData = _data });
    }

    public void registerNotification()
    {
        // Local notifications on Android need no permission to register.
    }

    public void addListeners()    
    {
       
    }
    public void removeListeners()
    {
        
    }

    void Awake()
    {
        // Set in Awake so it exists before any Start, including this one's; a later instance
        // replaces it.
        Instance = this;
    }	

    void Start()
    {
        addListeners();

        // PlayerDataController.Instance must exist before this Start runs; notifications are
        // registered only for a new save.
        if (PlayerDataController.Instance.b_newSave)
        {
            Instance.registerNotification(); // register inGame notification if first install
        }
    }

    void OnDestroy()
    {
        removeListeners();
        Instance = null;
    }

    void Update()
    {
    
    }

    [ContextMenu("Debug")]
    void d_debug()
    {
    }
}
