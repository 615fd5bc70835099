/*
 * Holds references to a power button's collider, sprite and cost and free labels, and lets callers
 * switch the collider through Active. A context-menu action fills the cost and free references
 * from siblings by name.
 */
using UnityEngine;
using DG.Tweening;
using UnityEngine.UI;

public class DebugTestUIPowerBtn : MonoBehaviour
{
    public GenericMenuViewBtn btn;
    public Collider col;
    public UISprite spr;
    public GameObject go_cost;
    public UILabel lbl_cost;
    public GameObject go_free;
    public UILabel lbl_free;

    // ================================================================================ //

    #region debug
    [ContextMenu("Find")]
    void d_debug()
    {
        // Throws if no sibling has this exact name.
        go_cost = transform.parent.Find("cost (1)").gameObject;
        lbl_cost = go_cost.GetComponentInChildren<UILabel>();

        go_free = transform.parent.Find("free").gameObject;
        lbl_free = transform.parent.Find("free/lbl_free_count").GetComponent<UILabel>();

    }

    #endregion

    #region variables
    #endregion

    #region public methods

    public void Active(bool _b)
    {
        col.enabled = _b;
    }

    #endregion

    #region private methods
    #endregion

    #region listeners
    public void addListeners()
    {

    }

    public void removeListeners()
    {

    }
    #endregion

    #region UNITY
    void Awake()
    {
        // Replaces any collider set in the inspector; btn must be assigned or this throws.
        col = btn.GetComponent<Collider>();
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
    #endregion
}
