/*
 * Holds a particle system and its renderer for other code to use; its lifecycle hooks and listener
 * methods contain no logic.
 */
using UnityEngine;

public class SkillVFX : MonoBehaviour
{
    public ParticleSystem ps;
    public ParticleSystemRenderer psr;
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
