/*
 * Drives one flying pass marker. Play copies a duration, start and end positions and start and end
 * scales into its position and scale tweens, then starts the tween animation. Its sprite and bar
 * fields are set from outside before each Play.
 */
using GC;

using UnityEngine;

public class PassView : MonoBehaviour
{
    public TweenPositionVariant tp;
    public TweenScale ts;

    [Space(20)]
    public UITweenerAnimation anim;

    public UI2DSprite spr_b;
    public GameObject go_bar;

    public void Play(float _duration, Vector3 _from, Vector3 _to, Vector3 _from_scale, Vector3 _to_scale)
    {
        tp.duration = _duration;
        tp.worldSpace = true;
        // Both tweens get the same duration, so the marker finishes moving and scaling together.
        ts.duration = _duration;
        tp.from = _from;
        tp.to = _to;
        ts.from = _from_scale;
        ts.to = _to_scale;
        
        anim.Play("Play", true, true);
    }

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
