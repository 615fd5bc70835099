/*
 * Loads the game scene for the chosen theme additively and gathers each loaded scene's root
 * objects under one container, so the single-player and multiplayer variants can be shown or
 * hidden as whole groups. Pending flags set before each load tell _OnSceneLoaded which container
 * the next game_ scenes fill. When loading completes, a coroutine shows the SP container, notifies
 * listeners and either begins the game (first load) or saves the theme and resets it (later
 * changes). SwitchThemeByMode then swaps the active container, and StopAllCoroutines before each
 * coroutine keeps only the latest request running.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using Ixnonia;

public class ThemeController : MonoBehaviour
{
    public static ThemeController Instance { get; private set; } // static instance

    public static System.Action OnFinishChangingTheme;

    public GameObject go_title, go_us, go_cn, go_ss, go_startBG;

    [Space (20)]
    private Transform trans_SP; // to copy into our SP instance
    private Transform trans_MP; // to copy into our MP instance
    private bool b_mp; // active instance?

    /// <summary>
    /// Set before a load and cleared in _OnSceneLoaded; Both is checked first, then SP, then MP, so
    /// the first game_ scene loaded after a non-US request fills SP and the next fills MP.
    /// </summary>
    private bool b_pendingBothScene, b_pendingSPScene, b_pendingMPScene;

    [Space (20)]
	public string s_theme = "US";

    void Awake () {
        Instance = this;
        go_ss.SetActive (true);
        go_title.SetActive (true);
        go_startBG.SetActive (true);
        go_cn.SetActive (true);
        go_us.SetActive (false);
    }

    // Start is called before the first frame update
    void Start () {
        addListeners ();
        ChangeThemeFromStart ();
    }

    void OnDestroy () {
        removeListeners ();
        Instance = null;
    }

    // Update is called once per frame
    void Update () {

    }

    // Change theme after a delay
    public void ChangeThemeAfter (string _t, float _s, bool _auto_start) {
        StopAllCoroutines ();
        StartCoroutine (_CO_ChangeThemeAfter (_t, _s, _auto_start));
    }

    // Change theme after a delay
    IEnumerator _CO_ChangeThemeAfter (string _t, float _s, bool _auto_start) {
        yield return new WaitForSeconds (_s);

        s_theme = _t;

        List<string> l_pendingScenes = new List<string> ();
        // to both (US only) to MP and SP (CN)
        if (s_theme == "US") {
            b_pendingBothScene = true;
            l_pendingScenes.Add ("game_" + s_theme); // theme
        } else {
            b_pendingSPScene = true;
            b_pendingMPScene = true;
            l_pendingScenes.Add ("game_" + s_theme); // theme
            l_pendingScenes.Add ("game_US"); // US
        }

        SceneLoader.Instance.LoadScenesAdditive (() => {
            StopAllCoroutines ();
            StartCoroutine (_CO_FinishedChangeTheme (_auto_start));
        }, l_pendingScenes.ToArray ());
    }

    // Finish changing theme once scenes are loaded
    IEnumerator _CO_FinishedChangeTheme (bool _auto_start) {
        // The menu stack is read before the containers are toggled and handed back to UpdateStacks
        // afterwards.
        var _stacks = UIController.Instance.viewController.l_menuStack;

        trans_MP.gameObject.SetActive (false);
        trans_SP.gameObject.SetActive (true);

        // Waits one frame after the activation change before saving the theme and notifying
        // listeners.
        yield return null;

        PlayerData.Instance.s_theme = s_theme;
        PlayerData.Save ();

        OnFinishChangingTheme?.Invoke ();

        UIController.Instance.viewController.UpdateStacks (_stacks);

        GameController.Instance.FullReset();

        if (_auto_start) UIController.Instance.Title_New ();
    }

    // Change theme from zero
    public void ChangeThemeFromStart () {
        // just in case we delete their saved data
        s_theme = PlayerData.Instance.s_theme;
        // Falls back to US when the saved theme is not a known theme, also writing it back to the
        // player data.
        if (!GameSettings.themes.Contains (s_theme)) s_theme = PlayerData.Instance.s_theme = "US";

        List<string> l_scenesToLoad = new List<string> ();
        // to both (US) or to MP and SP (CN)
        if (s_theme == "US") {
            b_pendingBothScene = true;
            l_scenesToLoad.Add ("game_" + s_theme);
        } else {    
            b_pendingSPScene = true;
            b_pendingMPScene = true;
            l_scenesToLoad.Add ("game_" + s_theme);
            l_scenesToLoad.Add ("game_US");
        }
        Debug.Log ("Load theme: " + Time.realtimeSinceStartup);
        SceneLoader.Instance.LoadScenesAdditive (() => {
            StopAllCoroutines ();
            StartCoroutine (_CO_FinishedChangeThemeFromStart ());
        }, l_scenesToLoad.ToArray ());
    }

    /// <summary>
    /// Unlike a later theme change, this first-load path neither saves nor resets; after two frames
    /// it hides the title and begins the game.
    /// </summary>
    IEnumerator _CO_FinishedChangeThemeFromStart () {
        trans_MP.gameObject.SetActive (false);
        trans_SP.gameObject.SetActive (true);

        yield return null;

        OnFinishChangingTheme?.Invoke ();

        yield return null;
        Debug.Log ("Finished loading theme: " + Time.realtimeSinceStartup);
        go_title.SetActive (false);
        GameController.Instance.Begin ();
    }

    public void SwitchThemeByMode (bool _mp) {
        // nothing to do if already in the requested mode
        if (b_mp == _mp) return;

        StopAllCoroutines ();
        StartCoroutine (_CO_SwitchThemeByMode (_mp));

    }

    // Asynchronous switch according to SP/MP mode
    IEnumerator _CO_SwitchThemeByMode (bool _mp) {
        // Recorded before the shared-container check below, so the mode is tracked even for US,
        // where SP and MP are the same object.
        b_mp = _mp; // keep track of state

        // no need to switch if only one scene was loaded
        if (trans_SP == trans_MP) yield break;

        Debug.Log ("Switch to " + (_mp ? "MP" : "SP"));

        // record UIViewController stacked states
        var col_stacks = UIController.Instance.viewController.l_menuStack;

        Utils.SetActive (trans_SP.gameObject, !_mp);
        Utils.SetActive (trans_MP.gameObject, _mp);

        // reload UIViewController views internals
        UIController.Instance.viewController.UpdateStacks (col_stacks);

        yield break;
    }

    public void addListeners () {
        // Registered in Start and removed in OnDestroy; the sceneLoaded handler is what turns each
        // load into a container.
        GameController.OnInitFromProgress += _OnInitFromProgress;
        GenericMenuViewControllerEnum<UIView, UIBtn>.OnUpdatedView += _OnUpdatedView;
        GenericMenuViewControllerEnum<UIView, UIBtn>.OnFinishedShowView += _OnFinishShow;
        SceneManager.sceneLoaded += _OnSceneLoaded;
    }

    public void removeListeners () {
        GameController.OnInitFromProgress -= _OnInitFromProgress;
        GenericMenuViewControllerEnum<UIView, UIBtn>.OnUpdatedView -= _OnUpdatedView;
        GenericMenuViewControllerEnum<UIView, UIBtn>.OnFinishedShowView -= _OnFinishShow;
        SceneManager.sceneLoaded -= _OnSceneLoaded;
    }

    /// <summary>
    /// The start background is hidden either when the game initialises from progress or when the
    /// intro view has finished showing.
    /// </summary>
    void _OnInitFromProgress (Progress _prog) {
        go_startBG.SetActive (false);
    }
    void _OnUpdatedView (UIView _view) {

    }
    void _OnFinishShow (UIView _view) {
        if (_view == UIView.INTRO) go_startBG.SetActive (false);
    }

    // triggered when an internal scene load has completed
    void _OnSceneLoaded (Scene _scene, LoadSceneMode _mode) {
        // Scenes without the game_ prefix are left untouched and do not consume a pending flag.
        if (!_scene.name.StartsWith ("game_")) return;
        // target the gamemode scene
        if (b_pendingBothScene) {
            b_pendingBothScene = false;

            // All roots of the loaded scene are reparented under a new container, which stays
            // inactive until a finish coroutine or a mode switch activates it.
            Transform parent = new GameObject ("Both").transform;

            var rootObjects = _scene.GetRootGameObjects ();

            foreach (GameObject rootObject in rootObjects) {
                rootObject.transform.parent = parent;
            }

            // solo variation instantiated
            trans_SP = trans_MP = parent;
            // SP and MP point at the same container here, which is how the mode switch later knows
            // there is nothing to toggle.
            parent.gameObject.SetActive (false);
        } else if (b_pendingSPScene) {
            b_pendingSPScene = false;

            trans_SP = new GameObject ("SP").transform;

            var rootObjects = _scene.GetRootGameObjects ();

            foreach (GameObject rootObject in rootObjects) {
                rootObject.transform.parent = trans_SP;
            }

            trans_SP.gameObject.SetActive (false);
        } else if (b_pendingMPScene) {
            b_pendingMPScene = false;

            trans_MP = new GameObject ("MP").transform;

            var rootObjects = _scene.GetRootGameObjects ();

            foreach (GameObject rootObject in rootObjects) {
                rootObject.transform.parent = trans_MP;
            }

            // multiplayer variation instantiated
            trans_MP.gameObject.SetActive (false);
        }
    }
}
