/*
 * Swaps the TrueType font on a hand-picked list of labels, run from the component's Debug context
 * menu rather than during play.
 */
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;

public class ChangeFont : MonoBehaviour 
{
    #region "Enums"

    #endregion

    #region "Events"

    #endregion

    #region "Public: Variables"

    public List<UILabel> lbls;
    public Font from;
    public Font to;

    #endregion

    #region "Protected: Variables"

    #endregion

    #region "Private: Variables"

    #endregion

    #region "Properties"

    #endregion

    #region "Public: Functions"

    #endregion

    #region "Protected: Functions"

    #endregion

    #region "Private: Functions"

    private void Awake()
    {

    }

    private void Start()
    {
        this.addListeners();
    }

    void OnDestroy()
    {
        this.removeListeners();
    }

    void Update()
    {

    }

    public void addListeners()
    {

    }
    public void removeListeners()
    {

    }

    [ContextMenu("Debug")]
    private void d_debug()
    {
        // Only labels whose current font is exactly from are switched to to; labels on any other
        // font are left alone, so a second run changes nothing further.
        for (int i = 0; i < lbls.Count; i++)
        {
            if (lbls[i].trueTypeFont == from)
            {
                lbls[i].trueTypeFont = to;
            }
        }
    }

    #endregion

    #region "Getter or Setter: Functions"

    #endregion
}
