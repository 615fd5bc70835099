/*
 * Wraps a string-keyed GenericMenuViewController so that game code can work with view and button
 * names as enum values of T_View and T_Btn. Start attaches forwarders to the controller's events
 * and OnDestroy detaches them. Each forwarder turns the name into an enum value and re-raises it
 * on static typed Actions. Clicks first pass through an ordered chain of delegates that can
 * consume them. Sequences handed to WaitForEndOfTween can be paused and queued until the
 * controller reports that tweening has finished.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using DG.Tweening;

public class GenericMenuViewControllerEnum<T_View, T_Btn> : MonoBehaviour where T_View : struct, IConvertible where T_Btn : struct, IConvertible
{
	/// <summary>
	/// Awake, Start and OnDestroy all dereference this, so it must be assigned before Awake runs.
	/// </summary>
	public GenericMenuViewController viewController;

	/// <summary>
	/// These Actions are static, so every instance with the same T_View and T_Btn pair raises them,
	/// and each subscriber hears events from all such instances.
	/// </summary>
	public static Action<T_View> OnAddedView;
    public static Action<T_View> OnRemovedView;
    public static Action<T_View> OnUpdatedView;

    public static Action<T_View> OnBeginShowView;
    public static Action<T_View> OnFinishedShowView;

    public static Action<T_View> OnBeginHideView;
    public static Action<T_View> OnFinishedHideView;
	
	public static Action<T_Btn> OnClick;
	public static Action<T_Btn, object> OnClickArg;

	public static Action<string> OnBeginShowComponent;
	public static Action<string> OnFinishedShowComponent;
	
	public static Action<string> OnBeginHideComponent;
	public static Action<string> OnFinishedHideComponent;

	public static Action<GenericMenuTweenHelper> OnBGChange;

	public static Action OnFinishedTweening;

	public string currentView
	{
		get { return viewController.currentGameView; }
	}

	private T_View _currentViewEnum;
	private string _s_currentViewEnum;

	/// <summary>
	/// Caches the parsed value against the string it came from, so Enum.Parse runs only when the
	/// controller's current view name changes.
	/// </summary>
	public T_View currentViewEnum
	{
		get
		{
			if (_s_currentViewEnum != currentView)
			{
				_s_currentViewEnum = currentView;
				// Unlike the event forwarders, this does not go through ViewEnumCheck, so a view
				// name that is not a T_View member makes Enum.Parse throw.
				_currentViewEnum = (T_View)Enum.Parse(typeof(T_View), currentView);
			}
			return _currentViewEnum;
		}
	}
    
	/// <summary>
	/// When true, each forwarder below returns early. Awake copies it to the controller only once,
	/// so later changes here do not reach the controller.
	/// </summary>
	public bool b_blockCallbacks = false;

	/// <summary>
	/// Interceptors run in list order. The first one that returns true consumes the click, and the
	/// later ones and onClicked are then skipped.
	/// </summary>
	private List<Func<T_Btn,bool>> m_l_clickDelegate = new List<Func<T_Btn,bool>>();
	private List<Func<T_Btn,object,bool>> m_l_clickArgDelegate = new List<Func<T_Btn,object,bool>>();
    
	/// <summary>
	/// Tweeners keyed by view. Each list is completed and removed the first time that view's
	/// finished-show event arrives.
	/// </summary>
	private Dictionary<T_View, List<Tweener>> m_d_onFinishedShowViewTwns = new Dictionary<T_View, List<Tweener>>();
	/// <summary>
	/// Sequences paused by WaitForEndOfTween, played again on the next finished-tweening event.
	/// </summary>
	private List<Tween> m_l_onFinishedTwns = new List<Tween>();

	/// <summary>
	/// Called from Start. Calling it twice subscribes every handler twice, and each event is then
	/// forwarded twice.
	/// </summary>
	public virtual void addListeners()
	{
		viewController.OnAddedView += _onAddedView;
		viewController.OnRemovedView += _onRemovedView;
		viewController.OnUpdatedView += _onUpdatedView;
		
		viewController.OnBeginShowView += _onBeginShowView;
		viewController.OnBeginHideView += _onBeginHideView;
		
		viewController.OnFinishedShowView += _onFinishedShowView;
		viewController.OnFinishedHideView += _onFinishedHideView;
		
		
		viewController.OnBeginShowComponent += _onBeginShowComponent;
		viewController.OnBeginHideComponent += _onBeginHideComponent;
		
		viewController.OnFinishedShowComponent += _onFinishedShowComponent;
		viewController.OnFinishedHideComponent += _onFinishedHideComponent;
		
		viewController.OnClicked += _onClicked;
		viewController.OnClickedArg += _onClickedArg;
		
		// The controller invokes this to decide whether clicks are allowed. With several
		// subscribers, a multicast delegate returns only the last one's result.
		viewController.CanClickDelegate += CanClick;
		
		viewController.OnBGChange += _onBGChange;

		viewController.OnFinishedTweening += _onFinishedTweening;
	}
	
	/// <summary>
	/// Each -= removes one matching subscription, so one call undoes one addListeners.
	/// </summary>
	public virtual void removeListeners()
	{
		viewController.OnAddedView -= _onAddedView;
		viewController.OnRemovedView -= _onRemovedView;
		viewController.OnUpdatedView -= _onUpdatedView;
		
		viewController.OnBeginShowView -= _onBeginShowView;
		viewController.OnBeginHideView -= _onBeginHideView;
		
		viewController.OnFinishedShowView -= _onFinishedShowView;
		viewController.OnFinishedHideView -= _onFinishedHideView;
		
		
		viewController.OnBeginShowComponent -= _onBeginShowComponent;
		viewController.OnBeginHideComponent -= _onBeginHideComponent;
		
		viewController.OnFinishedShowComponent -= _onFinishedShowComponent;
		viewController.OnFinishedHideComponent -= _onFinishedHideComponent;
		
		viewController.OnClicked -= _onClicked;
		viewController.OnClickedArg -= _onClickedArg;
		
		viewController.CanClickDelegate -= CanClick;

		viewController.OnBGChange -= _onBGChange;
		viewController.OnFinishedTweening -= _onFinishedTweening;
	}

	/// <summary>
	/// View forwarders check the name first, so an unknown name is logged and dropped instead of
	/// reaching Enum.Parse.
	/// </summary>
	protected void _onAddedView(string _s)
	{
		if (b_blockCallbacks)
		{
			return;
		}
		if (ViewEnumCheck(_s))
		{
			if (OnAddedView != null) OnAddedView(GetViewEnum(_s));
		}
	}
	
	protected void _onRemovedView(string _s)
	{
		if (b_blockCallbacks)
		{
			return;
		}
		if (ViewEnumCheck(_s))
		{
			if (OnRemovedView != null) OnRemovedView(GetViewEnum(_s));
		}
	}
	
	protected void _onUpdatedView(string _s)
	{
		if (b_blockCallbacks)
		{
			return;
		}
		if (ViewEnumCheck(_s))
		{
			if (OnUpdatedView != null) OnUpdatedView(GetViewEnum(_s));
		}
	}
	
	protected void _onBeginShowView(string _s)
	{
		if (b_blockCallbacks)
		{
			return;
		}
		if (ViewEnumCheck(_s))
		{
			if (OnBeginShowView != null) OnBeginShowView(GetViewEnum(_s));
		}
	}
	
	protected void _onFinishedShowView(string _s)
	{
		if (b_blockCallbacks)
		{
			return;
		}
		if (ViewEnumCheck(_s))
		{
			T_View _tv = GetViewEnum(_s);
			if (OnFinishedShowView != null) OnFinishedShowView(_tv);
			
			// The tweens are completed after the subscribers have run. Complete jumps each tween
			// to its end state.
			if (m_d_onFinishedShowViewTwns.Count > 0 && m_d_onFinishedShowViewTwns.ContainsKey(_tv))
			{
				for (int i = 0; i < m_d_onFinishedShowViewTwns[_tv].Count; i++)
				{
					m_d_onFinishedShowViewTwns[_tv][i].Complete();
				}
				// Removing the entry means these tweens are completed only for the first
				// finished-show of this view.
				m_d_onFinishedShowViewTwns[_tv].Clear();
				m_d_onFinishedShowViewTwns.Remove(_tv);
			}
		}
	}
	
	protected void _onBeginHideView(string _s)
	{
		if (b_blockCallbacks)
		{
			return;
		}
		if (ViewEnumCheck(_s))
		{
			if (OnBeginHideView != null) OnBeginHideView(GetViewEnum(_s));
		}
	}
	
	protected void _onFinishedHideView(string _s)
	{
		if (b_blockCallbacks)
		{
			return;
		}
		if (ViewEnumCheck(_s))
		{
			if (OnFinishedHideView != null) OnFinishedHideView(GetViewEnum(_s));
		}
	}

	/// <summary>
	/// Component events pass the raw name on with no enum check.
	/// </summary>
	protected void _onBeginShowComponent(string _s) {
		if (b_blockCallbacks)
		{
			return;
		}
		if (OnBeginShowComponent != null) OnBeginShowComponent(_s);
	}
	
	protected void _onFinishedShowComponent(string _s) {
		if (b_blockCallbacks)
		{
			return;
		}
		if (OnFinishedShowComponent != null) OnFinishedShowComponent(_s);
	}
	
	protected void _onBeginHideComponent(string _s) {
		if (b_blockCallbacks)
		{
			return;
		}
		if (OnBeginHideComponent != null) OnBeginHideComponent(_s);
	}
	
	protected void _onFinishedHideComponent(string _s) {
		if (b_blockCallbacks)
		{
			return;
		}
		if (OnFinishedHideComponent != null) OnFinishedHideComponent(_s);
	}
	
	protected void _onClicked(string _s)
	{
		if (b_blockCallbacks)
		{
			return;
		}
		if (BtnEnumCheck(_s))
		{
			onClickedWithDelegate(GetBtnEnum(_s));
		}
	}
	
	protected void _onClickedArg(string _s, object _o)
	{
		if (b_blockCallbacks)
		{
			return;
		}
		if (BtnEnumCheck(_s))
		{
			onClickedArgWithDelegate(GetBtnEnum(_s), _o);
		}
	}

	/// <summary>
	/// For example, with interceptors [A, B], if A returns false and B returns true, onClicked is
	/// never reached and OnClick is not raised. If none returns true, onClicked runs.
	/// </summary>
	protected void onClickedWithDelegate(T_Btn _btn)
	{
		if (b_blockCallbacks)
		{
			return;
		}
		for (int i = 0; i < m_l_clickDelegate.Count; i++)
		{
			if (m_l_clickDelegate[i](_btn))
			{
				return;
			}
		}
		onClicked(_btn);
	}
	/// <summary>
	/// Virtual, so a subclass can handle clicks itself. The base version only raises the static
	/// OnClick.
	/// </summary>
	protected virtual void onClicked(T_Btn _btn)
	{
		if (b_blockCallbacks)
		{
			return;
		}
		if (OnClick != null) OnClick(_btn);
	}
	
	protected void onClickedArgWithDelegate(T_Btn _btn, object _arg)
	{
		if (b_blockCallbacks)
		{
			return;
		}
		for (int i = 0; i < m_l_clickArgDelegate.Count; i++)
		{
			if (m_l_clickArgDelegate[i](_btn, _arg))
			{
				return;
			}
		}
		onClickedArg(_btn, _arg);
	}
	protected virtual void onClickedArg(T_Btn _btn, object _arg)
	{
		if (b_blockCallbacks)
		{
			return;
		}
		if (OnClickArg != null) OnClickArg(_btn, _arg);
	}

	protected void _onBGChange(GenericMenuTweenHelper _twn)
	{
		if (b_blockCallbacks)
		{
			return;
		}
		if (OnBGChange != null) OnBGChange(_twn);
	}

	/// <summary>
	/// Queued sequences resume before the block check, so they still resume while callbacks are
	/// blocked.
	/// </summary>
	protected void _onFinishedTweening()
	{
		if (m_l_onFinishedTwns.Count > 0)
		{
			for (int i = 0; i < m_l_onFinishedTwns.Count; i++)
			{
				m_l_onFinishedTwns[i].Play();
			}
			m_l_onFinishedTwns.Clear();
		}
		if (b_blockCallbacks)
		{
			return;
		}
		if (OnFinishedTweening != null) OnFinishedTweening();
	}
    
	protected virtual void Awake()
	{
		viewController.b_blockCallbacks = b_blockCallbacks;
	}
	
	protected virtual void Start()
	{
		addListeners();
	}
	
	protected virtual void OnDestroy()
	{
		removeListeners();
	}

	protected virtual void Update()
	{
		
	}

	/// <summary>
	/// Enum.IsDefined with a string matches a member name exactly and is case-sensitive. A failed
	/// match is logged and returns false.
	/// </summary>
	public static bool ViewEnumCheck(string _s)
    {
        if (Enum.IsDefined(typeof(T_View), _s))
        {
            return true;
        }
        DebugLog.LogError(_s + " is not defined");
        return false;
    }
    /// <summary>
    /// Throws when the name is not a member, so call ViewEnumCheck first.
    /// </summary>
    public static T_View GetViewEnum(string _s)
    {
        T_View _enum = (T_View)Enum.Parse(typeof(T_View), _s);
        return _enum;
    }
    
    public static bool BtnEnumCheck(string _s)
    {
        if (Enum.IsDefined(typeof(T_Btn), _s))
        {
            return true;
        }
        DebugLog.LogError(_s + " is not defined");
        return false;
    }
    public static T_Btn GetBtnEnum(string _s)
    {
        T_Btn _enum = (T_Btn)Enum.Parse(typeof(T_Btn), _s);
        return _enum;
    }
	
	/// <summary>
	/// The enum's ToString gives the member name, which must equal the view name the controller
	/// uses.
	/// </summary>
	public void SwitchView(T_View _bm, bool _popAllPrevious = false, bool _hidePrevious = true, bool _hideAll = false)
	{
		viewController.SwitchView(_bm.ToString(), _popAllPrevious, _hidePrevious, _hideAll);
	}
    
	public void AddViewOnTop(T_View _bm, bool _hidePrevious = false, bool _hideAll = false)
	{
		viewController.AddViewOnTop(_bm.ToString(), _hidePrevious, _hideAll);
	}
	
	public void RemoveViewOnTop()
	{
		viewController.RemoveViewOnTop(true);
	}
    
	public void RemoveAllViews(T_View _bm)
	{
		viewController.RemoveAllViews(_bm.ToString());
	}
    
	public void RemoveAllViews()
	{
		viewController.RemoveAllViews();
	}
	
	public void SyncViews(bool _simultaneous = false)
	{
		viewController.SyncView(_simultaneous);
	}
	
	/// <summary>
	/// Returns true by default. Override it to gate clicks.
	/// </summary>
	public virtual bool CanClick()
	{
		return true;
	}
	
	/// <summary>
	/// Raises a click from code, subject to the controller's CanClickDelegate. A null delegate
	/// counts as allowed.
	/// </summary>
	public void Clicked(T_Btn _btn)
	{
		if (viewController.CanClickDelegate == null || viewController.CanClickDelegate())
		{
			onClickedWithDelegate(_btn);
		}
	}
	public void ClickedArg(T_Btn _btn, object _arg)
	{
		if (viewController.CanClickDelegate == null || viewController.CanClickDelegate())
		{
			onClickedArgWithDelegate(_btn, _arg);
		}
	}
	public GenericMenuViewComponent GetViewComponent(string _comp) {
		if (!viewController.d_allMenuViewComponent.ContainsKey(_comp))
		{
			DebugLog.LogError("component not found: "+_comp);
			return null;
		}
		return viewController.d_allMenuViewComponent[_comp];
	}
	
	public void AppendClickDelegate(Func<T_Btn,bool> _F)
	{
		m_l_clickDelegate.Add(_F);
	}
	/// <summary>
	/// Inserts the delegate at the front, so it sees clicks before the delegates already
	/// registered.
	/// </summary>
	public void PrependClickDelegate(Func<T_Btn,bool> _F)
	{
		m_l_clickDelegate.Insert(0, _F);
	}
	/// <summary>
	/// List.Remove drops only the first equal delegate, and an equal delegate means the same method
	/// and target.
	/// </summary>
	public void DeregisterClickDelegate(Func<T_Btn,bool> _F)
	{
		m_l_clickDelegate.Remove(_F);
	}
	
	public void AppendClickArgDelegate(Func<T_Btn,object,bool> _F)
	{
		m_l_clickArgDelegate.Add(_F);
	}
	public void PrependClickArgDelegate(Func<T_Btn,object,bool> _F)
	{
		m_l_clickArgDelegate.Insert(0, _F);
	}
	public void DeregisterClickArgDelegate(Func<T_Btn,object,bool> _F)
	{
		m_l_clickArgDelegate.Remove(_F);
	}
	
	/// <summary>
	/// Builds a short tween lasting one fixedDeltaTime. When that tween starts, it runs _a_start.
	/// Then, if the controller reports updated views or pending menu tweens, it pauses _mainTwn and
	/// queues it for _onFinishedTweening to play. The returned tween does not add itself to
	/// _mainTwn.
	/// </summary>
	public Tween WaitForEndOfTween(Sequence _mainTwn, Action _a_start)
	{
		float _temp = 0;
		
		// The tweened value is written to a local that nothing reads. Only the start callback and
		// the duration matter.
		Tweener T = DOTween.To(()=>1f, x=>_temp = x, 2f, Time.fixedDeltaTime)
				.OnStart(() => {
					_a_start();
					if (viewController.b_updatedViews || viewController.l_menuTweens.Count > 0)
					{
						m_l_onFinishedTwns.Add(_mainTwn);
						_mainTwn.Pause();
					}
				});
		
		return T;
	}
    
	public Tween AddViewOnTopSequence(Sequence _mainTwn, T_View _bm, bool _hidePrevious = true, bool _hideAll = false)
	{
		return WaitForEndOfTween(_mainTwn, ()=>{AddViewOnTop(_bm, _hidePrevious, _hideAll);});
	}
	
	/// <summary>
	/// Coroutine that ends once the static OnClick reports this button. Because OnClick is shared,
	/// a click from any instance of the same closed type ends the wait.
	/// </summary>
	public IEnumerator WaitForBtn(T_Btn _btn)
	{
		bool _b_done = false;
		
		Action<T_Btn> _a_done = (T_Btn _b)=>{
			if (_b.Equals(_btn))
			{
				_b_done = true;
			}
		};
		
		OnClick += _a_done;
		
		while (!_b_done)
		{
			yield return null;
		}
		
		OnClick -= _a_done;
	}
	
	/// <summary>
	/// Subscribes to the controller directly, so it completes even while b_blockCallbacks is set.
	/// </summary>
	public IEnumerator WaitForTweenCompletion()
	{
		bool _b_done = false;
		
		Action _a_done = ()=>{
			_b_done = true;
		};
		
		viewController.OnFinishedTweening += _a_done;
		
		while (!_b_done)
		{
			yield return null;
		}
		
		viewController.OnFinishedTweening -= _a_done;
	}
	
	//DEBUG STUFF
	[ContextMenu("Debug")]
	void d_debug()
	{

	}
	
	/// <summary>
	/// Target view for the context-menu commands below.
	/// </summary>
	public T_View d_contextView;
	
	[ContextMenu("AddViewOnTop")]
	void d_avot()
	{
		AddViewOnTop(d_contextView);
	}
	
	[ContextMenu("RemoveViewOnTop")]
	void d_rvot()
	{
		RemoveViewOnTop();
	}
	
	[ContextMenu("RemoveAllViewsOf")]
	void d_rav()
	{
		RemoveAllViews(d_contextView);
	}
	[ContextMenu("SwitchView")]
	void d_sv()
	{
		SwitchView(d_contextView);
	}
}
