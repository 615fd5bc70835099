// Stand-in for DOTween (DG.Tweening): tweens run on the engine's frames, driven by one hidden runner object.
using System;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening.Core;

namespace DG.Tweening
{
    public delegate void TweenCallback();

    public enum Ease { Unset, Linear, OutQuad, OutExpo }

    public enum LogBehaviour { Default, Verbose, ErrorsOnly }

    public enum UpdateType { Normal }

    public static class DOTween
    {
        static DOTweenComponent runner;

        // Tweens that the runner moves each frame (nested tweens belong to their sequence instead).
        // They live with the runner: when it is destroyed (a new boot), they all go with it.
        static List<Tween> Tweens
        {
            get
            {
                if (runner == null)
                {
                    var go = new GameObject("[DOTween]");
                    go.hideFlags = HideFlags.HideInHierarchy;
                    UnityEngine.Object.DontDestroyOnLoad(go);
                    runner = go.AddComponent<DOTweenComponent>();
                }
                return runner.tweens;
            }
        }

        // The running tweens, without making a runner when there is none.
        static Tween[] Running { get { return runner == null ? new Tween[0] : runner.tweens.ToArray(); } }

        public static void Init(bool recycleAllByDefault, bool useSafeMode, LogBehaviour logBehaviour) { }

        public static void SetTweensCapacity(int tweenersCapacity, int sequencesCapacity) { }

        public static Sequence Sequence()
        {
            var s = new Sequence();
            Tweens.Add(s);
            return s;
        }

        public static Tweener To(DOGetter<float> getter, DOSetter<float> setter, float endValue, float duration)
        {
            var t = new Tweener { getter = getter, setter = setter, endValue = endValue, duration = duration };
            Tweens.Add(t);
            return t;
        }

        // A "virtual" tween: from a given start value, nothing is read.
        public static Tweener To(DOSetter<float> setter, float startValue, float endValue, float duration)
        {
            var t = new Tweener { setter = setter, startValue = startValue, endValue = endValue, duration = duration };
            Tweens.Add(t);
            return t;
        }

        // Kills every running tween whose id or target is targetOrId; returns how many.
        public static int Kill(object targetOrId, bool complete = false)
        {
            int n = 0;
            foreach (var t in Running)
                if (t.active && (Equals(targetOrId, t.id) || Equals(targetOrId, t.target)))
                {
                    t.Kill(complete);
                    n++;
                }
            return n;
        }

        public static int CompleteAll(bool withCallbacks = false)
        {
            int n = 0;
            foreach (var t in Running)
                if (t.active)
                {
                    t.Complete(withCallbacks);
                    n++;
                }
            return n;
        }

        public static void Clear(bool destroy = false)
        {
            foreach (var t in Running) Drop(t);
        }

        // Ends a tween where it stands (and its nested tweens).
        internal static void Drop(Tween t)
        {
            t.active = false;
            if (t.parent == null && !ReferenceEquals(runner, null)) runner.tweens.Remove(t);
            var s = t as Sequence;
            if (s != null) foreach (var item in s.items) if (item.tween != null) Drop(item.tween);
        }

        // A tween put in a sequence is moved by the sequence, no more by the runner.
        internal static void Adopt(Sequence s, Tween t)
        {
            if (!ReferenceEquals(runner, null)) runner.tweens.Remove(t);
            t.parent = s;
        }

        internal static void Update(DOTweenComponent c)
        {
            // Tweens created during this pass start on the next frame.
            foreach (var t in c.tweens.ToArray())
            {
                if (!t.active || !t.playing || t.parent != null) continue;
                if (t.target is UnityEngine.Object o && o == null) { Drop(t); continue; } // destroyed target: quietly
                try
                {
                    t.GoTo(t.elapsed + (t.unscaled ? Time.unscaledDeltaTime : Time.deltaTime), true);
                }
                catch (Exception e)
                {
                    // As DOTween's safe mode: the failing tween is killed, the others go on; the engine logs the error.
                    Drop(t);
                    Engine.Report(e);
                }
            }
        }

        internal static void RunnerDestroyed(DOTweenComponent c)
        {
            foreach (var t in c.tweens.ToArray()) Drop(t);
            if (ReferenceEquals(runner, c)) runner = null;
        }
    }
}

namespace DG.Tweening.Core
{
    public delegate T DOGetter<out T>();
    public delegate void DOSetter<in T>(T pNewValue);

    // The hidden object that moves every tween once a frame.
    public class DOTweenComponent : MonoBehaviour
    {
        internal readonly List<Tween> tweens = new List<Tween>();

        void Update() { DOTween.Update(this); }

        void OnDestroy() { DOTween.RunnerDestroyed(this); }
    }
}

namespace DG.Tweening.Core.Easing
{
    public static class EaseManager
    {
        // t: the share of the duration gone (0..1); returns the share of the way done.
        public static float Evaluate(Ease ease, float t)
        {
            switch (ease)
            {
                case Ease.Linear: return t;
                case Ease.OutExpo: return t >= 1f ? 1f : 1f - (float)Math.Pow(2, -10 * t);
                default: return -t * (t - 2f); // OutQuad, DOTween's default ease
            }
        }
    }
}

namespace DG.Tweening.Plugins.Options
{
    // Only named by a using line in src/DemoBehaviour.cs; the namespace needs a type to exist.
    public struct NoOptions { }
}
