/*
 * Base class for markers placed on tiles. SetPosition parents the marker to a transform and stacks
 * it by index. The depth, index and type hooks do nothing here and are overridden by the highlight
 * and tag subclasses.
 */
using Ixnonia;
using UnityEngine;

public class ItemDropIndicator : MonoBehaviour
{
    public UISprite spr;

    public Transform parent;
    public int tile, ID;

    public virtual void SetPosition(Transform _parent, int _index = 0)
    {
        // The local transform is reset under the new parent before the offset is added, so
        // repeated calls do not accumulate.
        Utils.SetParentAndResetLocalTransform(_parent, transform);
        // Each index step raises the marker by 20 units, so index 2 sits 40 units above index 0.
        transform.localPosition += new Vector3(0, 20 * _index, 0);
    }

    public virtual void SetDepth(int _depth, int _index = 0) { }

    public virtual void SetIndex(string s_theme, int _index) { }
    public virtual void SetType(string s_theme, IndicatorType _type) { }


    #region Init
    public void addListeners()
    {

    }
    public void removeListeners()
    {

    }
    #endregion



    #region ========== MonoBehaviour Functions ==========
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
    }
    #endregion
}
