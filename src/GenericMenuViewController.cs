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
			if(!controller.d_allMenuViewComponent[l_ongoingHidingComponents[i]].isShowing)
			{
				ComponentHiddenCheck(l_ongoingHidingComponents[i]);
			}
		}
		
		for(int i = l_ongoingShowingComponents.Count-1; i >= 0; --i)
		{
			if(controller.d_allMenuViewComponent[l_ongoingShowingComponents[i]].isShowing)
			{
				ComponentShownCheck(l_ongoingShowingComponents[i]);
			}
		}

		// Components that were not dropped above are switched here, and each reports back through
		// the check methods when its animation ends.
		for(int i = l_ongoingHidingComponents.Count-1; i >= 0; --i)
		{
			bool b = controller.d_allMenuViewComponent.ContainsKey(l_ongoingHidingComponents[i]);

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
				ComponentShownCheck(l_ongoingHidingComponents[i]);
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
