/*
 * Moves an object between two transforms along a bowed path. A fixed per-axis offset plus a random
 * per-axis offset, drawn on the first sample, is scaled by sin(factor·π), which is zero at both
 * ends and largest at the midpoint; an optional sideways push at right angles to the travel
 * direction in the XY plane is added the same way. Without a 'from', it blends straight from the
 * world pose captured on the first sample. The static Begin overloads get the component through
 * UITweener.Begin and jump to the end pose for non-positive durations.
 */
using UnityEngine;

public class TweenTransformVariant : TweenTransform
{
	public float variant_x;//偏移xyzright
	public float variant_y;
	public float variant_z;
	public float variant_right;
	/// <summary>
	/// Each axis draws once from [-randomOffet, randomOffet].
	/// </summary>
	public float randomOffet;
		
	float _randomVariant_x ;
	float _randomVariant_y ;
	float _randomVariant_z;

	//因为要记录一开始的位置，但tween的开始帧不知道是几，所以首次执行时记录下对象的位置与朝向
	// from to真的存在情况下，这些记得就多余了
	Transform trans ;
	Vector3 pos;
	Quaternion rot;
	Vector3 scale;	
	Vector3 _rightDir = Vector3.zero;

	/// <summary>
	/// Tween the value.
	/// </summary>
	override protected void OnUpdate(float factor, bool isFinished)
	{
		if(to != null)
		{
			// trans stays null until the first update, so the random offsets and the start pose
			// are captured once per component.
			if(trans == null)
			{
				//首次计算的游戏帧数，随机一个偏离
				_randomVariant_x = Random.Range(-randomOffet, randomOffet);
				_randomVariant_y = Random.Range(-randomOffet, randomOffet);
				_randomVariant_z = Random.Range(-randomOffet, randomOffet);
				
				trans = transform ;
				pos = trans.position;
				rot = trans.rotation;
			}

			if( from != null) 
			{

				var sin = Mathf.Sin(factor*Mathf.PI);

				trans.position = from.position * (1 - factor) + to.position * factor 
					+ new Vector3(_randomVariant_x + variant_x, _randomVariant_y + variant_y, _randomVariant_z + variant_z)* sin
						;
				if ( variant_right != 0 )
				{
					// Crossing the travel vector with +Z gives the perpendicular in the XY plane;
					// travel along +X gives -Y, so a positive variant_right bows toward -Y. If
					// both positions coincide, the push is zero.
					trans.position  +=  Vector3.Cross (to.position-from.position, new Vector3(0,0,1) ).normalized * variant_right * sin;
				}
				
				
				trans.rotation = Quaternion.Slerp(from.rotation, to.rotation, factor);
			}
			else
			{
				// With no 'from', the captured start pose is used and no curve offsets apply.
				trans.position = pos * (1 - factor) + to.position * factor;
				trans.rotation = Quaternion.Slerp(rot, to.rotation, factor);
			}
			

			if (parentWhenFinished && isFinished) 
			{
				// Reparents only on the finishing sample, and only when parentWhenFinished is set.
				trans.parent = to;
			}
		}
	}

	static public TweenTransform Begin (GameObject go, float duration, Transform to)
	{
		return Begin(go, duration, null, to);
	}

	static public TweenTransform Begin (GameObject go, float duration, Transform from, Transform to)
	{
		TweenTransform comp = UITweener.Begin<TweenTransformVariant>(go, duration);
		comp.from = from;
		comp.to = to;

		// A non-positive duration samples the end pose at once and disables the component so it
		// does not update again.
		if (duration <= 0f)
		{
			comp.Sample(1f, true);
			comp.enabled = false;
		}
		return comp;
	}

}
