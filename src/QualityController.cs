/*
 * Moves UI rendering between two cameras by the player's quality flag. When the flag is set, the
 * game camera drops the UI layer and the listed UI objects go under the enabled UI camera.
 * Otherwise they go under the game camera, which draws the UI layer, and the UI camera is
 * disabled. This runs in Start and on each quality change.
 */
using System.Collections.Generic;

using UnityEngine;

public class QualityController : MonoBehaviour
{
    public Camera cam_UI;
    public Camera cam_game;
    public List<GameObject> l_UIs;
    public void ApplySettings()
    {
        if (PlayerData.Instance.b_quality)
        {
            // The layer index becomes one bit: for layer 5, 1 << 5 is 32, and ANDing with its
            // complement clears only that bit.
            cam_game.cullingMask &= ~(1 << LayerMask.NameToLayer("UI"));
            for (int i = 0; i < l_UIs.Count; i++)
            {
                Ixnonia.Utils.SetParentAndResetLocalTransform(cam_UI.transform, l_UIs[i].transform, true, true);
            }
            cam_UI.gameObject.SetActive(true);
        }
        else
        {
            cam_game.cullingMask |= 1 << LayerMask.NameToLayer("UI");
            for (int i = 0; i < l_UIs.Count; i++)
            {
                Ixnonia.Utils.SetParentAndResetLocalTransform(cam_game.transform, l_UIs[i].transform, true, true);
            }
            cam_UI.gameObject.SetActive(false);
        }
    }

    public void addListeners()
    {
        PlayerDataController.OnQualityChanged += _OnQualityChanged;
    }

    public void removeListeners()
    {
        PlayerDataController.OnQualityChanged -= _OnQualityChanged;
    }

    public void _OnQualityChanged(bool _b)
    {
        ApplySettings();
    }

    private void Awake()
    {
    }

    private void Start()
    {
        ApplySettings();
    }

    private void OnEnable()
    {
        addListeners();
    }

    private void OnDisable()
    {
        removeListeners();
    }

    private void Update()
    {
    }

    [ContextMenu("Debug")]
    private void d_debug()
    {
    }
}
