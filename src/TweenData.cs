/*
 * Gathers tween settings (from, to, delay, duration, curve) into data classes and copies them onto
 * NGUI-style tweener components. TweenData<T> holds the values, and closed subclasses per value
 * type are marked Serializable for inspector use. The static TweenData class has one SetTweenData
 * overload per tweener type. Each copies the timing, curve and ends, then calls
 * Ixnonia.Utils.ResetTween after all fields are set. Some overloads can attach a one-shot handler
 * that destroys the tweener when it finishes. Separate helpers copy settings between tweeners, and
 * DOTweenData_float builds a DOTween tween from the same kind of data.
 */
using Ixnonia;
using System;
using UnityEngine;
using System.Linq;
using DG.Tweening;
using System.Reflection;

#region --- 数据的统一化 ---
public class TweenData<T>
{
  public T from;
  public T to;
  public float delay;
  public float duration;
  /// <summary>
  /// Copied into each tweener's animationCurve.
  /// </summary>
  public AnimationCurve curve;

  public void addListeners()
  {
  }

  public void removeListeners()
  {
  }

  void Awake()
  {
  }

  void Start()
  {
    addListeners();
  }

  void OnDestroy()
  {
    removeListeners();
  }

  void Update()
  {
  }

  [ContextMenu("Debug")]
  void d_debug()
  {
  }
}

/// <summary>
/// A non-generic subclass for each value type, so fields can be declared with a concrete
/// Serializable type.
/// </summary>
[Serializable]
public class TweenData_Vector3 : TweenData<Vector3> { }
[Serializable]
public class TweenData_Color : TweenData<Color> { }
[Serializable]
public class TweenData_float : TweenData<float> { }
[Serializable]
public class TweenData_Transform : TweenData<Transform> { }

/// <summary>
/// Static non-generic class sharing the name of TweenData&lt;T&gt;; C# tells them apart by generic
/// arity.
/// </summary>
public static class TweenData
{
  public static TweenPosition SetTweenData(TweenPosition _twn, TweenData<Vector3> _data, bool _destroyOnFinished = false)
  {
    _twn.duration = _data.duration;
    _twn.delay = _data.delay;
    _twn.animationCurve = _data.curve;
    _twn.from = _data.from;
    _twn.to = _data.to;
    Ixnonia.Utils.ResetTween(_twn);
    if (_destroyOnFinished)
    {
      // Destroys the tweener component only, not its GameObject.
      _twn.AddOnFinishedOneShot(() => { GameObject.Destroy(_twn); });
    }
    return _twn;
  }

  public static TweenScale SetTweenData(TweenScale _twn, TweenData<Vector3> _data, bool _destroyOnFinished = false)
  {
    _twn.duration = _data.duration;
    _twn.delay = _data.delay;
    _twn.from = _data.from;
    _twn.to = _data.to;
    _twn.animationCurve = _data.curve;
    Ixnonia.Utils.ResetTween(_twn);
    if (_destroyOnFinished)
    {
      _twn.AddOnFinishedOneShot(() => { GameObject.Destroy(_twn); });
    }
    return _twn;
  }

  /// <summary>
  /// _reverseFromTo swaps the ends, so data running red to white tweens white to red. _reset false
  /// skips ResetTween.
  /// </summary>
  public static TweenColor SetTweenData(TweenColor _twn, TweenData<Color> _data, bool _destroyOnFinished = false, bool _reverseFromTo = false, bool _reset = true)
  {
    _twn.duration = _data.duration;
    _twn.delay = _data.delay;
    _twn.animationCurve = _data.curve;
    if (!_reverseFromTo)
    {
      _twn.from = _data.from;
      _twn.to = _data.to;
    }
    else
    {
      _twn.to = _data.from;
      _twn.from = _data.to;
    }
    if (_reset)
    {
      Ixnonia.Utils.ResetTween(_twn);
    }
    if (_destroyOnFinished)
    {
      _twn.AddOnFinishedOneShot(() => { GameObject.Destroy(_twn); });
    }
    return _twn;
  }

  /// <summary>
  /// _from and _to override the data's ends; the data supplies only timing and curve.
  /// </summary>
  public static TweenColor SetTweenData(TweenColor _twn, TweenData<Color> _data, Color _from, Color _to, bool _destroyOnFinished = false)
  {
    _twn.duration = _data.duration;
    _twn.delay = _data.delay;
    _twn.from = _from;
    _twn.to = _to;
    _twn.animationCurve = _data.curve;
    Ixnonia.Utils.ResetTween(_twn);
    if (_destroyOnFinished)
    {
      _twn.AddOnFinishedOneShot(() => { GameObject.Destroy(_twn); });
    }
    return _twn;
  }

  /// <summary>
  /// Has no destroy option; the tweener stays after it finishes.
  /// </summary>
  public static TweenValue SetTweenData(TweenValue _twn, TweenData<float> _data)
  {
    _twn.duration = _data.duration;
    _twn.delay = _data.delay;
    _twn.from = _data.from;
    _twn.to = _data.to;
    _twn.animationCurve = _data.curve;
    Ixnonia.Utils.ResetTween(_twn);
    return _twn;
  }

  public static TweenValue SetTweenData(TweenValue _twn, TweenData<float> _data, float _from, float _to)
  {
    _twn.duration = _data.duration;
    _twn.delay = _data.delay;
    _twn.from = _from;
    _twn.to = _to;
    _twn.animationCurve = _data.curve;
    Ixnonia.Utils.ResetTween(_twn);
    return _twn;
  }

  public static TweenAlpha SetTweenData(TweenAlpha _twn, TweenData<float> _data, bool _b_destroyOnFinish = false)
  {
    _twn.duration = _data.duration;
    _twn.delay = _data.delay;
    _twn.from = _data.from;
    _twn.to = _data.to;
    _twn.animationCurve = _data.curve;
    Ixnonia.Utils.ResetTween(_twn);
    if (_b_destroyOnFinish)
    {
      _twn.AddOnFinishedOneShot(() => { GameObject.Destroy(_twn); });
    }
    return _twn;
  }

  /// <summary>
  /// Timing comes from the parameters, not from any data object. Each of the three tracks is
  /// enabled only when its data is non-null; passing only _blend animates the blend alone.
  /// </summary>
  public static TweenColor SetTweenData(TweenColor _twn, float _delay, float _duration, AnimationCurve _curve,
  TweenData<Color> _data, TweenData<Color> _blend, TweenData<float> _gamma, bool _b_destroyOnFinish = false)
  {
    _twn.delay = _delay;
    _twn.duration = _duration;
    _twn.animationCurve = _curve;

    if (_data != null)
    {
      _twn.b_tweenBase = true;
      _twn.from = _data.from;
      _twn.to = _data.to;
    }
    else
    {
      _twn.b_tweenBase = false;
    }

    if (_blend != null)
    {
      _twn.b_tweenBlend = true;
      _twn.from_blend = _blend.from;
      _twn.to_blend = _blend.to;
    }
    else
    {
      _twn.b_tweenBlend = false;
    }

    if (_gamma != null)
    {
      _twn.b_tweenGamma = true;
      _twn.from_gamma = _gamma.from;
      _twn.to_gamma = _gamma.to;
    }
    else
    {
      _twn.b_tweenGamma = false;
    }
    Ixnonia.Utils.ResetTween(_twn);
    if (_b_destroyOnFinish)
    {
      _twn.AddOnFinishedOneShot(() => { GameObject.Destroy(_twn); });
    }
    return _twn;
  }

  /// <summary>
  /// The ends are the given Transforms, so the data's Vector3 from and to are ignored.
  /// </summary>
  public static TweenTransform SetTweenData(TweenTransform _twn, Transform _from, Transform _to, TweenData<Vector3> _data)
  {
    _twn.duration = _data.duration;
    _twn.delay = _data.delay;
    _twn.from = _from;
    _twn.to = _to;
    _twn.animationCurve = _data.curve;
    Ixnonia.Utils.ResetTween(_twn);
    return _twn;
  }

  /// <summary>
  /// Sets only timing and curve; from and to keep their current values.
  /// </summary>
  public static TweenTransform SetTweenData(TweenTransform _twn, TweenData<Vector3> _data)
  {
    _twn.duration = _data.duration;
    _twn.delay = _data.delay;
    _twn.animationCurve = _data.curve;
    Ixnonia.Utils.ResetTween(_twn);
    return _twn;
  }

  /// <summary>
  /// Looks up fields on from's runtime type, so to must have the same public fields. GetField
  /// returns null for a missing field, and the next SetValue then throws. Unlike the next two
  /// helpers, this one resets the target.
  /// </summary>
  public static UITweener SetUITweener(UITweener from, UITweener to)
  {
    FieldInfo fI = from.GetType().GetField("duration");
    fI.SetValue(to, fI.GetValue(from));
    fI = from.GetType().GetField("delay");
    fI.SetValue(to, fI.GetValue(from));
    fI = from.GetType().GetField("from");
    fI.SetValue(to, fI.GetValue(from));
    fI = from.GetType().GetField("to");
    fI.SetValue(to, fI.GetValue(from));
    fI = from.GetType().GetField("animationCurve");
    fI.SetValue(to, fI.GetValue(from));
    to.ResetToBeginning();
    return to;
  }

  /// <summary>
  /// Copies the settings without resetting the target tweener.
  /// </summary>
  public static TweenTransform SetTweenTransform(TweenTransform from, TweenTransform to)
  {
    FieldInfo fI = typeof(TweenTransform).GetField("duration");
    fI.SetValue(to, fI.GetValue(from));
    to.duration = from.duration;
    to.delay = from.delay;
    to.from = from.from;
    to.to = from.to;
    to.animationCurve = from.animationCurve;
    return to;
  }

  /// <summary>
  /// Copies the settings without resetting the target tweener.
  /// </summary>
  public static TweenColor SetTweenColor(TweenColor from, TweenColor to)
  {
    to.duration = from.duration;
    to.delay = from.delay;
    to.from = from.from;
    to.to = from.to;
    to.animationCurve = from.animationCurve;
    return to;
  }
}
#endregion

#region --- 适配DOTween ---
[Serializable]
public class DOTweenData_Base { public float f_delay; public float f_duration = .3f;
  public AnimationCurve curve = new AnimationCurve(new Keyframe(0, 0), new Keyframe(1, 1)); }

[Serializable]
public class DOTweenData_float : DOTweenData_Base
{
  public float f_from;
  public float f_to;
  public Tweener To(DG.Tweening.Core.DOGetter<float> getter, DG.Tweening.Core.DOSetter<float> setter)
  {
    // Sets the start value at once, so it holds during the delay. With f_from 0, f_to 1 and
    // f_delay 0.5, the value is 0 right away and moves to 1 over f_duration after 0.5 s, eased by
    // curve.
    setter(f_from);
    return DOTween.To(getter, setter, f_to, f_duration)
    .SetDelay(f_delay).SetEase(curve);
  }
}
#endregion
