
/*
 * Keeps tran_parent on a target: each frame that tran_target is assigned, Update copies the
 * target's world position onto tran_parent. With no target, tran_parent stays where it was last
 * placed.
 */
using UnityEngine;

public class StoneReduceVFX : MonoBehaviour
{
    public Transform tran_parent;
    public Transform tran_target;
    public ParticleSystem ps;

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
        if (tran_target != null)
        {
            tran_parent.position = tran_target.position;
        }
    }

    [ContextMenu("Debug")]
    private void d_debug()
    {
    }
}
