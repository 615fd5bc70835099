// Stand-in for NGUI's tweeners (UITweener, TweenAlpha/Color/Position/Scale/Transform): they interpolate over the engine's frames.
using System.Collections.Generic;
using UnityEngine;

public abstract class UITweener : MonoBehaviour
{
	public enum Method { Linear, EaseIn, EaseOut, EaseInOut, BounceIn, BounceOut }
	public enum Style { Once, Loop, PingPong }

	/// The tweener whose onFinished callbacks are running.
	public static UITweener current;

	public Method method = Method.Linear;
	public Style style = Style.Once;
	public AnimationCurve animationCurve = new AnimationCurve(new Keyframe(0f, 0f, 0f, 1f), new Keyframe(1f, 1f, 1f, 0f));
	public bool ignoreTimeScale = true;
	public float delay = 0f;
	public float duration = 1f;
	public bool steeperCurves = false;
	public int tweenGroup = 0;
	/// Left out of the collection's total duration (UITweenerCollection).
	public bool b_ignored = false;
	public List<EventDelegate> onFinished = new List<EventDelegate>();

	protected bool mStarted = false;
	float mStartTime = 0f;
	float mFactor = 0f;
	float mSign = 1f;

	/// Factor change per second, signed by the play direction.
	public float amountPerDelta { get { return duration > 0f ? mSign / duration : mSign * 1000f; } }

	public float tweenFactor { get { return mFactor; } set { mFactor = Mathf.Clamp01(value); } }

	public virtual float totalDuration { get { return delay + duration; } }

	public virtual void Cache() { }

	void Update()
	{
		float delta = ignoreTimeScale ? RealTime.deltaTime : Time.deltaTime;
		float time = ignoreTimeScale ? RealTime.time : Time.time;

		if (!mStarted)
		{
			delta = 0f;
			mStarted = true;
			mStartTime = time + delay;
		}
		if (time < mStartTime) return;

		mFactor += duration > 0f ? amountPerDelta * delta : mSign;

		if (style == Style.Loop)
		{
			if (mFactor > 1f || mFactor < 0f) mFactor -= Mathf.Floor(mFactor);
		}
		else if (style == Style.PingPong)
		{
			if (mFactor > 1f)
			{
				mFactor = 1f - (mFactor - Mathf.Floor(mFactor));
				mSign = -mSign;
			}
			else if (mFactor < 0f)
			{
				mFactor = -mFactor;
				mFactor -= Mathf.Floor(mFactor);
				mSign = -mSign;
			}
		}

		if (style == Style.Once && (duration <= 0f || mFactor > 1f || mFactor < 0f))
		{
			mFactor = Mathf.Clamp01(mFactor);
			Sample(mFactor, true);
			enabled = false;
			Finished();
		}
		else Sample(mFactor, false);
	}

	void Finished()
	{
		UITweener before = current;
		current = this;
		// Callbacks may add to or replace the list; the ones that ran and are not one-shot stay.
		List<EventDelegate> run = onFinished;
		onFinished = new List<EventDelegate>();
		EventDelegate.Execute(run);
		foreach (EventDelegate ed in run)
			if (ed != null && !ed.oneShot && !onFinished.Contains(ed)) onFinished.Add(ed);
		current = before;
	}

	public void SetOnFinished(EventDelegate.Callback del) { EventDelegate.Set(onFinished, del); }
	public void AddOnFinishedOneShot(EventDelegate.Callback del) { EventDelegate.Add(onFinished, del, true); }

	/// Applies the eased factor (0..1) to the target.
	public void Sample(float factor, bool isFinished)
	{
		float val = Mathf.Clamp01(factor);
		switch (method)
		{
			case Method.EaseIn:
				val = 1f - Mathf.Sin(0.5f * Mathf.PI * (1f - val));
				if (steeperCurves) val *= val;
				break;
			case Method.EaseOut:
				val = Mathf.Sin(0.5f * Mathf.PI * val);
				if (steeperCurves) { val = 1f - val; val = 1f - val * val; }
				break;
			// In this stub steeperCurves has no effect on EaseInOut, unlike NGUI, which makes this
			// curve steeper on both sides of the midpoint when that flag is set.
			case Method.EaseInOut:
				val = val - Mathf.Sin(val * 2f * Mathf.PI) / (2f * Mathf.PI);
				break;
			case Method.BounceIn:
				val = 1f - Bounce(1f - val);
				break;
			case Method.BounceOut:
				val = Bounce(val);
				break;
		}
		OnUpdate(animationCurve != null ? animationCurve.Evaluate(val) : val, isFinished);
	}

	static float Bounce(float t)
	{
		if (t < 1f / 2.75f) return 7.5625f * t * t;
		if (t < 2f / 2.75f) { t -= 1.5f / 2.75f; return 7.5625f * t * t + 0.75f; }
		if (t < 2.5f / 2.75f) { t -= 2.25f / 2.75f; return 7.5625f * t * t + 0.9375f; }
		t -= 2.625f / 2.75f;
		return 7.5625f * t * t + 0.984375f;
	}

	public void PlayForward() { Play(true); }

	/// Plays from the current factor in the given direction; a disabled tweener is enabled and
	/// waits its delay again.
	public void Play(bool forward)
	{
		mSign = forward ? 1f : -1f;
		if (!enabled)
		{
			enabled = true;
			mStarted = false;
		}
		Update();
	}

	/// Back to the start of the current direction (factor 0 forward, 1 in reverse), delay included.
	public void ResetToBeginning()
	{
		mStarted = false;
		mFactor = mSign < 0f ? 1f : 0f;
		Sample(mFactor, false);
	}

	protected abstract void OnUpdate(float factor, bool isFinished);

	public virtual void SetStartToCurrentValue() { }
	public virtual void SetEndToCurrentValue() { }

	/// Gets (or adds) the T on go and starts it from factor 0 over duration.
	public static T Begin<T>(GameObject go, float duration, float delay = 0f) where T : UITweener
	{
		T comp = go.GetComponent<T>();
		if (comp == null) comp = go.AddComponent<T>();
		comp.mStarted = false;
		comp.mFactor = 0f;
		comp.mSign = 1f;
		comp.duration = duration;
		comp.delay = delay;
		comp.style = Style.Once;
		comp.enabled = true;
		return comp;
	}
}

public class TweenAlpha : UITweener
{
	public float from = 1f;
	public float to = 1f;

	UIRect mRect;
	float mAlpha = 1f;

	UIRect cachedRect { get { if (mRect == null) mRect = GetComponent<UIRect>(); return mRect; } }

	public float value
	{
		get { return cachedRect != null ? cachedRect.alpha : mAlpha; }
		set { if (cachedRect != null) cachedRect.alpha = value; else mAlpha = value; }
	}

	protected override void OnUpdate(float factor, bool isFinished) { value = Mathf.Lerp(from, to, factor); }

	public static TweenAlpha Begin(GameObject go, float duration, float alpha, float delay = 0f)
	{
		TweenAlpha comp = UITweener.Begin<TweenAlpha>(go, duration, delay);
		comp.from = comp.value;
		comp.to = alpha;
		if (duration <= 0f) { comp.Sample(1f, true); comp.enabled = false; }
		return comp;
	}

	public override void SetStartToCurrentValue() { from = value; }
	public override void SetEndToCurrentValue() { to = value; }
}

/// This NGUI tweens a widget's colour and, when asked, its blend colour and gamma too.
public class TweenColor : UITweener
{
	public Color from = Color.white;
	public Color to = Color.white;
	public bool b_tweenBase = true;
	public bool b_tweenBlend = false;
	public Color from_blend = new Color(1f, 1f, 1f, 0f);
	public Color to_blend = new Color(1f, 1f, 1f, 0f);
	public bool b_tweenGamma = false;
	public float from_gamma = 1f;
	public float to_gamma = 1f;

	UIWidget mWidget;
	UIPanel mPanel;
	Color mColor = Color.white;

	void FindTarget()
	{
		if (mWidget == null) mWidget = GetComponent<UIWidget>();
		if (mWidget == null && mPanel == null) mPanel = GetComponent<UIPanel>();
	}

	public Color value
	{
		get
		{
			FindTarget();
			if (mWidget != null) return mWidget.color;
			if (mPanel != null) return mPanel.color;
			return mColor;
		}
		set
		{
			FindTarget();
			if (mWidget != null) mWidget.color = value;
			else if (mPanel != null) mPanel.color = value;
			else mColor = value;
		}
	}

	protected override void OnUpdate(float factor, bool isFinished)
	{
		if (b_tweenBase) value = Color.Lerp(from, to, factor);
		FindTarget();
		if (mWidget == null) return;
		if (b_tweenBlend) mWidget.blendColor = Color.Lerp(from_blend, to_blend, factor);
		if (b_tweenGamma) mWidget.gammaCorrection = Mathf.Lerp(from_gamma, to_gamma, factor);
	}

	public static TweenColor Begin(GameObject go, float duration, bool tweenBase, Color color, bool tweenBlend, Color blend, bool tweenGamma, float gamma)
	{
		TweenColor comp = UITweener.Begin<TweenColor>(go, duration);
		comp.b_tweenBase = tweenBase;
		comp.b_tweenBlend = tweenBlend;
		comp.b_tweenGamma = tweenGamma;
		comp.from = comp.value;
		comp.to = color;
		comp.FindTarget();
		if (comp.mWidget != null)
		{
			comp.from_blend = comp.mWidget.blendColor;
			comp.from_gamma = comp.mWidget.gammaCorrection;
		}
		comp.to_blend = blend;
		comp.to_gamma = gamma;
		if (duration <= 0f) { comp.Sample(1f, true); comp.enabled = false; }
		return comp;
	}

	public override void SetStartToCurrentValue() { from = value; }
	public override void SetEndToCurrentValue() { to = value; }
}

public class TweenPosition : UITweener
{
	public Vector3 from;
	public Vector3 to;
	public bool worldSpace = false;

	public Vector3 value
	{
		get { return worldSpace ? transform.position : transform.localPosition; }
		set { if (worldSpace) transform.position = value; else transform.localPosition = value; }
	}

	protected override void OnUpdate(float factor, bool isFinished) { value = from * (1f - factor) + to * factor; }

	public override void SetStartToCurrentValue() { from = value; }
	public override void SetEndToCurrentValue() { to = value; }
}

public class TweenScale : UITweener
{
	public Vector3 from = Vector3.one;
	public Vector3 to = Vector3.one;

	public Vector3 value { get { return transform.localScale; } set { transform.localScale = value; } }

	protected override void OnUpdate(float factor, bool isFinished) { value = from * (1f - factor) + to * factor; }

	public override void SetStartToCurrentValue() { from = value; }
	public override void SetEndToCurrentValue() { to = value; }
}

/// Moves, turns and scales the object from one transform to another (from its own pose when from is null).
public class TweenTransform : UITweener
{
	public Transform from;
	public Transform to;
	public bool parentWhenFinished = false;

	Transform mTrans;
	Vector3 mPos;
	Quaternion mRot;
	Vector3 mScale;

	protected override void OnUpdate(float factor, bool isFinished)
	{
		if (to == null) return;
		if (mTrans == null)
		{
			mTrans = transform;
			mPos = mTrans.position;
			mRot = mTrans.rotation;
			mScale = mTrans.localScale;
		}
		if (from != null)
		{
			mTrans.position = from.position * (1f - factor) + to.position * factor;
			mTrans.localScale = from.localScale * (1f - factor) + to.localScale * factor;
			mTrans.rotation = Quaternion.Slerp(from.rotation, to.rotation, factor);
		}
		else
		{
			mTrans.position = mPos * (1f - factor) + to.position * factor;
			mTrans.localScale = mScale * (1f - factor) + to.localScale * factor;
			mTrans.rotation = Quaternion.Slerp(mRot, to.rotation, factor);
		}
		if (parentWhenFinished && isFinished) mTrans.parent = to;
	}

	public static TweenTransform Begin(GameObject go, float duration, Transform to) { return Begin(go, duration, null, to); }

	public static TweenTransform Begin(GameObject go, float duration, Transform from, Transform to)
	{
		TweenTransform comp = UITweener.Begin<TweenTransform>(go, duration);
		comp.from = from;
		comp.to = to;
		if (duration <= 0f) { comp.Sample(1f, true); comp.enabled = false; }
		return comp;
	}
}
