/*
 * Holds a tween animation, button colours and a tile view for other code to use; its lifecycle
 * hooks only call listener methods that are empty.
 */
using GC;

using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Networking;



public class TileSelectorView : MonoBehaviour
{
    public UITweenerAnimation anim;
    public UIButtonColors btn;
    public TileView tile;

    public void addListeners()
    {
    }

    public void removeListeners()
    {
    }

    private void Awake()
    {
    }

    private void Start()
    {
        addListeners();
    }

    private void OnDestroy()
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
