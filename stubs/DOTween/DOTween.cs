// Replacement for DOTween (DG.Tweening): the static entry, the enums and delegates the game uses, and
// the manager that steps every playing tween once a frame on the engine stand-in's frame loop.
// Written from how the game calls it; a small working replacement, not the DOTween library.
using System;
using System.Collections.Generic;
using DG.Tweening.Core;
using UnityEngine;

namespace DG.Tweening
{
    public delegate void TweenCallback();

    public enum LoopType { Restart, Yoyo }

    public enum RotateMode { Fast }

    public enum Ease
    {
        Linear, InSine, OutSine, InOutSine, InQuad, OutQuad, InOutQuad, InCubic, OutCubic, InQuart, OutQuart,
        InQuint, OutQuint, InExpo, OutExpo, InCirc, OutCirc, InBack, OutBack, InOutBack, OutElastic, OutBounce
    }

    public static class DOTween
    {
        public static Sequence Sequence()
        {
            var s = new Sequence();
            TweenManager.Add(s);
            return s;
        }

        public static Tweener To(DOGetter<float> getter, DOSetter<float> setter, float endValue, float duration)
        {
            return TweenManager.Add(new ValueTweener<float>(null, () => getter(), v => setter(v), endValue, duration,
                (a, b, t) => a + (b - a) * t));
        }

        public static Tweener To(DOGetter<long> getter, DOSetter<long> setter, long endValue, float duration)
        {
            return TweenManager.Add(new ValueTweener<long>(null, () => getter(), v => setter(v), endValue, duration,
                (a, b, t) => (long)Math.Round(a + (b - a) * (double)t)));
        }
    }

    /// <summary>Holds the tweens not inside a sequence, in creation order, and steps them each frame.</summary>
    internal static class TweenManager
    {
        static readonly List<Tween> Active = new List<Tween>();

        static TweenManager()
        {
            EngineStandIn.FrameTick += Tick;
        }

        internal static T Add<T>(T t) where T : Tween
        {
            Active.Add(t);
            return t;
        }

        internal static void Remove(Tween t)
        {
            Active.Remove(t);
        }

        /// <summary>Forgets every tween (the engine stand-in's reset).</summary>
        internal static void Clear()
        {
            Active.Clear();
        }

        static void Tick()
        {
            float dt = Time.deltaTime;
            foreach (var t in Active.ToArray())
            {
                if (!t.active) continue;
                // As DOTween's safe mode: a tween whose target was destroyed is killed, not run, and
                // so is one whose target or field turns out missing (any exception of its getter, setter or callbacks).
                if (t.TargetGone) { t.DoKill(); continue; }
                try { t.Step(dt); }
                catch (Exception e) { Debug.LogWarning("DOTween safe mode: target or field is missing/null, tween killed: " + e.Message); t.DoKill(); }
            }
        }

        internal static int ForTarget(object target, Action<Tween> action)
        {
            int n = 0;
            foreach (var t in Active.ToArray())
            {
                if (t.active && t.target != null && ReferenceEquals(t.target, target))
                {
                    action(t);
                    n++;
                }
            }
            return n;
        }
    }
}

namespace DG.Tweening.Core
{
    public delegate T DOGetter<out T>();

    public delegate void DOSetter<in T>(T pNewValue);
}

namespace DG.Tweening.Plugins.Options
{
    /// <summary>Stands in for DOTween's colour tween options; the replacement needs none.</summary>
    public struct ColorOptions
    {
    }
}
