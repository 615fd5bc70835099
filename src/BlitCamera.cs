/*
 * Post-process hook: after the attached camera renders, it draws the texture in rt through mat
 * into the currently active render target.
 */
using UnityEngine;
using DG.Tweening;

public class BlitCamera : MonoBehaviour 
{
    #region "Enums"

    #endregion

    #region "Events"

    #endregion

    #region "Public: Variables"

    public Camera cam;
    public Material mat;
    public RenderTexture rt;

    #endregion

    #region "Protected: Variables"

    #endregion

    #region "Private: Variables"

    #endregion

    #region "Properties"

    #endregion

    #region "Public: Functions"

    /// <summary>
    /// Unity calls this after the camera renders. The incoming src and dest are not passed to Blit,
    /// so the result depends only on rt, mat and whichever render target is active at that moment.
    /// </summary>
    void OnRenderImage(RenderTexture src, RenderTexture dest)
    {
        Graphics.Blit(rt, mat);
    }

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

    }

    #endregion

    #region "Getter or Setter: Functions"

    #endregion
}
