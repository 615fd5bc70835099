/*
 * Queues scenes to load additively through an intermediate loading scene and passes key/value
 * parameters from one scene to the next. LoadScenesAdditive records the scenes and a finish
 * callback, finishes and clears all DOTween tweens, swaps the parameters and loads the loading
 * scene. LoadPendingScenes, called from that flow, starts the async loads. OnSceneLoaded removes
 * each scene as it arrives and fires the callback once the list is empty. Values set for the next
 * scene become readable as current parameters after the swap.
 */
using Ixnonia;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using DG.Tweening;

public class SceneLoader : MonoBehaviour
{
  public static string loading = "loading";
  public bool b_loadNothing;
  Action a_finish;
  public List<string> l_pendingScenes = new List<string>();
  /// <summary>
  /// Holds parameters being prepared for the next scene.
  /// </summary>
  Dictionary<string, object> m_d_inputSceneParams = new Dictionary<string, object>();
  /// <summary>
  /// Holds parameters readable in the current scene.
  /// </summary>
  Dictionary<string, object> m_d_outputSceneParams = new Dictionary<string, object>();

  public static SceneLoader Instance { get; private set; }

  public void addListeners()
  {
  }

  public void removeListeners()
  {
  }

  void Awake()
  {
    Instance = this;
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
  }

  public void LoadScenesAdditive(Action _a_finish, params string[] _s_scene)
  {
    // Scenes are appended to any still pending, but a_finish is replaced by the latest callback.
    l_pendingScenes.AddRange(_s_scene);
    a_finish = _a_finish;
    // Completes and then clears every tween before leaving the scene.
    DOTween.CompleteAll(true);
    DOTween.Clear(true);
    SwapSceneParams();
    // Application.LoadLevel does a non-additive load of the scene named by loading.
    Application.LoadLevel(loading);
  }

  [ContextMenu("Load pending scenes")]
  public void LoadPendingScenes()
  {
    // With b_loadNothing set, the queue stays filled and a_finish is never called.
    if (b_loadNothing)
    {
      return;
    }
    // Stays subscribed until the pending list empties.
    SceneManager.sceneLoaded += OnSceneLoaded;
    for (int i = 0; i < l_pendingScenes.Count; i++)
    {
      SceneManager.LoadSceneAsync(l_pendingScenes[i], LoadSceneMode.Additive);
    }
  }

  public void OnSceneLoaded(Scene arg0, LoadSceneMode arg1)
  {
    // Any loaded scene triggers this, but only names in the list reduce it. With pending [A, B], A
    // leaves [B], then B empties the list and fires a_finish.
    l_pendingScenes.Remove(arg0.name);
    if (l_pendingScenes.Count == 0)
    {
      SceneManager.sceneLoaded -= OnSceneLoaded;
      Ixnonia.Utils.Callback(a_finish);
    }
  }

  // 切换场景进入作用域时执行的
  public void SwapSceneParams()
  {
    // The previous current parameters are dropped, and the next-scene map starts empty.
    m_d_outputSceneParams = m_d_inputSceneParams;
    m_d_inputSceneParams = new Dictionary<string, object>();
  }

  // 以下：获取当前作用域的值
  public object GetCurrentSceneParam(string _key)
  {
    if (m_d_outputSceneParams.ContainsKey(_key))
    {
      return m_d_outputSceneParams[_key];
    }
    // A missing key logs an error and returns null; HasCurrentSceneParam checks without logging.
    DebugLog.LogError("No scene param: " + _key);
    return null;
  }

  public bool HasCurrentSceneParam(string _key)
  {
    return m_d_outputSceneParams.ContainsKey(_key);
  }

  // 以下：设置准备切换的场景的换件
  public void SetNextSceneParam(string _key, object _value)
  {
    // An existing key is overwritten.
    m_d_inputSceneParams[_key] = _value;
  }

  public object GetNextSceneParam(string _key)
  {
    if (!m_d_inputSceneParams.ContainsKey(_key))
    {
      return null;
    }
    return m_d_inputSceneParams[_key];
  }

  public void RemoveCurrentSceneParam(string _key)
  {
    if (m_d_outputSceneParams.ContainsKey(_key))
    {
      m_d_outputSceneParams.Remove(_key);
    }
  }

  [ContextMenu("Debug")]
  void d_debug()
  {
  }
}
