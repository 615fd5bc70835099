/*
 * Drives NGUI widget colours from a button's state. Each Entry holds a normal, a pressed and a
 * disabled colour, blend colour and gamma for a set of target objects, and a state change applies
 * the matching values to every UIWidget found under those targets. NGUI press, drag and click
 * messages call SetState, which runs OnInit lazily on first use and calls UpdateColor only when
 * the state changes, or every time outside play mode. UpdateColor sets values directly when
 * instant or not playing, and otherwise starts a TweenColor per widget with the duration for the
 * new state. The click, press and release delegate lists run alongside these changes.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

[ExecuteInEditMode]
[AddComponentMenu("NGUI/Interaction/Button Colors")]
public class UIButtonColors : MonoBehaviour
{
	//外部
	public static UIButtonColors current;
	public enum State{
		Normal,
		Pressed,
		Disabled,
	}

	[Serializable]
	public class Target
	{
		public GameObject go;
		/// <summary>
		/// When true, widgets on every child of go count, not just those on go itself.
		/// </summary>
		public bool b_includeChildren = true;
	}

	//一组颜色变化的信息
	[Serializable]
	public class Entry
	{
		/// <summary>
		/// Defaults to false, unlike the blend and gamma flags, so a new Entry leaves widget colour
		/// alone until this is set.
		/// </summary>
		public bool b_tweenColor;
		public List<Target> l_targets = new List<Target>();//会更改的对象

		public Color normal_color = Color.white;
		public Color normal_blend = new Color(1f,1f,1f,0f);
		public float  normal_gamma = 1f;

		public Color pressed_color = Color.white;
		public Color pressed_blend = new Color(1f, 1f, 1f, 0.1254902f);
		public float  pressed_gamma = 1.064f;

		public Color disabled_color = Color.grey;
		public Color disabled_blend = new Color(0f,0f,0f,0.5f);
		public float  disabled_gamma = 1f;

		public bool b_tweenBlend = true;
		public bool b_tweenGamma = true;
	}

	//下边是组件方面的公开变量
	public float duration_pressed = 0.02f;
	/// <summary>
	/// Used when going back to Normal; Pressed uses duration_pressed and Disabled uses
	/// duration_disabled, which defaults to 0.
	/// </summary>
	public float duration_released = 0.2f;
	public float duration_disabled;

	public List<EventDelegate> onClick = new List<EventDelegate>();
	public List<EventDelegate> onPress = new List<EventDelegate>();
	public List<EventDelegate> onRelease = new List<EventDelegate>();



	//颜色变化的对象和参数
	public List<Entry>	l_entries = new List<Entry>(); 

	//下边是私有变量
	[NonSerialized] protected bool mInitDone;
	[NonSerialized] protected State mState;

	/// <summary>
	/// Scratch list shared across Entries in UpdateColor and cleared at the start of each Entry's
	/// pass.
	/// </summary>
	List<UIWidget> _widgets = new List<UIWidget>();

	public State state
	{
		get { return mState; }
		// Assigning through the property goes through SetState non-instantly, so in play mode the
		// change tweens.
		set { SetState(value, false); }
	}

	//补全各个entry记录的target，widget在UpdateColor时每一次重新收集，减少时差，当然性能消耗大一点
	public virtual void OnInit ()
	{
		// Marked done before the checks so the lazy-init tests in Start and the input handlers
		// skip it afterwards.
		mInitDone = true;

		//检查数据，避免为空的情况
		if(l_entries.Count == 0)
		{
			// With no entries, one default Entry targeting this object and its children is made.
			// It takes its normal values from the first UIWidget found, and its pressed colour
			// copies that colour, so a press changes only blend and gamma.
			l_entries.Add(new Entry());
			Entry e = l_entries[0];
			e.l_targets.Add(new Target(){go = gameObject, b_includeChildren = true});
			var _ws = gameObject.GetComponentsInChildren<UIWidget>();
			if(_ws.Length > 0)
			{
				e.normal_color = _ws[0].color ;
				e.normal_blend = _ws[0].blendColor ;
				e.normal_gamma = _ws[0].gammaCorrection ;
				
				e.pressed_color = _ws[0].color ;//最开始的颜色
			}
		}

		//检查数据，避免为空的情况
		for(int i = 0; i < l_entries.Count; i++)
		{
			Entry e = l_entries[i];
			// Any Entry without targets gets the same default target and normal values, so an
			// empty Entry still acts on this button.
			if(e.l_targets.Count == 0)
			{
				e.l_targets.Add(new Target(){go = gameObject, b_includeChildren = true});
				var _ws = gameObject.GetComponentsInChildren<UIWidget>();
				if(_ws.Length > 0)
				{
					e.normal_color = _ws[0].color ;
					e.normal_blend = _ws[0].blendColor ;
					e.normal_gamma = _ws[0].gammaCorrection ;
					
					e.pressed_color = _ws[0].color ;
				}
			}
		}
	}

	/// <summary>
	/// Update the button's color, tweening it in the process if necessary.
	/// </summary>
	public void UpdateColor (bool instant)
	{
		//遍历每组变化的Entry
		Color color = new Color();
		Color blend = new Color();
		float gamma = 1f;
		for(int i = 0; i < l_entries.Count; i++)
		{
			var e = l_entries[i];
			// state reads mState, so every Entry in this pass uses the same state's value set.
			if(state == State.Normal)
			{
				color = e.normal_color;
				blend = e.normal_blend;
				gamma = e.normal_gamma;
			}
			else if(state == State.Pressed) 
			{
				color = e.pressed_color;
				blend = e.pressed_blend;
				gamma = e.pressed_gamma;
			}
			else if(state == State.Disabled)
			{
				color = e.disabled_color;
				blend = e.disabled_blend;
				gamma = e.disabled_gamma;
			}
			
			//遍历这组中的所有Target
			_widgets.Clear();
			for(int j = 0; j < e.l_targets.Count; j++)
			{
				Target t = e.l_targets[j];
				
				if(t.go == null)
					continue;
				
				// The GetComponentsInChildren overload used here skips inactive children.
				UIWidget[] _ws = t.b_includeChildren?t.go.GetComponentsInChildren<UIWidget>():t.go.GetComponents<UIWidget>();
				_widgets.AddRange(_ws);
			}

			//检查tween的模式，做改变
			if (instant || !Application.isPlaying) 
			{
				for (int j = 0; j < _widgets.Count; ++j) 
				{
					var w = _widgets[j];
					if(e.b_tweenColor)
						w.color = color;

					if(e.b_tweenBlend)
						w.blendColor = blend;
					if(e.b_tweenGamma)
						w.gammaCorrection = gamma;

					if(!Application.isPlaying)
						w.panel.Refresh();
				}
			}
			else//插值
			{
				// The duration follows the target state; by default entering Normal takes 0.2 s
				// and Pressed takes 0.02 s.
				float value  = 0;
				if(state == State.Normal)
					value = duration_released;
				else if(state == State.Pressed) 
					value = duration_pressed;
				else if(state == State.Disabled)
					value = duration_disabled;
				for (int j = 0; j < _widgets.Count; ++j) 
				{
					TweenColor.Begin(_widgets[j].gameObject, value, e.b_tweenColor, color, e.b_tweenBlend, blend, e.b_tweenGamma, gamma);
				}
			}
		}
	}

	public void addListeners() {
		
	}

	public void removeListeners() {
		
	}

	void Awake () 
	{	
	}

	void Start ()
	{
		// Initialises if nothing has yet, then shows Disabled at once when isEnabled reports
		// false.
		if (!mInitDone) OnInit();
		if (!isEnabled) SetState(State.Disabled, true);
	}

	void OnDestroy () { removeListeners();}

	protected virtual void OnEnable ()
	{
		// If the current touch is pressing this object when it becomes enabled, the pressed state
		// is applied at once.
		if (UICamera.currentTouch != null && UICamera.currentTouch.pressed == gameObject) OnPress(true);
	}

	protected virtual void OnDisable ()
	{
		// Resets to Normal instantly; skipped before init, so disabling never triggers
		// initialisation.
		if (mInitDone) SetState(State.Normal, true);
	}

	protected virtual void OnPress (bool isPressed)
	{
		// Ignored while disabled or with no active UICamera touch. A press runs onPress and a
		// release goes to Normal and runs onRelease.
		if (isEnabled && UICamera.currentTouch != null)
		{
			if (!mInitDone) OnInit();

			if (isPressed) 
				SetState(State.Pressed, false);
			else 
				SetState(State.Normal, false);

			EventDelegate.Execute(isPressed?onPress:onRelease);
		}
	}

	protected virtual void OnDragOver()
	{
		if (isEnabled)
		{
			if (!mInitDone) OnInit();
			// Dragging back onto the button shows Pressed again; OnDragOut returns it to Normal.
			SetState(State.Pressed, false);
		}
	}

	protected virtual void OnDragOut()
	{
		if (isEnabled)
		{
			if (!mInitDone) OnInit();
			SetState(State.Normal, false);
		}
	}
	
	// Not all tweens listen to isEnabled checkbox. Feel free to override and make use of this function.
	public virtual bool isEnabled { get {  return enabled; } set { enabled = value; } }
	
	/// <summary>
	/// Immediately set the visual state of the button, skipping the tweening process.
	/// </summary>

	public virtual void SetState (State state, bool instant)
	{
		// Initialises here too, so a state set from the property or from Start works before any
		// input arrives.
		if (!mInitDone)
		{
			mInitDone = true;
			OnInit();
		}

		// Outside play mode colours are reapplied even for the same state so that editor edits
		// show; in play mode, repeating the current state does nothing.
		if (mState != state || !Application.isPlaying)
		{
			mState = state;
			UpdateColor(instant);
		}
	}

	///直接提供给设置按键回调的方法，
	protected virtual void OnClick ()
	{
		// current exposes this button to onClick handlers during the call and is cleared
		// afterwards; while it is set, a nested click on any button is ignored.
		if (current == null && isEnabled)
		{
			current = this;
			EventDelegate.Execute(onClick);
			current = null;
		}
	}

	void Update ()
	{
	}

	public void SetCallback( Action _a ) {
		// Replaces the whole onClick list, dropping delegates set in the inspector; SetOnPress and
		// SetOnRelease do the same for their lists.
		onClick = new List<EventDelegate>
		{
			new EventDelegate(() =>
			{
				_a();
			})
		};
	}
	public void SetOnPress( Action _a ) {
		onPress = new List<EventDelegate>
		{
			new EventDelegate(() =>
			{
				_a();
			})
		};
	}
	public void SetOnRelease( Action _a ) {
		onRelease = new List<EventDelegate>
		{
			new EventDelegate(() =>
			{
				_a();
			})
		};
	}


	[ContextMenu("Debug")]
	void d_debug( ) {
		
	}
}
