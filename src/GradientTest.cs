/*
 * Exposes a Gradient field for editing in the inspector. Its lifecycle hooks and listener methods
 * are empty, so apart from holding the gradient it does nothing at runtime.
 */
using UnityEngine;
using DG.Tweening;
using UnityEngine.Purchasing;

public class GradientTest : MonoBehaviour
{
    public Gradient grad;

    // ================================================================================ //

    #region debug
    [ContextMenu("Debug")]
    void d_debug()
    {

    }

    #endregion

    #region variables
    #endregion

    #region public methods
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
