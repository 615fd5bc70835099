/*
 * Measures startup timing and shows it on labels. Awake stores the time and publishes the
 * instance, Update refreshes the current time and three stored timestamps every frame, and a
 * scene-load listener records when the scene named Game loads. Listeners are registered in Awake
 * and removed in OnDestroy.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using System.Collections.Generic;

public class StartupTest : MonoBehaviour
{
    public UILabel lbl_time_awake;
    public UILabel lbl_time_start;
    public UILabel lbl_time_GetAppConfig;
    public UILabel lbl_time_FinishGetAppConfig;
    public UILabel lbl_time_current;

    public float f_time_atStartup;
    public float f_time_atStartup_Start;
	/// <summary>
	/// Update only displays these three values; nothing in this class assigns them, so they stay 0
	/// until set through Instance or the inspector.
	/// </summary>
	public float f_time_atStartup_GetAppConfig;
	public float f_time_atStartup_FinishGetAppConfig;
    public float f_time_atGame;
    public List<float> f_time_atStartup_Custom = new List<float>();

    /// <summary>
    /// Set by each Awake, so the most recent instance wins; OnDestroy clears it even if another
    /// instance took over.
    /// </summary>
    public static StartupTest Instance
    {
        get;
        private set;
    }

    // ================================================================================ //

    #region debug
    [ContextMenu("Debug")]
    void d_debug()
    {

    }

    #endregion

    #region variables
    #endregion

    #region public methods
    #endregion

    #region private methods
    #endregion

    #region listeners
    public void addListeners()
    {
        SceneManager.sceneLoaded += _SceneLoaded;
    }

    public void removeListeners()
    {
        SceneManager.sceneLoaded -= _SceneLoaded;
    }

    void _SceneLoaded(Scene _scene, LoadSceneMode _mode)
    {
        // Every load of Game overwrites the value, so it holds the latest load.
        if (_scene.name == "Game")
        {
            f_time_atGame = Time.realtimeSinceStartup;
        }
    }
    #endregion

    #region UNITY
    void Awake()
    {
        Instance = this;

        f_time_atStartup = Time.realtimeSinceStartup;
        // These two labels are used without a null check, unlike in Start and Update, so they must
        // be assigned.
        lbl_time_awake.text = "Awake: " + Time.realtimeSinceStartup.ToString();
        lbl_time_current.text = Time.realtimeSinceStartup.ToString();
        addListeners();
    }

	void Start ()
    {
        if (lbl_time_current != null)
        {
            lbl_time_current.text = Time.realtimeSinceStartup.ToString();
        }
    }

    void OnDestroy()
    {
        removeListeners();

        Instance = null;
    }

    void Update()
    {
        if (lbl_time_current != null)
        {
            lbl_time_current.text = Time.realtimeSinceStartup.ToString();
        }

        if (lbl_time_start != null)
        {
            lbl_time_start.text = "Start: " + f_time_atStartup_Start.ToString();
        }

        if (lbl_time_GetAppConfig != null)
        {
            lbl_time_GetAppConfig.text = "Get Config: " + f_time_atStartup_GetAppConfig.ToString();
        }

        if (lbl_time_FinishGetAppConfig != null)
        {
            lbl_time_FinishGetAppConfig.text = "Load Scene: " + f_time_atStartup_FinishGetAppConfig.ToString();
        }
    }
    #endregion
}
