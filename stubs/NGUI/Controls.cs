// Stand-in for NGUI's input controls (UIInput, UIToggle, UIProgressBar, UISlider, UIEventTrigger, UIButtonOffset, UIPlayTween): they hold their value and run their callbacks.
using System.Collections.Generic;
using UnityEngine;

/// A text field. The host puts text in with `value` and then calls Submit, as pressing Return would.
public class UIInput : MonoBehaviour
{
	public static UIInput current;

	[SerializeField] string mValue = "";

	/// The label that shows the text, if any.
	public UILabel label;
	public List<EventDelegate> onSubmit = new List<EventDelegate>();
	public List<EventDelegate> onChange = new List<EventDelegate>();

	/// Setting a different text runs onChange.
	public string value
	{
		get { return mValue ?? ""; }
		set
		{
			if (value == null) value = "";
			if (value == mValue) return;
			mValue = value;
			if (label != null) label.text = value;
			UIInput before = current;
			current = this;
			EventDelegate.Execute(onChange);
			current = before;
		}
	}

	public bool isSelected
	{
		get { return UICamera.selectedObject == gameObject; }
		set
		{
			if (value) UICamera.selectedObject = gameObject;
			else if (UICamera.selectedObject == gameObject) UICamera.selectedObject = null;
		}
	}

	public void Submit()
	{
		if (!gameObject.activeInHierarchy) return;
		UIInput before = current;
		current = this;
		EventDelegate.Execute(onSubmit);
		current = before;
	}
}

/// A checkbox: a click flips it, and a change runs onChange.
public class UIToggle : UIWidgetContainer
{
	public static UIToggle current;

	public bool startsActive = false;
	public List<EventDelegate> onChange = new List<EventDelegate>();

	bool mIsActive;
	bool mSet;

	public bool value
	{
		get { return mSet ? mIsActive : startsActive; }
		set
		{
			bool old = this.value;
			mSet = true;
			mIsActive = value;
			if (old == value) return;
			UIToggle before = current;
			current = this;
			EventDelegate.Execute(onChange);
			current = before;
		}
	}

	void OnClick()
	{
		if (enabled) value = !value;
	}
}

/// A bar filled from 0 to 1; a change runs onChange.
public class UIProgressBar : UIWidgetContainer
{
	public static UIProgressBar current;

	[SerializeField] float mValue = 1f;

	/// Above 1, the value snaps to that many evenly spaced steps.
	public int numberOfSteps = 0;
	public List<EventDelegate> onChange = new List<EventDelegate>();

	public float value
	{
		get
		{
			if (numberOfSteps > 1) return Mathf.Round(mValue * (numberOfSteps - 1)) / (numberOfSteps - 1);
			return mValue;
		}
		set
		{
			float old = this.value;
			mValue = Mathf.Clamp01(value);
			if (old == this.value) return;
			UIProgressBar before = current;
			current = this;
			EventDelegate.Execute(onChange);
			current = before;
		}
	}
}

public class UISlider : UIProgressBar { }

/// Runs its lists when the matching NGUI event reaches the object.
public class UIEventTrigger : MonoBehaviour
{
	public static UIEventTrigger current;

	public List<EventDelegate> onClick = new List<EventDelegate>();
	public List<EventDelegate> onDrag = new List<EventDelegate>();

	void OnClick() { Run(onClick); }
	void OnDrag(Vector2 delta) { Run(onDrag); }

	void Run(List<EventDelegate> list)
	{
		if (current != null || !enabled) return;
		current = this;
		EventDelegate.Execute(list);
		current = null;
	}
}

/// Moves a button a little while pressed; headless it only keeps its settings.
public class UIButtonOffset : MonoBehaviour
{
	public Vector3 pressed = new Vector3(2f, -2f, 0f);
	public float duration = 0.2f;
}

/// Plays the tweeners of one group on a target object (and its children).
public class UIPlayTween : MonoBehaviour
{
	public GameObject tweenTarget;
	public int tweenGroup = 0;
	public bool includeChildren = false;
	public bool resetOnPlay = false;

	public void Play(bool forward)
	{
		GameObject go = tweenTarget == null ? gameObject : tweenTarget;
		if (!go.activeInHierarchy) go.SetActive(true);
		UITweener[] tweens = includeChildren ? go.GetComponentsInChildren<UITweener>() : go.GetComponents<UITweener>();
		foreach (UITweener tw in tweens)
		{
			if (tw.tweenGroup != tweenGroup) continue;
			if (resetOnPlay) tw.ResetToBeginning();
			tw.Play(forward);
		}
	}
}
