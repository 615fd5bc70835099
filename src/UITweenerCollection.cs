/*
 * Plays, finishes and stops a list of UITweener components as one unit. Each operation copies the
 * non-null tweens into a shared scratch list, optionally sorts it by end time, and then works on
 * every entry. Play returns the longest totalDuration of the tweens that are not ignored, and the
 * callback overload schedules a DOTween sequence for that long.
 */
using System;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.Events;

using Ixnonia;

using DG.Tweening;

/// <summary>
/// Orders tweens by end time, delay plus duration, earliest first; the reverse comparer puts the
/// latest first.
/// </summary>
public class UITweenerForwardComparer : Comparer<UITweener>
{
	public override int Compare(UITweener x, UITweener y){
		return (x.duration + x.delay).CompareTo(y.duration+y.delay);
	}
}
public class UITweenerReverseComparer : Comparer<UITweener>
{
	public override int Compare(UITweener x, UITweener y){
		return (y.duration + y.delay).CompareTo(x.duration + x.delay);
	}
}

[Serializable]
public class UITweenerCollection{
	#region fields
	public List< UITweener > twns = new List<UITweener>();
	public string s_name = "default";
	public int i_group = 0;

	
	public UITweenerForwardComparer forwardComparer = new UITweenerForwardComparer();
	public UITweenerReverseComparer reverseComparer = new UITweenerReverseComparer();

	/// <summary>
	/// Scratch list that Finish, Stop and Play each clear and refill; null list entries are left
	/// out of it.
	/// </summary>
	private List<UITweener> _twn_both = new List<UITweener>(16);
	#endregion

	public void Cache()
	{
		for (int i = 0; i < twns.Count; i++)
		{
			if(twns[i] != null)
				twns[i].Cache();
		}
	}

	/// <summary>
	/// Jumps every tween to its end (1) when forward or its start (0) otherwise, disabling it
	/// first.
	/// </summary>
	public void Finish(bool _forward){
		_twn_both.Clear();
		for (int i = 0; i < twns.Count; i++)
		{
			if(twns[i] != null)
				_twn_both.Add(twns[i]);
		}

		if(_forward)
		{
			_twn_both.Sort(forwardComparer);
		}else{
			_twn_both.Sort(reverseComparer);
		}

		for (int i = 0; i < _twn_both.Count; i++)
		{
			_twn_both[i].enabled = false;
			Utils.ResetTween(_twn_both[i], _forward ? 1 : 0);
		}
	}

    public void Stop()
    {
        _twn_both.Clear();
		for (int i = 0; i < twns.Count; i++)
		{
			if(twns[i] != null)
				_twn_both.Add(twns[i]);
		}
		for (int i = 0; i < _twn_both.Count; i++)
		{
			_twn_both[i].enabled = false;
        }
    }


	//애니메이션이 끝나 콜백함수가 실행되면, 중단되거나 할수 없다.
	public void Play(bool _forward, Action _a_callback, bool _reset = false)
	{
        // When the game is paused (timeScale 0) in play mode, the sequence runs on unscaled time,
        // so the callback still fires after duration.
        float duration = Play(_forward, _reset);

		DOTween.Sequence()
        .SetUpdate(Time.timeScale == 0 && Application.isPlaying)
		.AppendInterval(duration)
		.AppendCallback(()=> { _a_callback(); });
	}


	/// <summary>
	/// 테이블, 이벤트 등의 팝업 빈도가 높지 않는데도, 이따금 비활성화 되어있다면, 활성화 시킨 후, 해당 함수를 호출 할 것.
	/// 종료시간을 반환하지만 _reset 을 true 로 하여, 다시 활성화 시키며, 종료시간을 리턴.
	/// </summary>
	public float Play(bool _forward, bool _reset = false)
	{
		_twn_both.Clear();
		for (int i = 0; i < twns.Count; i++)
		{
			if(twns[i] != null)
				_twn_both.Add(twns[i]);
		}

		if(_forward)
		{
			_twn_both.Sort(forwardComparer);
		}else{
			_twn_both.Sort(reverseComparer);
		}

		// 리턴값, 큰값을 계속 갱신하여 모두 플레이한 후, 최대 시간을 리턴
		float result_time = 0;
		// Reset first snaps every tween to the end opposite the play direction, so the tweens
		// start from their beginning.
		if(_reset)
		{
			Finish(!_forward);
		}


		for (int i = 0; i < _twn_both.Count; i++)
		{
		    // ignoreTimeScale is changed only when timeScale is exactly 1 or 0 in play mode; any
		    // other scale leaves each tween's setting as it was.
		    if (Time.timeScale == 1 && Application.isPlaying)
            {
                _twn_both[i].ignoreTimeScale = false;
            }
            else if (Time.timeScale == 0 && Application.isPlaying)
            {
                _twn_both[i].ignoreTimeScale = true;
            }
			_twn_both[i].Play(_forward);
			// Example: totalDurations 0.3, 0.5 and 1.0, with the 1.0 tween ignored, give a result
			// of 0.5.
			if(!_twn_both[i].b_ignored && _twn_both[i].totalDuration > result_time)
				result_time = _twn_both[i].totalDuration;
		}//... for twns
		return result_time;
	}

	// 재생이 완료 될 때 까지의 시간
	public float Duration() {
		if(twns == null) return 0;
		float dation = 0;
		for (int i = 0; i < twns.Count; i++)
		{
			if(twns[i] == null)
				continue;

			if(twns[i].b_ignored)
				continue;

			if(twns[i].totalDuration > dation)
				dation = twns[i].totalDuration;
		}//.. for twns
		return dation;
	}

	public void SetGroup(int _i){
		for (int i = 0; i < twns.Count; i++)
		{
			if(twns[i] != null)
				twns[i].tweenGroup = _i;
		}
		i_group = _i;
	}

	public bool IsPlaying()
	{
		return twns.Find(__x => __x.isActiveAndEnabled) != null;
	}

	/// <summary>
	/// Subtracts the first tween's delay from every tween. Delays 0.2, 0.5 and 0.7 become 0, 0.3
	/// and 0.5.
	/// </summary>
	public void ResetDelay()
	{
		if(twns == null) return;
		float d = 0;
		for (int i = 0; i < twns.Count; i++)
		{
			if(i == 0)
				d = twns[i].delay;
			twns[i].delay -= d ;
		}
	}

	#region MonoBehaviour
	void Update(){}
	#endregion

	#region _extra Debug
	[ContextMenu("Debug")]
	void d_debug()
	{
	}
	#endregion
}
