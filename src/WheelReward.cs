/*
 * Holds the widget references of one wheel slice: pivot, icon, labels, base texture, tween and
 * animation. The wheel controller rotates, fills, styles and animates these references.
 */
using DG.Tweening;
using UnityEngine;

public class WheelReward : MonoBehaviour
{
    public Transform trans_pivot;
    public Transform parent;

    public UISprite spr;
    public UILabel lbl;

    public UILabel lbl_alwaysShown;
    
    public UITexture tex_base;

    public TweenTransform twn;

    public UITweenerAnimation anim;

    public void SetChosen()
    {
    }

    #region Inherited
    public void addListeners()
    {
    }
    public void removeListeners()
    {
    }
    void Awake()
    {
    }
    void Start()
    {
        addListeners();
    }
    void OnDestroy()
    {
        removeListeners();
    }
    void Update()
    {
    }
    [ContextMenu("Debug")]
    void d_debug()
    {
        // Captures the current transform as the tween's start value.
        twn.SetStartToCurrentValue();
    }
    #endregion
}
