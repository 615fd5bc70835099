/*
 * Switches Application.targetFrameRate between an active and an idle value from DebugSettings.
 * Each frame it counts the game as busy if any of many conditions holds: tutorial, UI tween, tile
 * animation, buffered input, touch or mouse press, environment particles and others. After a
 * stretch of idle time it calls SaveIfPending once. An optional debug mode also forces a garbage
 * collection every 30 frames.
 */
using UnityEngine;
using static GameController;

public class FrameRateController : MonoBehaviour
{
    public UIController uiController;
    public TileViewController viewController;
    public InputController inputController;
    public UfoController ufoController;

    /// <summary>
    /// Seconds spent idle, reset to zero on any busy frame.
    /// </summary>
    public float idleSaveTimer = 0f;
    float idleSaveInterval = 5f;
    /// <summary>
    /// Ensures only one save per idle stretch; cleared again once the game becomes busy.
    /// </summary>
    bool idleSaved = false;

    public static bool d_frequentGCroutine;

    #region Init
    public void addListeners()
    {
        
    }
    public void removeListeners()
    {
        
    }
    #endregion

    public static GameObject go_fb;

    #region ========== MonoBehaviour Functions ==========
    void Awake()
    {
    }
    void Start()
    {
        // The Firebase Services object is looked up by name once and shared through the static
        // field.
        if (go_fb == null)
        {
            go_fb = GameObject.Find("Firebase Services");
        }
    }
    void OnEnable()
    {
        addListeners();
    }
    void OnDisable()
    {
        removeListeners();
    }
    void OnDestroy()
    {
    }
    void Update()
    {
        // Any single true condition marks the frame as busy. These include the tutorial, a
        // non-game view, the first 10 seconds after startup, pending animations or buffered input,
        // a non-Playing state, the UFO tween, any touch or mouse button, live environment
        // particles, or blocked input.
        if ((!PlayerData.Instance.b_showedTutorial || GameController.Instance.b_tutorial) ||
            uiController.viewController.IsTweening ||
            uiController.currentViewEnum != UIView.Game ||
            Time.realtimeSinceStartup < 10 ||
            viewController.l_activeAnimations.Count > 0 ||
            InputController.Instance.l_buffers.Count > 0 ||
            GameController.Instance.m_state != GameState.Playing ||
            ufoController.twn.enabled ||
            Input.touchCount > 0 ||
            Input.GetMouseButton(0) ||
            Input.GetMouseButton(1) ||
            EnvironmentController.Instance.HasAnyFrameNonCappingActiveParticles() ||
            !GameController.Instance.AllowInput()
        ) // not idle
        {
            // The frame rate is written only when it differs, so it is not reassigned every frame.
            if (Application.targetFrameRate != DebugSettings.Instance.i_fps_active)
            {
                Application.targetFrameRate = DebugSettings.Instance.i_fps_active;
            }
            idleSaveTimer = 0f;
            idleSaved = false;
        }
        else
        {
            if (Application.targetFrameRate != DebugSettings.Instance.i_fps_inactive)
            {
                Application.targetFrameRate = DebugSettings.Instance.i_fps_inactive;
            }
            idleSaveTimer += Time.deltaTime;
            // With a 5 s interval, the fifth idle second triggers one save. idleSaved then blocks
            // further saves until a busy frame resets it.
            if (idleSaveTimer >= idleSaveInterval && GameController.Instance.m_state == GameState.Playing && !idleSaved)
            {
                idleSaveTimer = 0f;
                GameController.Instance.SaveIfPending();
                idleSaved = true;
            }
        }

        if (d_frequentGCroutine && GameController.Instance.m_state == GameState.Playing)
        {
            // At 60 fps this collects about twice a second, and only while playing.
            if (Time.frameCount % 30 == 0)
            {
                System.GC.Collect();
            }
        }
    }
    [ContextMenu("Debug")]
    void d_debug()
    {
    }
    #endregion
}
