/*
 * Editor helper that walks UIAnchor components and tags each non-centered one with a BannerUpdate
 * component whose id is a short code for the anchor's side. The work runs only when
 * FindAllInSceneOrBaseObject is invoked, here through the component's context menu. The lifecycle
 * methods call the listener hooks, whose bodies are empty.
 */
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;
using UnityEngine.SceneManagement;

public class AddBannerAnchor : MonoBehaviour 
{
    #region "Enums"

    #endregion

    #region "Events"

    #endregion

    #region "Public: Variables"

    [Space(10)]
    //If null, search in scene, if set, search in game object
    public GameObject base_object;

    #endregion

    #region "Protected: Variables"

    #endregion

    #region "Private: Variables"

    #endregion

    #region "Properties"

    #endregion

    #region "Public: Functions"
    
	[ContextMenu("Find All")]
    public void FindAllInSceneOrBaseObject()
    {
        // Anchors from all search roots are gathered first, so the tagging pass below runs over
        // one flat list.
        List<UIAnchor> all = new List<UIAnchor>();
        List<GameObject> findResult = null;
        
        // With no base object, each root of the active scene becomes a search root, so the whole
        // scene hierarchy is covered.
        if (base_object == null)
            findResult = new List<GameObject>(SceneManager.GetActiveScene().GetRootGameObjects());
        else
            findResult = new List<GameObject>() { base_object };

        foreach (var item in findResult)
        {
            if (item == null)
                continue;

            // Passing true includes anchors on inactive objects, so hidden UI is tagged as well.
            foreach (var a in item.GetComponentsInChildren<UIAnchor>(true))
            {
                all.Add(a);
            }
        }

        for (int i = 0; i < all.Count; i++)
        {
            // Centered anchors get no BannerUpdate added and their id is not touched.
            if (all[i].side == UIAnchor.Side.Center)
                continue;

            // The null check keeps repeated runs from stacking a second BannerUpdate on the same
            // object.
            if (all[i].GetComponent<BannerUpdate>() == null)
                all[i].gameObject.AddComponent<BannerUpdate>();

            // Any side other than Center and the six cases below gets a BannerUpdate whose id is
            // left as it was; a BottomLeft anchor, for example, ends up with id "BL".
            switch (all[i].side)
            {
            case UIAnchor.Side.Bottom:
                all[i].gameObject.GetComponent<BannerUpdate>().id = "B";
                break;
            case UIAnchor.Side.BottomLeft:
                all[i].gameObject.GetComponent<BannerUpdate>().id = "BL";
                break;
            case UIAnchor.Side.BottomRight:
                all[i].gameObject.GetComponent<BannerUpdate>().id = "BR";
                break;
            case UIAnchor.Side.Top:
                all[i].gameObject.GetComponent<BannerUpdate>().id = "T";
                break;
            case UIAnchor.Side.TopLeft:
                all[i].gameObject.GetComponent<BannerUpdate>().id = "TL";
                break;
            case UIAnchor.Side.TopRight:
                all[i].gameObject.GetComponent<BannerUpdate>().id = "TR";
                break;
            }
        }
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
