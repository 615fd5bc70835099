/*
 * Replays a tween animation on a fixed rhythm. Each frame it turns real time into a phase within a
 * cycle of twice twn's duration. Whenever the phase wraps back toward 0, it queues a DOTween
 * sequence that plays anim's "Debug" animation twice in a row.
 */
using UnityEngine;
using DG.Tweening;


public class TestDoTween : MonoBehaviour 
{
	public UITweenerAnimation anim;

	public UITweener twn;

	float f_lastDelta;

	#region frequently used

	public void addListeners( )
	{

	}

	public void removeListeners( )
	{
		
	}

	#endregion

	// Use this for initialization
	void Awake( )
	{
		// -1 lies below any phase, so the first frame never triggers.
		f_lastDelta = -1f;
	}
	
	// Use this for initialization
	void Start( )
	{
		addListeners( );
	}

	void OnDestroy()
	{
		removeListeners( );
	}
	
	// Update is called once per frame
	void Update( )
	{
		// With a duration of 0.5 s the cycle is 1 s, so at 2.3 s the phase is 0.3.
		var _delta = (RealTime.time / (twn.duration * 2f)) % 1f;

		if(_delta < f_lastDelta)
		{
			DOTween.Sequence()
            	.Append(anim.DOPlayTweenAnimation("Debug", true, true, false))
				.Append(anim.DOPlayTweenAnimation("Debug", true, true, false));
		}
		f_lastDelta = _delta;
		
	}

	#region debug

	[ContextMenu("Debug")]
	void d_debug( )
	{
		
	}

	#endregion
}
