using UnityEngine;

public class NotificationController : MonoBehaviour
{
    public static NotificationController Instance {get;private set;}

    public string detectAndCancelAllNotification()
    {
        return string.Empty;
    }


    public void setNotification(int second, string title, string desc, string _data = null, int _id = 0)
    {   
    }

    public void registerNotification()
    {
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
