using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;
using Ixnonia;
#if UNITY_EDITOR
using UnityEditor;
#endif

public class GenericMenuViewComponent : MonoBehaviour
{
	public Action<string> OnBeginShowing = null;
	public Action<string> OnBeginShowingStartTweens = null;
	public Action<string> OnBeginHiding = null;
	public Action<string> OnBeginHidingStartTweens = null;
	public Action<string> OnFinishedShowing = null;
	public Action<string> OnFinishedHiding = null;
	public Action<string> OnBeginShowing_internal = null;
	public Action<string> OnBeginShowingStartTweens_internal = null;
	public Action<string> OnBeginHiding_internal = null;
	public Action<string> OnBeginHidingStartTweens_internal = null;
	public Action<string> OnFinishedShowing_internal = null;
	public Action<string> OnFinishedHiding_internal = null;
	public Action a_OnEnable = null;
	public Action a_OnDisable = null;

	[HideInInspector]
	public GameObject go_root = null;

	[Space(20)]
	public UITweenerAnimation anim;

	public List<UITweener> twn_open = new List<UITweener>();

	public List<UITweener> twn_close = new List<UITweener>();

	public List<UITweener> twn_both = new List<UITweener>();

	[HideInInspector]
	public GenericMenuViewController menuViewController = null;
	public string menuViewComponentType = null;

	public string s_anim_open = string.Empty;
	public string s_anim_close = string.Empty;
	public string s_anim_both = string.Empty;

	[HideInInspector]
	public bool b_blockCallbacks = false;

	public float f_timeStartedShowTween = 0.0f;
	public float f_timeStartedHideTween = 0.0f;

	protected bool m_b_isShowing = false;
	protected bool m_b_startedShowing = false;
	protected bool m_b_finishedShowing = false;
	protected bool m_b_startedHiding = false;
	protected bool m_b_finishedHiding = false;

	const int TWEEN_GROUP_OPEN = 15;
	const int TWEEN_GROUP_CLOSE = 16;
	const int TWEEN_GROUP_BOTH = 17;

	public bool hasStartedShowing
	{
		get
		{
			return m_b_startedShowing;
		}
	}

	public bool hasFinishedShowing
	{
		get
		{
			return m_b_finishedShowing;
		}
	}

	public bool hasStartedHiding
	{
		get
		{
			return m_b_startedHiding;
		}
	}

	public bool hasFinishedHiding
	{
		get
		{
			return m_b_finishedHiding;
		}
	}

	public bool isShowing
	{
		get
		{
			return m_b_isShowing;
		}
	}

	protected int m_i_totalForwardTweens = 0;
	protected int m_i_totalReverseTweens = 0;

	protected float f_currentTime = 0.0f;
	protected float f_currentCounter = 0.0f;

	protected bool b_tweening = false;
	protected bool b_tweeningReverse = false;

	EventDelegate event_forward;
	EventDelegate event_reverse;

	public bool isTweening
	{
		get
		{
			return b_tweening;
		}
	}

	public bool isTweeningBackward
	{
		get
		{
			return b_tweeningReverse;
		}
	}

	public virtual void addListeners()
	{

	}

	public virtual void removeListeners()
	{

	}

	void _OnBeginShow()
	{
		if(OnBeginShowing_internal != null)
		{
			OnBeginShowing_internal(menuViewComponentType);
		}

		if(!b_blockCallbacks && Application.isPlaying)
		{
			OnBeginShow();
		}
	}

	void _OnBeginShowStartTweens()
	{
		if(OnBeginShowingStartTweens_internal != null)
		{
			OnBeginShowingStartTweens_internal(menuViewComponentType);
		}

		if(!b_blockCallbacks && Application.isPlaying)
		{
			OnBeginShowStartTweens();
		}
	}

	void _OnBeginHide()
	{
		if(OnBeginHiding_internal != null)
		{
			OnBeginHiding_internal(menuViewComponentType);
		}

		if(!b_blockCallbacks && Application.isPlaying)
		{
			OnBeginHide();
		}
	}

	void _OnBeginHideStartTweens()
	{
		if(OnBeginHidingStartTweens_internal != null)
		{
			OnBeginHidingStartTweens_internal(menuViewComponentType);
		}

		if(!b_blockCallbacks && Application.isPlaying)
		{
			OnBeginHideStartTweens();
		}
	}

	void _OnFinishShow()
	{
		m_b_finishedShowing = true;

		if(OnFinishedShowing_internal != null)
		{
			OnFinishedShowing_internal(menuViewComponentType);
		}

		if(!b_blockCallbacks && Application.isPlaying)
		{
			OnFinishShow();
		}

		if(go_root != null && !go_root.activeSelf)
		{
			go_root.SetActive(true);
		}
	}

	void _OnFinishHide()
	{
		m_b_finishedHiding = true;

		if(OnFinishedHiding_internal != null)
		{
			OnFinishedHiding_internal(menuViewComponentType);
		}

		if(!b_blockCallbacks && Application.isPlaying)
		{
			OnFinishHide();
		}

		EnableView(false);
	}

	protected virtual void OnBeginShow()
	{
		if(OnBeginShowing != null)
		{
			OnBeginShowing(menuViewComponentType);
		}
	}

	protected virtual void OnBeginShowStartTweens()
	{
		if(OnBeginShowingStartTweens != null)
		{
			OnBeginShowingStartTweens(menuViewComponentType);
		}
	}

	protected virtual void OnBeginHide()
	{
		if(OnBeginHiding != null)
		{
			OnBeginHiding(menuViewComponentType);
		}
	}

	protected virtual void OnBeginHideStartTweens()
	{
		if(OnBeginHidingStartTweens != null)
		{
			OnBeginHidingStartTweens(menuViewComponentType);
		}
	}

	protected virtual void OnFinishShow()
	{
		if(OnFinishedShowing != null)
		{
			OnFinishedShowing(menuViewComponentType);
		}
	}

	protected virtual void OnFinishHide()
	{
		if(OnFinishedHiding != null)
		{
			OnFinishedHiding(menuViewComponentType);
		}
	}

	public virtual void Awake()
	{
		if(menuViewController == null)
		{
			GameObject go = GameObject.FindGameObjectWithTag("MenuViewController");
			
			if(go != null)
			{
				GenericMenuViewController controller = go.GetComponent<GenericMenuViewController>();
				if(controller != null)
				{
					menuViewController = controller;
				}
			}
		}
	}

	public virtual void Start()
	{
		addListeners();
	}

	public void OnEnable()
	{
		if(menuViewController != null)
		{
			menuViewController.SetMenuViewActive(this);
		}
	}

	public virtual void OnDestroy()
	{
		removeListeners();
	}

	public virtual void Update()
	{
		if(b_tweening || b_tweeningReverse)
		{
			f_currentTime = Time.realtimeSinceStartup - f_startedTweenTime;

			if(f_currentTime >= f_currentCounter)
			{
				if(b_tweening)
				{
					b_tweening = false;
					f_currentTime = 0;
					_OnFinishShow();
				}
				else if(b_tweeningReverse)
				{
					b_tweeningReverse = false;
					f_currentTime = 0;
					_OnFinishHide();
				}
			}
		}
	}

	IEnumerator showView(bool b)
	{
		if(Application.isPlaying)
		{
			yield return 0;
			yield return 0;
		}

		if(b)
		{
			EnableView(true);
		}

		List<UITweener> _twn_both = new List<UITweener>(twn_both);
		_twn_both.Sort((UITweener __x, UITweener __y) => { return (b? __y.totalDuration.CompareTo(__x.totalDuration) : __x.totalDuration.CompareTo(__y.totalDuration)); });

		for(int i = 0, maxi = _twn_both.Count; i < maxi; ++i)
		{
			Utils.ResetTween(_twn_both[i], (b? 0 : 1));
		}

		if(b)
		{
			List<UITweener> _twn_open = new List<UITweener>(twn_open);
			_twn_open.Sort((UITweener __x, UITweener __y) => { return __y.totalDuration.CompareTo(__x.totalDuration); });
			
			for(int i = 0, maxi = _twn_open.Count; i < maxi; ++i)
			{
				if(!_twn_open[i].gameObject.activeInHierarchy)
				{
					continue;
				}

				Utils.ResetTween(_twn_open[i], 0f);
			}

			if(anim != null)
			{
				if(anim.Contains(s_anim_close))
				{
					anim.Finish(s_anim_close, true);
				}

				if(anim.Contains(s_anim_open))
				{
					anim.Reset(s_anim_open, false);
				}

				if(anim.Contains(s_anim_both))
				{
					anim.Reset(s_anim_both, false);
				}
			}
		}
		else
		{
			List<UITweener> _twn_close = new List<UITweener>(twn_close);
			_twn_close.Sort((UITweener __x, UITweener __y) => { return __y.totalDuration.CompareTo(__x.totalDuration); });
			
			for(int i = 0, maxi = _twn_close.Count; i < maxi; ++i)
			{
				if(!_twn_close[i].gameObject.activeInHierarchy)
				{
					continue;
				}

				Utils.ResetTween(_twn_close[i], 0f);
			}

			if(anim != null)
			{
				if(anim.Contains(s_anim_open))
				{
					anim.Finish(s_anim_open, true);
				}

				if(anim.Contains(s_anim_close))
				{
					anim.Reset(s_anim_close, false);
				}

				if(anim.Contains(s_anim_both))
				{
					anim.Finish(s_anim_both, true);
				}
			}
		}

		for(int i = 0, maxi = twn_both.Count; i < maxi; ++i)
		{
			twn_both[i].enabled = false;
		}
		
		for(int i = 0, maxi = twn_open.Count; i < maxi; ++i)
		{
			twn_open[i].enabled = false;
		}
		
		for(int i = 0, maxi = twn_close.Count; i < maxi; ++i)
		{
			twn_close[i].enabled = false;
		}

		f_currentCounter = 0;

		for(int i = 0, maxi = twn_both.Count; i < maxi; ++i)
		{
			if(twn_both[i].gameObject.activeInHierarchy)
			{
				f_currentCounter = Mathf.Max(f_currentCounter, twn_both[i].totalDuration);
				twn_both[i].Play(b);
			}
		}

		if(b)
		{
			for(int i = 0, maxi = twn_open.Count; i < maxi; ++i)
			{
				if(twn_open[i].gameObject.activeInHierarchy)
				{
					f_currentCounter = Mathf.Max(f_currentCounter, twn_open[i].totalDuration);
					twn_open[i].Play(true);
				}
			}
			
			if(anim != null)
			{
				if(anim.Contains(s_anim_open))
				{
					f_currentCounter = Mathf.Max(f_currentCounter, anim.Play(s_anim_open, true, true));
				}
				
				if(anim.Contains(s_anim_both))
				{
					f_currentCounter = Mathf.Max(f_currentCounter, anim.Play(s_anim_both, true, true));
				}
			}
		}
		else
		{
			for(int i = 0, maxi = twn_close.Count; i < maxi; ++i)
			{
				if(twn_close[i].gameObject.activeInHierarchy)
				{
					f_currentCounter = Mathf.Max(f_currentCounter, twn_close[i].totalDuration);
					twn_close[i].Play(true);
				}
			}

			if(anim != null)
			{
				if(anim.Contains(s_anim_close))
				{
					f_currentCounter = Mathf.Max(f_currentCounter, anim.Play(s_anim_close, true, true));
				}
				
				if(anim.Contains(s_anim_both))
				{
					f_currentCounter = Mathf.Max(f_currentCounter, anim.Play(s_anim_both, false, true));
				}
			}
		}

		f_currentTime = 0;

		if(b)
		{
			b_tweening = true;
		}
		else
		{
			b_tweeningReverse = true;
		}

		f_startedTweenTime = Time.realtimeSinceStartup;

		if(b)
		{
			_OnBeginShowStartTweens();

			m_b_startedShowing = true;
			m_b_startedHiding = false;

			f_timeStartedShowTween = Time.realtimeSinceStartup;
		}
		else
		{
			_OnBeginHideStartTweens();

			m_b_startedHiding = true;
			m_b_startedShowing = false;

			f_timeStartedHideTween = Time.realtimeSinceStartup;
		}

		if(Application.isPlaying)
		{
			yield return 0;
		}
	}

	public void EnableView(bool b)
	{
		if(go_root != null)
		{
			go_root.SetActive(b);
		}

		if(b)
		{
			if(a_OnEnable != null)
			{
				a_OnEnable();
			}
		}
		else
		{
			if(a_OnDisable != null)
			{
				a_OnDisable();
			}
		}
	}
	
	float f_startedTweenTime = 0.0f;

	public void FinishTweens(bool b)
	{
		List<UITweener> _twn_both = new List<UITweener>(twn_both);
		_twn_both.Sort((UITweener __x, UITweener __y) => { return (b? __x.totalDuration.CompareTo(__y.totalDuration) : __y.totalDuration.CompareTo(__x.totalDuration)); });
		
		for(int i = 0, maxi = _twn_both.Count; i < maxi; ++i)
		{
			_twn_both[i].enabled = false;
			Utils.ResetTween(_twn_both[i], (b? 1 : 0));
		}

		if(!b)
		{
			List<UITweener> _twn_open = new List<UITweener>(twn_open);
			_twn_open.Sort((UITweener __x, UITweener __y) => { return __y.totalDuration.CompareTo(__x.totalDuration); });
			
			for(int i = 0, maxi = _twn_open.Count; i < maxi; ++i)
			{
				_twn_open[i].enabled = false;
				Utils.ResetTween(_twn_open[i], (b? 1 : 0));
			}
		}
		else
		{
			List<UITweener> _twn_close = new List<UITweener>(twn_close);
			_twn_close.Sort((UITweener __x, UITweener __y) => { return __y.totalDuration.CompareTo(__x.totalDuration); });
			
			for(int i = 0, maxi = _twn_close.Count; i < maxi; ++i)
			{
				_twn_close[i].enabled = false;
				Utils.ResetTween(_twn_close[i], (b? 0 : 1));
			}
		}

		if(anim != null)
		{
			if(b)
			{
				if(anim.Contains(s_anim_close))
				{
					anim.Reset(s_anim_close, false);
				}

				if(anim.Contains(s_anim_open))
				{
					anim.Finish(s_anim_open, true);
				}

				if(anim.Contains(s_anim_both))
				{
					anim.Finish(s_anim_both, true);
				}
			}
			else
			{
				if(anim.Contains(s_anim_open))
				{
					anim.Reset(s_anim_open, false);
				}

				if(anim.Contains(s_anim_close))
				{
					anim.Finish(s_anim_close, true);
				}

				if(anim.Contains(s_anim_both))
				{
					anim.Reset(s_anim_both, false);
				}
			}
		}

		m_b_isShowing = b;

		if(b)
		{
			_OnFinishShow();
		}
		else
		{
			_OnFinishHide();
		}
	}

	public void SetActive(bool b)
	{
		if(m_b_isShowing == b)
		{
			return;
		}

		m_b_isShowing = b;

		if(b)
		{
			m_b_startedShowing = false;
			m_b_finishedShowing = false;

			_OnBeginShow();
		}
		else
		{
			m_b_startedHiding = false;
			m_b_finishedHiding = false;

			_OnBeginHide();
		}

		StopAllCoroutines();
		StartCoroutine(showView(b));

		if(b && b_noForwardTweens())
		{
			_OnFinishShow();
		}
		else if(!b && b_noReverseTweens())
		{
			_OnFinishHide();

			EnableView(false);
		}
	}

	public bool b_noForwardTweens()
	{
		return (twn_open.Count == 0 && twn_both.Count == 0 && (anim == null || (!anim.Contains(s_anim_open) && !anim.Contains(s_anim_both))));
	}

	public bool b_noReverseTweens()
	{
		return (twn_close.Count == 0 && twn_both.Count == 0 && (anim == null || (!anim.Contains(s_anim_close) && !anim.Contains(s_anim_both))));
	}

	[ContextMenu("Debug")]
	void d_debug()
	{
	}

	public void d_findAllTwns()
	{
		UITweener[] lt = base.gameObject.GetComponentsInChildren<UITweener>(true);

		foreach(UITweener t in lt)
		{
			if(t.tweenGroup == TWEEN_GROUP_OPEN)
			{
				d_setTween(twn_open, t);
			}
			else if(t.tweenGroup == TWEEN_GROUP_CLOSE)
			{
				d_setTween(twn_close, t);
			}
			else if(t.tweenGroup == TWEEN_GROUP_BOTH)
			{
				d_setTween(twn_both, t);
			}
		}
	}

	public void d_rootToBoth()
	{
		d_findAllTwns();
	}
	
	void d_setTween(List<UITweener> _twns, UITweener _twn)
	{
		if(twn_both != null)
		{
			twn_both.Remove(_twn);
		}
		
		if(twn_open != null)
		{
			twn_open.Remove(_twn);
		}
		
		if(twn_close != null)
		{
			twn_close.Remove(_twn);
		}

		_twns.Add(_twn);
	}

	public void d_setState(bool _open)
	{
		FinishTweens(_open);
	}

	public void d_setActive(bool _open)
	{
		if(!Application.isPlaying)
		{
			d_setState(!_open);
		}

		SetActive(_open);
	}

	public void d_turn(bool _on)
	{
		go_root.SetActive(_on);
	}

	public void d_removeNull()
	{
		if(twn_both != null)
		{
			twn_open.RemoveAll(__x => __x == null);
		}
		
		if(twn_open != null)
		{
			twn_close.RemoveAll(__x => __x == null);
		}
		
		if(twn_close != null)
		{
			twn_both.RemoveAll(__x => __x == null);
		}
	}
}

[System.Serializable]
public class GenericMenuViewClass
{
	/* Internal */ 
	[HideInInspector]
	public bool showing = false;

	public string menuView;
	public bool b_crossPromotion = false;
	
	public List<string> l_components = new List<string>();
}

[System.Serializable]
public class GenericMenuViewStack
{
	public string view;
	public bool showing = false;
	public bool b_hidePrevious = false;
	public bool b_hideAll = false;
}
