/*
 * Cleans memory in the loading scene and then starts the queued scene loads. One second after
 * Start it raises OnStartCleanup and unloads the texture of every UIAtlas not listed in
 * l_genericAtlas. It then releases inactive draw calls, unloads unused assets and forces a
 * collection. Finally it asks SceneLoader to load the pending scenes.
 */
using Ixnonia;
using System;
using System.Collections.Generic;
using System.Collections;
using UnityEngine;
using System.Linq;

public class LoadController : MonoBehaviour
{
  /// <summary>
  /// Atlases listed here keep their textures through the cleanup.
  /// </summary>
  public List<UIAtlas> l_genericAtlas = new List<UIAtlas>();
  public static LoadController Instance { get; private set; }
  public static System.Action OnStartCleanup;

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
    StartCoroutine(StartAndEndCleanup());
  }

  void OnDestroy()
  {
    removeListeners();
  }

  void Update()
  {
  }

  IEnumerator StartAndEndCleanup()
  {
    yield return new WaitForSeconds(1);
    OnStartCleanup?.Invoke();
    UIAtlas[] atlases = Resources.FindObjectsOfTypeAll<UIAtlas>();
    foreach (UIAtlas atlas in atlases)
    {
      if (!l_genericAtlas.Contains(atlas))
      {
        Resources.UnloadAsset(atlas.texture);
      }
    }
    yield return null;
    UIDrawCall.ReleaseInactive();
    yield return null;
    yield return Resources.UnloadUnusedAssets();
    System.GC.Collect();
    // Allocates 1024 arrays of 1024 bytes, about 1 MB, and drops the reference straight away.
    object[] tmp = new object[1024];
    for (int i = 0; i < 1024; i++)
    {
      tmp[i] = new byte[1024];
    }
    tmp = null;
    yield return null;
    // Requires SceneLoader.Instance to exist; this continues the load queued by
    // LoadScenesAdditive.
    SceneLoader.Instance.LoadPendingScenes();
  }

  [ContextMenu("Debug")]
  void d_debug()
  {
  }
}
