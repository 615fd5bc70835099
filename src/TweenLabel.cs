using UnityEngine;

/// <summary>
/// Counts the number on the label of this object from "from" to "to" (e.g. a score going up).
/// </summary>
public class TweenLabel : UITweener
{
	public int from;
	public int to;

	/// <summary>The current (unrounded) value.</summary>
	public float _val;

	UILabel m_label;

	protected override void OnUpdate(float factor, bool isFinished)
	{
		_val = from + (to - from) * factor;
		if (m_label == null)
			m_label = GetComponent<UILabel>();
		if (m_label != null)
			m_label.text = Mathf.RoundToInt(_val).ToString();
	}
}
