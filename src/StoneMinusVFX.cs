
/*
 * Holds a label and a tween animation for other code to drive; its lifecycle hooks only call
 * listener methods that are empty.
 */
using UnityEngine;

public class StoneMinusVFX : MonoBehaviour
{
    public UILabel lbl;
    public UITweenerAnimation anim;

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
