using UnityEngine;
using System.Collections.Generic;
using System;

[System.Serializable]
public class GenericMenuTweenHelper
{
	public GenericMenuViewController controller = null;
	public string type = string.Empty;
	/// <summary>
	/// Base helpers stay empty, and subclasses set this to false.
	/// </summary>
	public bool empty = true;

	public bool started = false;
	public bool finished = false;

	/// <summary>
	/// Optional link to the helper that follows this one.
	/// </summary>
	public GenericMenuTweenHelper next = null;
	
	public GenericMenuTweenHelper(GenericMenuViewController _controller)
	{
		controller = _controller;
	}

	public virtual void Start()
	{
		started = true;
	}
}

[System.Serializable]
public class BGTweenHelper : GenericMenuTweenHelper
{
	public BGTweenHelper(GenericMenuViewController _controller) : base(_controller)
	{
		empty = false;
		type = "BG";
	}
	
	public override void Start()
	{
		base.Start();

		// A background change has nothing to wait on, so it counts as finished as soon as it
		// starts.
		finished = true;
		
		if(controller.OnBGChange != null)
		{
			controller.OnBGChange(this);
		}
	}
}

[System.Serializable]
public class ViewTweenHelper : GenericMenuTweenHelper
{
	public List<string> l_ongoingShowingViews = new List<string>();
	public List<string> l_ongoingHidingViews = new List<string>();

	public List<string> l_ongoingShowingComponents = new List<string>();
	public List<string> l_ongoingHidingComponents = new List<string>();

	public ViewTweenHelper(GenericMenuViewController _controller) : base(_controller)
	{
		empty = false;
		type = "View";
	}

	public override void Start()
	{
		base.Start();

		// If both component lists are already empty, this finishes the helper at once, so the
		// finish callbacks run before the begin-view callbacks below.
		finishCheck();

		// Loops run backwards because the check methods remove entries from the lists being
		// walked.
		for(int i = l_ongoingHidingViews.Count-1; i >= 0; --i)
		{
			if(controller.OnBeginHideView != null)
			{
				controller.OnBeginHideView(l_ongoingHidingViews[i]);
			}
		}
		
		for(int i = l_ongoingShowingViews.Count-1; i >= 0; --i)
		{
			if(controller.OnBeginShowView != null)
			{
				controller.OnBeginShowView(l_ongoingShowingViews[i]);
			}
		}

		List<string> l_existingShowingComp = controller.getExistingShowingComponents();

		// Components already in the target state are dropped first, because SetActive returns
		// early when the state is unchanged and would never report back.
		for(int i = l_ongoingHidingComponents.Count-1; i >= 0; --i)
		{
			if(controller.d_allMenuViewComponent.ContainsKey(l_ongoingHidingComponents[i]) && !controller.d_allMenuViewComponent[l_ongoingHidingComponents[i]].isShowing)
			{
				ComponentHiddenCheck(l_ongoingHidingComponents[i]);
			}
		}
		
		for(int i = l_ongoingShowingComponents.Count-1; i >= 0; --i)
		{
			if(controller.d_allMenuViewComponent.ContainsKey(l_ongoingShowingComponents[i]) && controller.d_allMenuViewComponent[l_ongoingShowingComponents[i]].isShowing)
			{
				ComponentShownCheck(l_ongoingShowingComponents[i]);
			}
		}

		// Components that were not dropped above are switched here, and each reports back through
		// the check methods when its animation ends.
		for(int i = l_ongoingHidingComponents.Count-1; i >= 0; --i)
		{
			if(controller.d_allMenuViewComponent.ContainsKey(l_ongoingHidingComponents[i]))
			{
				controller.d_allMenuViewComponent[l_ongoingHidingComponents[i]].SetActive(false);
			}
			else
			{
				DebugLog.LogError("menu component not found in map: "+l_ongoingHidingComponents[i]);
				ComponentHiddenCheck(l_ongoingHidingComponents[i]);
			}
		}
		
		for(int i = l_ongoingShowingComponents.Count-1; i >= 0; --i)
		{
			if(controller.d_allMenuViewComponent.ContainsKey(l_ongoingShowingComponents[i]))
			{
				controller.d_allMenuViewComponent[l_ongoingShowingComponents[i]].SetActive(true);
			}
			else
			{
				DebugLog.LogError("menu component not found in map: "+l_ongoingShowingComponents[i]);
				ComponentShownCheck(l_ongoingShowingComponents[i]);
			}
		}
	}

	/// <summary>
	/// Names not in the list are ignored, so repeat reports of the same component are harmless.
	/// </summary>
	public void ComponentHiddenCheck(string _comp)
	{
		if(l_ongoingHidingComponents.Contains(_comp))
		{
			l_ongoingHidingComponents.Remove(_comp);
			
			finishCheck();
		}
	}

	public void ComponentShownCheck(string _comp)
	{
		if(l_ongoingShowingComponents.Contains(_comp))
		{
			l_ongoingShowingComponents.Remove(_comp);
			
			finishCheck();
		}
	}

	void finishCheck()
	{
		if(l_ongoingHidingComponents.Count == 0 && l_ongoingShowingComponents.Count == 0)
		{
			finish();
		}
	}

	/// <summary>
	/// Hidden views are reported before shown views, and the controller's internal bookkeeping runs
	/// before the public callback for each view.
	/// </summary>
	void finish()
	{
		for(int i = 0; i < l_ongoingHidingViews.Count; ++i)
		{
			controller.FinishedHideViewInternal(l_ongoingHidingViews[i]);

			if(controller.OnFinishedHideView != null)
			{
				controller.OnFinishedHideView(l_ongoingHidingViews[i]);
			}
		}
		
		for(int i = 0; i < l_ongoingShowingViews.Count; ++i)
		{
			controller.FinishedShowViewInternal(l_ongoingShowingViews[i]);

			if(controller.OnFinishedShowView != null)
			{
				controller.OnFinishedShowView(l_ongoingShowingViews[i]);
			}
		}
		
		finished = true;
	}

	/// <summary>
	/// Drops every view that _twn also handles, plus those views' components, so each component is
	/// tracked by only one helper. This can finish this helper right away if nothing is left to
	/// wait for.
	/// </summary>
	public void RemoveRepeatedComponents(ViewTweenHelper _twn, Dictionary<string, List<string>> _viewComponentsMap)
	{
		for(int i = 0; i < _twn.l_ongoingHidingViews.Count; ++i)
		{
			l_ongoingHidingViews.Remove(_twn.l_ongoingHidingViews[i]);
			l_ongoingShowingViews.Remove(_twn.l_ongoingHidingViews[i]);

			l_ongoingHidingComponents.RemoveAll(_c => _viewComponentsMap.ContainsKey(_twn.l_ongoingHidingViews[i]) && _viewComponentsMap[_twn.l_ongoingHidingViews[i]].Contains(_c));
			l_ongoingShowingComponents.RemoveAll(_c => _viewComponentsMap.ContainsKey(_twn.l_ongoingHidingViews[i]) && _viewComponentsMap[_twn.l_ongoingHidingViews[i]].Contains(_c));
		}
		
		for(int i = 0; i < _twn.l_ongoingShowingViews.Count; ++i)
		{
			l_ongoingHidingViews.Remove(_twn.l_ongoingShowingViews[i]);
			l_ongoingShowingViews.Remove(_twn.l_ongoingShowingViews[i]);
			
			l_ongoingHidingComponents.RemoveAll(_c => _viewComponentsMap.ContainsKey(_twn.l_ongoingShowingViews[i]) && _viewComponentsMap[_twn.l_ongoingShowingViews[i]].Contains(_c));
			l_ongoingShowingComponents.RemoveAll(_c => _viewComponentsMap.ContainsKey(_twn.l_ongoingShowingViews[i]) && _viewComponentsMap[_twn.l_ongoingShowingViews[i]].Contains(_c));
		}

		finishCheck();
	}
}

/// <summary>
/// String-keyed view stack of the menus. Every screen is a GenericMenuViewComponent, and each view
/// (an entry of l_menuViews) names the components it shows. The stack only records the views;
/// the change is applied once per frame (LateUpdate) through ViewTweenHelpers, which switch the
/// components and report when their animations end.
/// </summary>
public class GenericMenuViewController : MonoBehaviour
{
	/// <summary>
	/// Scene data: view name -> names (menuViewComponentType) of the components the view shows.
	/// </summary>
	public List<GenericMenuViewClass> l_menuViews = new List<GenericMenuViewClass>();

	/// <summary>
	/// View pushed in Start when the stack is still empty, and the name currentGameView reports
	/// before anything was pushed.
	/// </summary>
	public string s_initialView = "INTRO";

	public Action<string> OnAddedView = null;
	public Action<string> OnRemovedView = null;
	public Action<string> OnUpdatedView = null;

	/// <summary>
	/// Raised by ViewTweenHelper.
	/// </summary>
	public Action<string> OnBeginShowView = null;
	public Action<string> OnBeginHideView = null;
	public Action<string> OnFinishedShowView = null;
	public Action<string> OnFinishedHideView = null;

	/// <summary>
	/// Relayed from the registered components.
	/// </summary>
	public Action<string> OnBeginShowComponent = null;
	public Action<string> OnBeginHideComponent = null;
	public Action<string> OnFinishedShowComponent = null;
	public Action<string> OnFinishedHideComponent = null;

	public Action<string> OnClicked = null;
	public Action<string, object> OnClickedArg = null;

	public Func<bool> CanClickDelegate = null;

	/// <summary>
	/// Raised by BGTweenHelper.
	/// </summary>
	public Action<GenericMenuTweenHelper> OnBGChange = null;

	/// <summary>
	/// Raised once each time the last running helper has finished and no change is pending.
	/// </summary>
	public Action OnFinishedTweening = null;

	public Dictionary<string, GenericMenuViewComponent> d_allMenuViewComponent = new Dictionary<string, GenericMenuViewComponent>();
	public List<GenericMenuViewComponent> l_allMenuViewComponents = new List<GenericMenuViewComponent>();

	/// <summary>
	/// Bottom to top.
	/// </summary>
	public List<GenericMenuViewStack> l_menuStack = new List<GenericMenuViewStack>();

	/// <summary>
	/// Running helpers; a helper's next is started once it has finished.
	/// </summary>
	public List<GenericMenuTweenHelper> l_menuTweens = new List<GenericMenuTweenHelper>();

	/// <summary>
	/// The stack changed and the change is not yet applied.
	/// </summary>
	[HideInInspector]
	public bool b_updatedViews = false;

	bool m_b_blockCallbacks = false;

	/// <summary>
	/// Copied to every registered component, which then skips its own begin/finish callbacks. The
	/// controller's events still fire.
	/// </summary>
	public bool b_blockCallbacks
	{
		get { return m_b_blockCallbacks; }
		set
		{
			m_b_blockCallbacks = value;

			for(int i = 0; i < l_allMenuViewComponents.Count; ++i)
			{
				if(l_allMenuViewComponents[i] != null)
				{
					l_allMenuViewComponents[i].b_blockCallbacks = value;
				}
			}
		}
	}

	class BufferedClick
	{
		public string comp;
		public string btn;
		public object arg;
		public Action callback;
	}

	List<BufferedClick> m_l_bufferedClicks = new List<BufferedClick>();
	List<Action> m_l_onTweenCompletion = new List<Action>();

	// Views and components as of the last applied change.
	List<string> m_l_shownViews = new List<string>();
	List<string> m_l_shownComponents = new List<string>();

	string m_s_lastView = null;
	bool m_b_simultaneous = false;
	bool m_b_busy = false;

	const string DEFAULT_VIEW = "INTRO";

	/// <summary>
	/// The top view. While the stack is empty it stays the last top view (or the initial view), so
	/// it always names a view.
	/// </summary>
	public string currentGameView
	{
		get
		{
			if(l_menuStack.Count > 0)
			{
				m_s_lastView = l_menuStack[l_menuStack.Count-1].view;
			}

			if(string.IsNullOrEmpty(m_s_lastView))
			{
				return string.IsNullOrEmpty(s_initialView)? DEFAULT_VIEW : s_initialView;
			}

			return m_s_lastView;
		}
	}

	public bool IsTweening
	{
		get
		{
			return l_menuTweens.Count > 0 || b_updatedViews;
		}
	}

	#region stack

	public void AddViewOnTop(string _view, bool _hidePrevious, bool _hideAll)
	{
		l_menuStack.Add(new GenericMenuViewStack() { view = _view, b_hidePrevious = _hidePrevious, b_hideAll = _hideAll });
		m_s_lastView = _view;
		MarkUpdated();

		if(OnAddedView != null)
		{
			OnAddedView(_view);
		}
	}

	/// <summary>
	/// Pops the top view (every view when _popAllPrevious) and pushes _view.
	/// </summary>
	public void SwitchView(string _view, bool _popAllPrevious, bool _hidePrevious, bool _hideAll)
	{
		if(_popAllPrevious)
		{
			RemoveAllViews();
		}
		else if(l_menuStack.Count > 0)
		{
			RemoveAt(l_menuStack.Count-1);
		}

		AddViewOnTop(_view, _hidePrevious, _hideAll);
	}

	/// <summary>
	/// Without _animate the change is applied at once.
	/// </summary>
	public void RemoveViewOnTop(bool _animate)
	{
		RememberTop();

		if(l_menuStack.Count > 0)
		{
			RemoveAt(l_menuStack.Count-1);
		}

		if(!_animate)
		{
			SyncView(true);
		}
	}

	public void RemoveAllViews(string _view)
	{
		RememberTop();

		for(int i = l_menuStack.Count-1; i >= 0; --i)
		{
			if(l_menuStack[i].view == _view)
			{
				RemoveAt(i);
			}
		}
	}

	public void RemoveAllViews()
	{
		RememberTop();

		for(int i = l_menuStack.Count-1; i >= 0; --i)
		{
			RemoveAt(i);
		}
	}

	void RemoveAt(int _i)
	{
		string _view = l_menuStack[_i].view;

		l_menuStack.RemoveAt(_i);
		MarkUpdated();

		if(OnRemovedView != null)
		{
			OnRemovedView(_view);
		}
	}

	/// <summary>
	/// Called before an entry is removed, so an emptied stack still reports the view that was on
	/// top.
	/// </summary>
	void RememberTop()
	{
		if(l_menuStack.Count > 0)
		{
			m_s_lastView = l_menuStack[l_menuStack.Count-1].view;
		}
	}

	void MarkUpdated()
	{
		b_updatedViews = true;
		m_b_busy = true;
	}

	/// <summary>
	/// Applies the pending change now instead of at the end of the frame.
	/// </summary>
	public void SyncView(bool _simultaneous)
	{
		if(_simultaneous)
		{
			m_b_simultaneous = true;
		}

		ApplyStack();
	}

	/// <summary>
	/// Takes over the given stack (which may be this controller's own list, or another
	/// controller's) and puts every registered component at once into the state it asks for,
	/// e.g. after the scene objects of a theme were swapped.
	/// </summary>
	public void UpdateStacks(List<GenericMenuViewStack> _stacks)
	{
		List<GenericMenuViewStack> _copy = _stacks.ConvertAll(_s => new GenericMenuViewStack() { view = _s.view, showing = _s.showing, b_hidePrevious = _s.b_hidePrevious, b_hideAll = _s.b_hideAll });

		l_menuStack.Clear();
		l_menuStack.AddRange(_copy);

		PruneComponents();

		List<string> _views = GetVisibleViews();
		List<string> _comps = GetComponentsOfViews(_views);

		m_l_shownViews = _views;
		m_l_shownComponents = _comps;
		b_updatedViews = false;
		m_b_simultaneous = false;
		m_b_busy = true;

		List<GenericMenuViewComponent> _inFlight = l_allMenuViewComponents.FindAll(_c => IsInFlight(_c));

		// The helpers at work are dropped without their view events: the state is set below.
		ViewTweenHelper _none = new ViewTweenHelper(this);
		Dictionary<string, List<string>> _map = new Dictionary<string, List<string>>();

		for(int i = 0; i < l_menuTweens.Count; ++i)
		{
			for(GenericMenuTweenHelper _h = l_menuTweens[i]; _h != null; _h = _h.next)
			{
				ViewTweenHelper _vh = _h as ViewTweenHelper;

				if(_vh != null && !_vh.finished)
				{
					_vh.l_ongoingHidingViews.Clear();
					_vh.l_ongoingShowingViews.Clear();
					_vh.l_ongoingHidingComponents.Clear();
					_vh.l_ongoingShowingComponents.Clear();
					_vh.RemoveRepeatedComponents(_none, _map);
				}
			}
		}

		List<GenericMenuViewComponent> _all = new List<GenericMenuViewComponent>(l_allMenuViewComponents);

		for(int i = 0; i < _all.Count; ++i)
		{
			GenericMenuViewComponent _c = _all[i];
			bool _b = _comps.Contains(_c.menuViewComponentType);

			if(_c.isShowing != _b || _inFlight.Contains(_c))
			{
				SnapComponent(_c, _b, _inFlight.Contains(_c));
			}
		}

		for(int i = 0; i < l_menuViews.Count; ++i)
		{
			l_menuViews[i].showing = _views.Contains(l_menuViews[i].menuView);
		}

		for(int i = 0; i < l_menuStack.Count; ++i)
		{
			l_menuStack[i].showing = _views.Contains(l_menuStack[i].view);
		}

		if(l_menuStack.Count > 0 && OnUpdatedView != null)
		{
			OnUpdatedView(currentGameView);
		}
	}

	/// <summary>
	/// The next applied change hides and shows at the same time, instead of hiding first.
	/// </summary>
	public void SetSimultaneousTweeningForNextUpdate()
	{
		m_b_simultaneous = true;
	}

	/// <summary>
	/// Runs _a once nothing is pending or animating (at once when idle).
	/// </summary>
	public void OnTweenCompletion(Action _a)
	{
		if(_a == null)
		{
			return;
		}

		if(!IsTweening)
		{
			_a();
		}
		else
		{
			m_l_onTweenCompletion.Add(_a);
		}
	}

	#endregion

	#region visibility

	/// <summary>
	/// Walks the stack from the top: the top view shows; an entry with b_hidePrevious hides the
	/// one right below it (whether or not it shows itself), one with b_hideAll hides everything
	/// below; other lower views show.
	/// </summary>
	List<string> GetVisibleViews()
	{
		List<string> _views = new List<string>();

		for(int i = l_menuStack.Count-1; i >= 0; --i)
		{
			GenericMenuViewStack _s = l_menuStack[i];

			if(i == l_menuStack.Count-1 || !l_menuStack[i+1].b_hidePrevious)
			{
				if(!_views.Contains(_s.view))
				{
					_views.Add(_s.view);
				}
			}

			if(_s.b_hideAll)
			{
				break;
			}
		}

		return _views;
	}

	GenericMenuViewClass GetViewClass(string _view)
	{
		for(int i = 0; i < l_menuViews.Count; ++i)
		{
			if(l_menuViews[i] != null && l_menuViews[i].menuView == _view)
			{
				return l_menuViews[i];
			}
		}

		return null;
	}

	List<string> GetComponentsOfViews(List<string> _views)
	{
		List<string> _comps = new List<string>();

		for(int i = 0; i < _views.Count; ++i)
		{
			GenericMenuViewClass _v = GetViewClass(_views[i]);

			if(_v == null || _v.l_components == null)
			{
				continue;
			}

			for(int j = 0; j < _v.l_components.Count; ++j)
			{
				if(!_comps.Contains(_v.l_components[j]))
				{
					_comps.Add(_v.l_components[j]);
				}
			}
		}

		return _comps;
	}

	Dictionary<string, List<string>> GetViewComponentsMap()
	{
		Dictionary<string, List<string>> _map = new Dictionary<string, List<string>>();

		for(int i = 0; i < l_menuViews.Count; ++i)
		{
			if(l_menuViews[i] != null && l_menuViews[i].menuView != null && l_menuViews[i].l_components != null && !_map.ContainsKey(l_menuViews[i].menuView))
			{
				_map.Add(l_menuViews[i].menuView, l_menuViews[i].l_components);
			}
		}

		return _map;
	}

	/// <summary>
	/// Components shown by the current stack (every shown view).
	/// </summary>
	public List<string> getExistingShowingComponents()
	{
		return GetComponentsOfViews(GetVisibleViews());
	}

	/// <summary>
	/// Components of the top view only (none while the stack is empty).
	/// </summary>
	public List<string> getExistingShowingComponentsOfCurrentView()
	{
		List<string> _views = new List<string>();

		if(l_menuStack.Count > 0)
		{
			_views.Add(l_menuStack[l_menuStack.Count-1].view);
		}

		return GetComponentsOfViews(_views);
	}

	public void FinishedShowViewInternal(string _view)
	{
		SetViewShowing(_view, true);
	}

	public void FinishedHideViewInternal(string _view)
	{
		SetViewShowing(_view, false);
	}

	void SetViewShowing(string _view, bool _b)
	{
		GenericMenuViewClass _v = GetViewClass(_view);

		if(_v != null)
		{
			_v.showing = _b;
		}

		for(int i = 0; i < l_menuStack.Count; ++i)
		{
			if(l_menuStack[i].view == _view)
			{
				l_menuStack[i].showing = _b;
			}
		}
	}

	/// <summary>
	/// Turns the difference between the last applied state and the stack into helpers: by default
	/// a hide helper, then a background helper, then a show helper; all in one helper after
	/// SetSimultaneousTweeningForNextUpdate.
	/// </summary>
	void ApplyStack()
	{
		if(!b_updatedViews)
		{
			return;
		}

		b_updatedViews = false;
		bool _simultaneous = m_b_simultaneous;
		m_b_simultaneous = false;

		PruneComponents();

		List<string> _views = GetVisibleViews();
		List<string> _comps = GetComponentsOfViews(_views);

		List<string> _hidingViews = m_l_shownViews.FindAll(_v => !_views.Contains(_v));
		List<string> _showingViews = _views.FindAll(_v => !m_l_shownViews.Contains(_v));
		_showingViews.Reverse();

		List<string> _hidingComps = m_l_shownComponents.FindAll(_c => !_comps.Contains(_c) && d_allMenuViewComponent.ContainsKey(_c));
		List<string> _showingComps = _comps.FindAll(_c => !m_l_shownComponents.Contains(_c) && d_allMenuViewComponent.ContainsKey(_c));

		m_l_shownViews = _views;
		m_l_shownComponents = _comps;

		if(l_menuStack.Count > 0 && OnUpdatedView != null)
		{
			OnUpdatedView(currentGameView);
		}

		if(_hidingViews.Count == 0 && _showingViews.Count == 0 && _hidingComps.Count == 0 && _showingComps.Count == 0)
		{
			return;
		}

		List<ViewTweenHelper> _new = new List<ViewTweenHelper>();
		GenericMenuTweenHelper _first = null;
		BGTweenHelper _bg = new BGTweenHelper(this);

		if(_simultaneous || _hidingViews.Count + _hidingComps.Count == 0 || _showingViews.Count + _showingComps.Count == 0)
		{
			ViewTweenHelper _h = new ViewTweenHelper(this);
			_h.l_ongoingHidingViews.AddRange(_hidingViews);
			_h.l_ongoingShowingViews.AddRange(_showingViews);
			_h.l_ongoingHidingComponents.AddRange(_hidingComps);
			_h.l_ongoingShowingComponents.AddRange(_showingComps);
			_new.Add(_h);

			_bg.next = _h;
			_first = _bg;
		}
		else
		{
			ViewTweenHelper _hide = new ViewTweenHelper(this);
			_hide.l_ongoingHidingViews.AddRange(_hidingViews);
			_hide.l_ongoingHidingComponents.AddRange(_hidingComps);

			ViewTweenHelper _show = new ViewTweenHelper(this);
			_show.l_ongoingShowingViews.AddRange(_showingViews);
			_show.l_ongoingShowingComponents.AddRange(_showingComps);

			_new.Add(_hide);
			_new.Add(_show);

			_hide.next = _bg;
			_bg.next = _show;
			_first = _hide;
		}

		// The helpers still at work give up the views (and their components) that the new
		// helpers take over.
		Dictionary<string, List<string>> _map = GetViewComponentsMap();

		for(int i = 0; i < l_menuTweens.Count; ++i)
		{
			for(GenericMenuTweenHelper _h = l_menuTweens[i]; _h != null; _h = _h.next)
			{
				ViewTweenHelper _vh = _h as ViewTweenHelper;

				if(_vh == null || _vh.finished)
				{
					continue;
				}

				for(int j = 0; j < _new.Count; ++j)
				{
					_vh.RemoveRepeatedComponents(_new[j], _map);
				}
			}
		}

		m_b_busy = true;
		l_menuTweens.Add(_first);
		_first.Start();
	}

	/// <summary>
	/// Drops finished helpers and starts the helpers linked after them.
	/// </summary>
	void UpdateTweens()
	{
		CheckLostComponents();

		for(int i = 0; i < l_menuTweens.Count; ++i)
		{
			GenericMenuTweenHelper _h = l_menuTweens[i];

			if(!_h.finished)
			{
				continue;
			}

			GenericMenuTweenHelper _next = _h.next;

			while(_next != null && _next.finished)
			{
				_next = _next.next;
			}

			if(_next != null)
			{
				l_menuTweens[i] = _next;
				_next.Start();
			}
			else
			{
				l_menuTweens.RemoveAt(i);
			}

			--i;
		}
	}

	/// <summary>
	/// A component destroyed, replaced or switched off (its object inactive) while a helper waits
	/// on it would never report back.
	/// </summary>
	void CheckLostComponents()
	{
		for(int i = 0; i < l_menuTweens.Count; ++i)
		{
			ViewTweenHelper _h = l_menuTweens[i] as ViewTweenHelper;

			if(_h == null || !_h.started || _h.finished)
			{
				continue;
			}

			List<string> _hiding = new List<string>(_h.l_ongoingHidingComponents);
			for(int j = 0; j < _hiding.Count; ++j)
			{
				if(IsLost(_hiding[j]))
				{
					_h.ComponentHiddenCheck(_hiding[j]);
				}
			}

			List<string> _showing = new List<string>(_h.l_ongoingShowingComponents);
			for(int j = 0; j < _showing.Count; ++j)
			{
				if(IsLost(_showing[j]))
				{
					_h.ComponentShownCheck(_showing[j]);
				}
			}
		}
	}

	bool IsLost(string _name)
	{
		GenericMenuViewComponent _c;
		return !d_allMenuViewComponent.TryGetValue(_name, out _c) || _c == null || !_c.gameObject.activeInHierarchy;
	}

	/// <summary>
	/// Once nothing is pending or running: OnFinishedTweening, then the waiting actions, then the
	/// buffered clicks whose component is still in the top view.
	/// </summary>
	void CheckIdle()
	{
		if(IsTweening)
		{
			return;
		}

		if(m_b_busy)
		{
			m_b_busy = false;

			if(OnFinishedTweening != null)
			{
				OnFinishedTweening();
			}
		}

		if(m_l_onTweenCompletion.Count > 0)
		{
			List<Action> _actions = new List<Action>(m_l_onTweenCompletion);
			m_l_onTweenCompletion.Clear();

			for(int i = 0; i < _actions.Count; ++i)
			{
				_actions[i]();
			}
		}

		while(m_l_bufferedClicks.Count > 0 && !IsTweening)
		{
			BufferedClick _click = m_l_bufferedClicks[0];
			m_l_bufferedClicks.RemoveAt(0);

			if(!getExistingShowingComponentsOfCurrentView().Contains(_click.comp))
			{
				continue;
			}

			if(_click.arg == null)
			{
				Clicked(_click.btn);
			}
			else
			{
				ClickedArg(_click.btn, _click.arg);
			}

			if(_click.callback != null)
			{
				_click.callback();
			}
		}
	}

	#endregion

	#region components

	/// <summary>
	/// Registers a component (from its OnEnable, or for the views of another controller); calling
	/// it again for the same component changes nothing but the state, which is brought in line
	/// with the applied stack.
	/// </summary>
	public void SetMenuViewActive(GenericMenuViewComponent _comp)
	{
		if(_comp == null)
		{
			return;
		}

		PruneComponents();

		string _name = _comp.menuViewComponentType ?? string.Empty;

		GenericMenuViewComponent _old;
		if(d_allMenuViewComponent.TryGetValue(_name, out _old) && _old != _comp)
		{
			if(!ReferenceEquals(_old, null))
			{
				Unsubscribe(_old);
			}
			l_allMenuViewComponents.Remove(_old);
		}

		d_allMenuViewComponent[_name] = _comp;

		bool _b_new = !l_allMenuViewComponents.Contains(_comp);
		if(_b_new)
		{
			l_allMenuViewComponents.Add(_comp);
		}

		_comp.menuViewController = this;
		_comp.b_blockCallbacks = m_b_blockCallbacks;

		Unsubscribe(_comp);
		_comp.OnBeginShowing_internal += _onBeginShowComponent;
		_comp.OnBeginHiding_internal += _onBeginHideComponent;
		_comp.OnFinishedShowing_internal += _onFinishedShowComponent;
		_comp.OnFinishedHiding_internal += _onFinishedHideComponent;

		if(IsInFlight(_comp))
		{
			return;
		}

		bool _b = m_l_shownComponents.Contains(_name);

		if(_b_new || _comp.isShowing != _b)
		{
			SnapComponent(_comp, _b, false);
		}
	}

	void Unsubscribe(GenericMenuViewComponent _comp)
	{
		_comp.OnBeginShowing_internal -= _onBeginShowComponent;
		_comp.OnBeginHiding_internal -= _onBeginHideComponent;
		_comp.OnFinishedShowing_internal -= _onFinishedShowComponent;
		_comp.OnFinishedHiding_internal -= _onFinishedHideComponent;
	}

	/// <summary>
	/// Forgets destroyed components.
	/// </summary>
	void PruneComponents()
	{
		l_allMenuViewComponents.RemoveAll(_c => _c == null);

		List<string> _lost = new List<string>();
		foreach(KeyValuePair<string, GenericMenuViewComponent> _kv in d_allMenuViewComponent)
		{
			if(_kv.Value == null)
			{
				_lost.Add(_kv.Key);
			}
		}

		for(int i = 0; i < _lost.Count; ++i)
		{
			d_allMenuViewComponent.Remove(_lost[i]);
		}
	}

	/// <summary>
	/// Puts a component into a state at once: its begin callbacks run as usual, then its tweens
	/// are finished. The show/hide coroutine of a switched or still animating component is
	/// stopped, so it does not play its tweens again afterwards.
	/// </summary>
	void SnapComponent(GenericMenuViewComponent _comp, bool _b, bool _inFlight)
	{
		if(_comp.isShowing != _b)
		{
			_comp.SetActive(_b);

			// Without tweens SetActive has already finished.
			if(_b? _comp.b_noForwardTweens() : _comp.b_noReverseTweens())
			{
				return;
			}

			_inFlight = true;
		}

		if(_inFlight)
		{
			_comp.StopAllCoroutines();
		}

		_comp.FinishTweens(_b);
	}

	bool IsInFlight(GenericMenuViewComponent _comp)
	{
		if(_comp.isTweening || _comp.isTweeningBackward)
		{
			return true;
		}

		for(int i = 0; i < l_menuTweens.Count; ++i)
		{
			for(GenericMenuTweenHelper _h = l_menuTweens[i]; _h != null; _h = _h.next)
			{
				ViewTweenHelper _vh = _h as ViewTweenHelper;

				if(_vh != null && _vh.started && !_vh.finished &&
					(_vh.l_ongoingShowingComponents.Contains(_comp.menuViewComponentType) || _vh.l_ongoingHidingComponents.Contains(_comp.menuViewComponentType)))
				{
					return true;
				}
			}
		}

		return false;
	}

	void _onBeginShowComponent(string _s)
	{
		if(OnBeginShowComponent != null)
		{
			OnBeginShowComponent(_s);
		}
	}

	void _onBeginHideComponent(string _s)
	{
		if(OnBeginHideComponent != null)
		{
			OnBeginHideComponent(_s);
		}
	}

	/// <summary>
	/// The component's event comes first, then the helpers waiting on it (which may finish their
	/// views).
	/// </summary>
	void _onFinishedShowComponent(string _s)
	{
		if(OnFinishedShowComponent != null)
		{
			OnFinishedShowComponent(_s);
		}

		List<GenericMenuTweenHelper> _twns = new List<GenericMenuTweenHelper>(l_menuTweens);
		for(int i = 0; i < _twns.Count; ++i)
		{
			ViewTweenHelper _h = _twns[i] as ViewTweenHelper;

			if(_h != null && _h.started && !_h.finished)
			{
				_h.ComponentShownCheck(_s);
			}
		}
	}

	/// <summary>
	/// The component's event comes first, then the helpers waiting on it (which may finish their
	/// views).
	/// </summary>
	void _onFinishedHideComponent(string _s)
	{
		if(OnFinishedHideComponent != null)
		{
			OnFinishedHideComponent(_s);
		}

		List<GenericMenuTweenHelper> _twns = new List<GenericMenuTweenHelper>(l_menuTweens);
		for(int i = 0; i < _twns.Count; ++i)
		{
			ViewTweenHelper _h = _twns[i] as ViewTweenHelper;

			if(_h != null && _h.started && !_h.finished)
			{
				_h.ComponentHiddenCheck(_s);
			}
		}
	}

	#endregion

	#region clicks

	public void Clicked(string _btn)
	{
		if(CanClickDelegate == null || CanClickDelegate())
		{
			if(OnClicked != null)
			{
				OnClicked(_btn);
			}
		}
	}

	public void ClickedArg(string _btn, object _arg)
	{
		if(CanClickDelegate == null || CanClickDelegate())
		{
			if(OnClickedArg != null)
			{
				OnClickedArg(_btn, _arg);
			}
		}
	}

	/// <summary>
	/// A click made while the views change: it is replayed (with its callback) once they are done,
	/// if its component is then still in the top view.
	/// </summary>
	public void BufferClick(string _comp, string _btn, object _arg, Action _callback)
	{
		m_l_bufferedClicks.Add(new BufferedClick() { comp = _comp, btn = _btn, arg = _arg, callback = _callback });
	}

	#endregion

	#region unity

	void Start()
	{
		if(l_menuStack.Count == 0 && !string.IsNullOrEmpty(s_initialView))
		{
			AddViewOnTop(s_initialView, false, false);
		}
	}

	void LateUpdate()
	{
		ApplyStack();
		UpdateTweens();
		CheckIdle();
	}

	void OnDestroy()
	{
		for(int i = 0; i < l_allMenuViewComponents.Count; ++i)
		{
			if(!ReferenceEquals(l_allMenuViewComponents[i], null))
			{
				Unsubscribe(l_allMenuViewComponents[i]);
			}
		}
	}

	#endregion
}
