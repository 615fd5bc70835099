/*
 * Tweens a single float between from and to and passes each sample to a setter delegate, an
 * optional update callback and the onChange listeners. init supplies the getter and setter, and
 * the three-argument Begin needs that getter to read its starting value.
 */
using UnityEngine;
using System.Collections.Generic;

public class TweenValue : UITweener
{

    public float from = 0f;
	public float to;

	public bool inited = false;
	public GetterDelegate get;
	public SetterDelegate set;
	public UpdateDelegate update;

	float m_value = 0;
	public float value {
		get { return m_value; }
		// Stores the value first, then forwards it to the setter when one is assigned.
		set {
			m_value = value;
			if (set == null)
				return;
			set(value);
		}
	}

	public List<EventDelegate> onChange = new List<EventDelegate>();

	/// <summary>
	/// Disables the component so it does not play until Begin is called. It seeds the stored value
	/// from the getter without calling the setter.
	/// </summary>
	public TweenValue init(GetterDelegate _get, SetterDelegate _set, UpdateDelegate _update = null)
	{
		inited = true;
		ignoreTimeScale = false;
		get = _get;
		set = _set;
		update = _update;
		enabled = false;
		m_value = _get();

		return this;
	}

	protected override void OnUpdate(float factor, bool isFinished)
	{
		// Linear blend. Example: from 0, to 10 and factor 0.25 give 2.5.
		float f = from * (1f - factor) + to * factor;
		value = f;
		if (update != null)
			update(value, isFinished);

		if (EventDelegate.IsValid(onChange))
			EventDelegate.Execute(onChange);
	}

	public TweenValue Begin(float _delay, float _duration, float _to, float _from)
	{
		from = _from;
		to = _to;
		delay = _delay;

		ResetToBeginning();

		// A zero or negative duration jumps straight to the end and leaves the tween disabled.
		if (_duration <= 0f)
		{
			Sample(1f, true); enabled = false;
		}
		else
		{
			duration = _duration;
			PlayForward();
		}

		return this;
	}
	public TweenValue Begin( float _delay, float _duration, float _to) {
		// Starts from whatever the getter currently returns.
		return Begin( _delay, _duration, _to, this.get());
	}
	public TweenValue Begin( float _duration, float _to ) {
		return Begin( 0, _duration, _to);
	}

	/// <summary>
	/// Set the 'from' value to the current one.
	/// </summary>

	[ContextMenu("Set 'From' to current value")]
	public override void SetStartToCurrentValue() { from = value; }

	/// <summary>
	/// Set the 'to' value to the current one.
	/// </summary>

	[ContextMenu("Set 'To' to current value")]
	public override void SetEndToCurrentValue() { to = value; }

	/// <summary>
	/// Assume the 'from' value.
	/// </summary>

	[ContextMenu("Assume value of 'From'")]
	void SetCurrentValueToStart() { value = from; }

	/// <summary>
	/// Assume the 'to' value.
	/// </summary>

	[ContextMenu("Assume value of 'To'")]
	void SetCurrentValueToEnd() { value = to; }

	public delegate float GetterDelegate();
	public delegate void SetterDelegate(float value);
    public delegate void UpdateDelegate(float value, bool finished);
}
