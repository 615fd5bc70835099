/*
 * Plays a one-shot effect travelling between two world points: the endpoints go into twn, then a
 * DOTween sequence starts the particles and trail, plays the EFF animation, stops emission, waits
 * for the trail or the first particle system to run out, and moves trans_parent back to its local
 * origin. SeqStart and SeqEnd split this at the wait, so the reset only happens if SeqEnd runs
 * after SeqStart.
 */
using UnityEngine;

using DG.Tweening;

public class TrailVFX:MonoBehaviour
{
	public static string EFF = "Eff";

	public UITweenerAnimation anim;
	public TweenPositionVariant twn;

	public Transform trans_parent;

	public ParticleSystem[] ps;
	public TrailRenderer trail;

	public void Play( Vector3 _from, Vector3 _to )
	{
		twn.worldSpace = true;
		twn.from = _from;
		twn.to = _to;

		// Recyclable, and the false flag keeps it on scaled time, so Time.timeScale slows or
		// pauses it.
		var seq = DG.Tweening.DOTween.Sequence().SetRecyclable(true).SetUpdate(UpdateType.Normal, false);

		seq.AppendCallback( ()=>
			{
				for( int i=0, count=ps.Length; i<count; i++ )
				{
					ps[i].Play( true );
				}
				if( trail != null )
				{
					trail.enabled = true;
				}
			});
		seq.Append( DOTweenUtil.DOEnableAndPlayTweenAnimation( anim, EFF, true, true ) );
		seq.AppendCallback( ()=>
			{
				for( int i=0, count=ps.Length; i<count; i++ )
				{
					ps[i].Stop( true );
				}
			});

		float dur = 0f;
		if( trail != null )
		{
			dur = trail.time;
		}
		else
		{
			// Without a trail the first particle system's duration sets the wait, so ps must then hold
			// at least one entry.
			dur = ps[0].main.duration;
		}

		// trail.time is how long trail points live, so waiting it out lets the drawn trail fade
		// before it is disabled.
		seq.AppendInterval( dur );
		seq.AppendCallback( ()=>
			{
				trans_parent.localPosition = Vector3.zero;
				if( trail != null )
				{
					trail.enabled = false;
				}
			});
	}

	public float Duration() { return anim.Duration( EFF ); }

	public Sequence SeqStart( Vector3 _from, Vector3 _to, float _addedDelay=0f )
	{
		twn.worldSpace = true;
		twn.from = _from;
		twn.to = _to;

		var seq = DG.Tweening.DOTween.Sequence().SetRecyclable(true).SetUpdate(UpdateType.Normal, false);

		seq.AppendCallback( ()=>
			{
				for( int i=0, count=ps.Length; i<count; i++ )
				{
					ps[i].Play( true );
				}
				if( trail != null )
				{
					trail.enabled = true;
				}
			});
		seq.Append( DOTweenUtil.DOEnableAndPlayTweenAnimation( anim, EFF, true, true ) );
		// _addedDelay keeps the particles emitting for longer after the animation; zero or
		// negative values add no step.
		if( _addedDelay > 0f )
		{
			seq.AppendInterval( _addedDelay );
		}
		seq.AppendCallback( ()=>
			{
				for( int i=0, count=ps.Length; i<count; i++ )
				{
					ps[i].Stop( true );
				}
			});

		return seq;
	}
	public Sequence SeqEnd()
	{
		var seq = DG.Tweening.DOTween.Sequence();

		float dur = 0f;
		if( trail != null )
		{
			dur = trail.time;
		}
		else
		{
			dur = ps[0].main.duration;
		}
		// This waits 0.3 seconds longer than Play's wait, so a trail time of 0.5 waits 0.8 before
		// the reset. Unlike the other two, this sequence is not made recyclable.
		dur += 0.3f;

		seq.AppendInterval( dur );
		seq.AppendCallback( ()=>
			{
				trans_parent.localPosition = Vector3.zero;
				if( trail != null )
				{
					trail.enabled = false;
				}
			});

		return seq;
	}

	public void addListeners()
	{
	}
	public void removeListeners()
	{
	}
	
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
}
