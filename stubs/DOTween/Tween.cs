// Stand-in for DOTween's tweens: Tween, Tweener (a float from/to), Sequence (a timeline of tweens and callbacks).
using System;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening.Core;
using DG.Tweening.Core.Easing;

namespace DG.Tweening
{
    public abstract class Tween
    {
        public object id;
        internal object target;
        internal float delay, duration;
        internal Ease ease = Ease.OutQuad;
        internal AnimationCurve curve;
        internal bool unscaled, active = true, playing = true, started;
        internal double elapsed; // time gone since the start, delay included (double: frame steps add up exactly enough)
        internal Sequence parent;
        internal TweenCallback onStart, onUpdate;

        internal float Total { get { return delay + duration; } }

        // Moves the tween to time e (delay included): OnStart once the delay is over, the values, OnUpdate;
        // a root tween that reaches its end is killed. callbacks = false skips OnStart and a sequence's callbacks.
        internal void GoTo(double e, bool callbacks)
        {
            if (e > Total) e = Total;
            float from = (float)Math.Max(elapsed - delay, 0);
            elapsed = e;
            if (e < delay) return;
            bool first = !started;
            if (first)
            {
                started = true;
                if (callbacks && onStart != null) onStart();
                if (!active) return;
            }
            Apply(from, (float)(e - delay), first, callbacks);
            if (!active) return;
            if (onUpdate != null) onUpdate();
            if (e >= Total && parent == null) DOTween.Drop(this);
        }

        // Sets what the tween drives for body time `to` (delay excluded), coming from body time `from`.
        internal abstract void Apply(float from, float to, bool first, bool callbacks);

        internal bool Done { get { return started && elapsed >= Total; } }
    }

    public class Tweener : Tween
    {
        internal DOGetter<float> getter;
        internal DOSetter<float> setter;
        internal float startValue, endValue;

        internal override void Apply(float from, float to, bool first, bool callbacks)
        {
            if (first && getter != null) startValue = getter(); // the start value is read when the tween starts
            float t = duration > 0f ? to / duration : 1f;
            float k = curve != null ? curve.Evaluate(t) : EaseManager.Evaluate(ease, t);
            setter(startValue + (endValue - startValue) * k);
        }
    }

    public sealed class Sequence : Tween
    {
        internal sealed class Item { public float at; public Tween tween; public TweenCallback callback; }

        internal readonly List<Item> items = new List<Item>(); // in order of time, then of adding
        internal float lastAt; // where the last tween, interval or callback went (for Join)

        internal void Add(float at, Tween t, TweenCallback callback)
        {
            if (t != null) DOTween.Adopt(this, t);
            int i = items.Count;
            while (i > 0 && items[i - 1].at > at) i--;
            items.Insert(i, new Item { at = at, tween = t, callback = callback });
            duration = Math.Max(duration, at + (t != null ? t.Total : 0f));
            lastAt = at;
        }

        internal override void Apply(float from, float to, bool first, bool callbacks)
        {
            for (int i = 0; i < items.Count; i++)
            {
                var item = items[i];
                if (item.at > to) break;
                if (item.tween != null)
                {
                    if (!item.tween.Done) item.tween.GoTo(to - item.at, callbacks);
                }
                else if (callbacks && (item.at > from || first))
                    item.callback();
                if (!active) return;
            }
        }
    }

    // The chainable settings (DOTween's TweenSettingsExtensions).
    public static class TweenSettingsExtensions
    {
        public static T SetId<T>(this T t, object id) where T : Tween { t.id = id; return t; }
        public static T SetTarget<T>(this T t, object target) where T : Tween { t.target = target; return t; }
        public static T SetEase<T>(this T t, Ease ease) where T : Tween { t.ease = ease; t.curve = null; return t; }
        public static T SetEase<T>(this T t, AnimationCurve animCurve) where T : Tween { t.curve = animCurve; return t; }
        public static T SetDelay<T>(this T t, float delay) where T : Tween { t.delay = delay; return t; }
        public static T SetUpdate<T>(this T t, bool isIndependentUpdate) where T : Tween { t.unscaled = isIndependentUpdate; return t; }
        public static T SetUpdate<T>(this T t, UpdateType updateType, bool isIndependentUpdate) where T : Tween { t.unscaled = isIndependentUpdate; return t; }
        public static T SetRecyclable<T>(this T t, bool recyclable) where T : Tween { return t; }
        public static T OnStart<T>(this T t, TweenCallback action) where T : Tween { t.onStart = action; return t; }
        public static T OnUpdate<T>(this T t, TweenCallback action) where T : Tween { t.onUpdate = action; return t; }

        public static Sequence Append(this Sequence s, Tween t) { s.Add(s.duration, t, null); return s; }
        public static Sequence Join(this Sequence s, Tween t) { float at = s.lastAt; s.Add(at, t, null); return s; }
        public static Sequence Insert(this Sequence s, float atPosition, Tween t) { s.Add(atPosition, t, null); return s; }
        public static Sequence AppendInterval(this Sequence s, float interval) { s.lastAt = s.duration; s.duration += interval; return s; }
        public static Sequence AppendCallback(this Sequence s, TweenCallback callback) { s.Add(s.duration, null, callback); return s; }
        public static Sequence InsertCallback(this Sequence s, float atPosition, TweenCallback callback) { s.Add(atPosition, null, callback); return s; }
    }

    // The controls (DOTween's TweenExtensions).
    public static class TweenExtensions
    {
        public static bool IsActive(this Tween t) { return t.active; }

        public static float Duration(this Tween t, bool includeLoops = true) { return t.duration; }

        public static T Pause<T>(this T t) where T : Tween { t.playing = false; return t; }

        public static T Play<T>(this T t) where T : Tween { t.playing = true; return t; }

        // Jumps to the end, applying the end values; withCallbacks also fires the callbacks passed in a sequence.
        public static void Complete(this Tween t, bool withCallbacks = false)
        {
            if (!t.active) return;
            t.GoTo(t.Total, withCallbacks);
        }

        // Stops the tween where it stands, or at its end when complete is true.
        public static void Kill(this Tween t, bool complete = false)
        {
            if (!t.active) return;
            if (complete) t.GoTo(t.Total, false);
            DOTween.Drop(t);
        }
    }
}
