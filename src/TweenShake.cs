/*
 * Tweener that jitters the local position in x and y by a random amount whose limit moves from
 * 'from' to 'to', resetting to zero at both ends.
 */
using UnityEngine;

public class TweenShake : UITweener
{
	public float from;
	public float to;

	protected override void OnUpdate (float factor, bool isFinished) 
	{
		if (tweenFactor == 0 || tweenFactor == 1) {
			//这2个值开始结束的时候复原
			transform.localPosition = Vector3.zero;
		} else {
			// For example from 4, to 0 and factor 0.25 give v = 3, so each axis lands in [-3, 3].
			float v = from * (1 - factor) + to * factor;
			transform.localPosition = new Vector3(Random.Range(-v, v), Random.Range(-v, v), 0);
		}
	}

	[ContextMenu("Debug")]
	void d_debug( ) {
		
	}
}
