using UnityEngine;

/// <summary>
/// TweenPosition along a bent path: halfway it is pushed aside by the variant offsets (plus a
/// random offset drawn once per play, and variant_right perpendicular to the path in the XY
/// plane); the ends stay at from and to.
/// </summary>
public class TweenPositionVariant : TweenPosition
{
	public float variant_x;
	public float variant_y;
	public float variant_z;
	public float variant_right;
	public float randomOffet;

	Vector3 _randomVariant;
	bool _drawn;

	protected override void OnUpdate(float factor, bool isFinished)
	{
		if (!_drawn || factor <= 0f)
		{
			_randomVariant = new Vector3(Random.Range(-randomOffet, randomOffet), Random.Range(-randomOffet, randomOffet), Random.Range(-randomOffet, randomOffet));
			_drawn = true;
		}

		// sin(factor·π) is 0 at both ends and 1 halfway, so the offsets bend the path only.
		float sin = Mathf.Sin(factor * Mathf.PI);
		Vector3 pos = from * (1f - factor) + to * factor
			+ (_randomVariant + new Vector3(variant_x, variant_y, variant_z)) * sin;
		if (variant_right != 0f)
			pos += Vector3.Cross(to - from, new Vector3(0, 0, 1)).normalized * variant_right * sin;
		value = pos;
	}
}
