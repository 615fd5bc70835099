/*
 * Drives named groups of UI tweens on one GameObject: each UITweenerCollection in l_animations is
 * looked up by name and asked to play, finish, stop or report its length. Lookups go through Get,
 * which calls init once to build a name-keyed dictionary and cache every collection; in edit mode
 * it scans the list instead. The Play overloads either return the longest tween time or run a
 * callback after it, and PlayAndDisable and EnableAndPlay add GameObject activation around Play.
 * The d_ methods edit the list and tween membership and do not rebuild the dictionary.
 */
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.Events;

using DG.Tweening;
using System;

using Ixnonia;

public class UITweenerAnimation : MonoBehaviour
{
	#region fields
	public List< UITweenerCollection > l_animations = new List< UITweenerCollection >();
	Dictionary< string, UITweenerCollection > d_animations = new Dictionary<string, UITweenerCollection>();

	bool inited;
	#endregion

	#region public functions

	/// <summary>
	/// Calls init lazily on first use. The dictionary is filled only by init, so names added or
	/// renamed later are seen at play time only after init runs again. With duplicate names, play
	/// mode returns the first entry kept by init, while the edit-mode scan does not break and
	/// returns the last match.
	/// </summary>
	public UITweenerCollection Get(string _name) {
		if (!inited) {
			init();
		}
		
		UITweenerCollection _col = null;
		if (Application.isPlaying) {
			if (d_animations.ContainsKey(_name)) {
				_col = d_animations[_name];
			}
		}else{
			for (int i = 0; i < l_animations.Count; i++)
			{
				if (l_animations[i].s_name == _name)
				{
					_col = l_animations[i];
				}
			}
		}
		return _col;
	}

	// 애니메이션이 끝나면 콜백
	public void Play(string _name, bool _forward, Action _a_callback){
		UITweenerCollection _anim = Get(_name);
		if(_anim == null)
		{
			DebugLog.LogError("Animation not found: "+_name);
			_a_callback();
			return;
		}
		_anim.Play(_forward, _a_callback, true);
	}

	// 애니메이션의 길이를 반환
	public float Play(string _name, bool _forward = true, bool _reset = true){
		UITweenerCollection _anim = Get(_name);
		if(_anim == null)
		{
			DebugLog.LogError("Animation not found: "+_name);
			return 0;
		}
		return _anim.Play(_forward, _reset);
	}

	// 오브젝트가 비활성일 경우, 실행과 함께 활성화
	public float EnableAndPlay(string _name, bool _forward = true, bool _reset = true){
		if(!gameObject.activeSelf){
			gameObject.SetActive(true);
		}
		return Play(_name, _forward, _reset);
	}

	// 실행 후 비활성화, 실행이 취소되면 비활성화도 취소
	public float PlayAndDisable(string _name, bool _forward, bool _reset){
		// f is the longest tween time; two extra frame lengths are waited before the check. If the
		// animation is still playing by then, for example because it was played again, the object
		// stays active.
		float f = Play(_name, _forward, _reset);
		var seq = DOTween.Sequence();
		seq.AppendInterval(f+2*Time.deltaTime)
		.AppendCallback(()=>
		{
			if(!Get(_name).IsPlaying())
				gameObject.SetActive(false);
		});
		return f;
	}

	// 애니메이션을 강제로 끝내기
	public void Finish(string _name, bool _forward = true){
		UITweenerCollection _anim = Get(_name);
		if (_anim == null)
		{
			DebugLog.LogWarning("Animation not found: "+_name);
			return;
		}
		_anim.Finish(_forward);
	}

	// 애니메이션을 강제로 정지
	public void Stop(string _name){
		UITweenerCollection _anim = Get(_name);
		if (_anim == null)
		{
			DebugLog.LogWarning("Animation not found: "+_name);
			return;
		}
		_anim.Stop();
	}

	public void StopAll()
	{
		for (int i = 0; i < l_animations.Count; i++)
		{
			l_animations[i].Stop();	
		}
	}

	// 애니메이션 길이만 반환
	public float Duration(string _name){
		UITweenerCollection _col = Get(_name);
		if(_col == null)
		{
			DebugLog.LogError("Animation not found: "+_name);
			return 0;
		}
		return _col.Duration();
	}

	/// <summary>
	/// Finishing with false puts every tween at its starting state (position 0). With _b_resetDelay
	/// true, delays are then shifted so the first tween's delay becomes zero.
	/// </summary>
	public void Reset(string _name, bool _b_resetDelay = false){
		Finish(_name, false);

		if(_b_resetDelay)
			Get(_name).ResetDelay();
	}
	#endregion

	#region editor extra
	public void d_New(string _name, int _group)
	{
		l_animations.Add(new UITweenerCollection{
			s_name = _name,
			i_group = _group,
		});
	}
	public void d_Remove(UITweenerCollection _twn)
	{
		l_animations.Remove(_twn);
	}
	public static void d_Rename(UITweenerCollection _twn, string _name)
	{
		_twn.s_name = _name;
	}
	public static void d_SetGroup(UITweenerCollection _twn, int _group)
	{
		_twn.i_group = _group;
	}

	/// <summary>
	/// The new component gets the collection's group number so later group-based gathering matches
	/// it.
	/// </summary>
	public void d_AddTweenByNewComponent(UITweenerCollection _col, GameObject _go, Type _t)
	{
		var component = _go.AddComponent(_t);
		var o = component as UITweener;
		if (o == null)
		{
			Debug.LogError("Fail add component: " + _t);
			return;
		}
		o.tweenGroup = _col.i_group;
		_col.twns.Add(o);
	}

	public void d_AddTweenByComponent<T>(UITweenerCollection _col, T _comp) where T : UITweener
	{
		if(_col.twns.Contains(_comp))
		{
			Debug.LogWarning("Already contains comp");
			return;
		}
		_col.twns.Add(_comp);
	}

	// _col.i_group값과 같은 tweenGroup 아이템들을 추가
	public void d_AddTweensByGroup(UITweenerCollection _col)
	{
		// GetComponentsInChildren also returns tweens on this GameObject itself. Tweens already in
		// the collection are skipped, so calling this repeatedly adds no duplicates.
		var twns = gameObject.GetComponentsInChildren<UITweener>();
		foreach(var t in twns)
		{
			if(t.tweenGroup == _col.i_group && !_col.twns.Contains(t))
			{
				_col.twns.Add(t);
			}
		}
	}
	#endregion

	#region monobehaviour
	public void addListeners(){}
	public void removeListeners(){}

	/// <summary>
	/// Clears and rebuilds the dictionary. On a duplicate name the first collection keeps the key
	/// and an error is logged, yet every collection, duplicates included, is still cached.
	/// </summary>
	public void init(){
		inited = true;

		d_animations.Clear();
		for (int i = 0; i < l_animations.Count; i++)
		{
			if (!d_animations.ContainsKey(l_animations[i].s_name))
			{
				d_animations[l_animations[i].s_name] = l_animations[i];
			}else{
				DebugLog.LogError("Duplicated animation name: "+l_animations[i].s_name);
			}
			l_animations[i].Cache();
		}
	}

	void Awake(){}
	void Start(){
		addListeners();
	}
	void OnDestroy(){
		removeListeners();
	}

	void Update(){}
	#endregion

	public bool Contains(string _name)
	{
		// The null check comes first because a null dictionary key would throw inside Get in play
		// mode.
		return _name != null && Get(_name) != null;
	}

	#region _extra Debug
	[ContextMenu("Debug")]
	void d_debug()
	{
	}
	#endregion
}
