/*
 * Tweens a number from 'from' to 'to' but shows only its fractional part on the sibling UISlider,
 * so the bar fills once per whole unit passed; OnRoundTrip gets the new integer part each time it
 * changes.
 */
using UnityEngine;
using System;

public class TweenSlider : UITweener
{
	public float from;
	public float to;

	public Action<int> OnRoundTrip;
	public bool	b_setZeroWhenFull = false;

	UISlider m_slider;
	public UISlider cachedSlider {
		get {
			if ( m_slider == null ) {
				m_slider = GetComponent<UISlider>();
			}
			return m_slider;
		}
	}

	/// <summary>
	/// Tween the value.
	/// </summary>
	protected override void OnUpdate (float factor, bool isFinished) 
	{
		float v = (1-factor) * from + factor * to;
		// v = 2.75 shows 0.75; a whole v shows 0 mid-tween, and at factor 1 shows a full bar
		// unless b_setZeroWhenFull is set.
		float f = (v != Mathf.Floor(v)) ? v - Mathf.Floor(v) : ((factor==1&&!b_setZeroWhenFull)?1f:0f);
		cachedSlider.value = f;

		// Before the tweener has started, the integer part is only recorded, so the first sample
		// raises no callback.
		if(!mStarted) {
			i_lastVal = (int)v;
		}
		if(i_lastVal != (int)v) {
			i_lastVal = (int)v;
			if(OnRoundTrip!=null) {
				OnRoundTrip((int)i_lastVal);
			}
		}
	}

	int	i_lastVal;//过程中记录一下值

	[ContextMenu("Debug")]
	void d_debug( ) {
	}
}
