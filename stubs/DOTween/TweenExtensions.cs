// Replacement for DOTween's TweenExtensions and TweenSettingsExtensions (DG.Tweening): control
// (Kill, Play, WaitForCompletion), settings (ease, delay, loops, callbacks) and building sequences.
// Part of the DOTween replacement; only what the game calls.
using UnityEngine;

namespace DG.Tweening
{
    public static class TweenExtensions
    {
        public static void Kill(this Tween t, bool complete = false)
        {
            if (t == null || !t.active) return;
            if (complete) t.Complete();
            t.DoKill();
        }

        public static T Play<T>(this T t) where T : Tween
        {
            if (t != null && t.active) t.isPlaying = true;
            return t;
        }

        /// <summary>For coroutines: waits until the tween completes or is killed.</summary>
        public static CustomYieldInstruction WaitForCompletion(this Tween t)
        {
            // Here this gives a CustomYieldInstruction, checked once a frame, whereas DOTween's
            // WaitForCompletion gives a YieldInstruction; both wait until the tween completes or
            // is killed.
            return new WaitForTween(t, float.PositiveInfinity);
        }

        /// <summary>For coroutines: waits until the tween has played <paramref name="position"/> seconds (loops
        /// included, delay not), completes or is killed.</summary>
        public static CustomYieldInstruction WaitForPosition(this Tween t, float position)
        {
            return new WaitForTween(t, position);
        }

        sealed class WaitForTween : CustomYieldInstruction
        {
            readonly Tween _t;
            readonly float _position;

            public WaitForTween(Tween t, float position)
            {
                _t = t;
                _position = position;
            }

            public override bool keepWaiting => _t != null && _t.active && !_t.isComplete && _t.position < _position;
        }
    }

    public static class TweenSettingsExtensions
    {
        public static T SetTarget<T>(this T t, object target) where T : Tween
        {
            if (t != null && t.active) t.target = target;
            return t;
        }

        public static T SetEase<T>(this T t, Ease ease) where T : Tween
        {
            if (t != null && t.active) t.easeType = ease;
            return t;
        }

        public static T SetEase<T>(this T t, Ease ease, float overshoot) where T : Tween
        {
            if (t != null && t.active)
            {
                t.easeType = ease;
                t.easeOvershoot = overshoot;
            }
            return t;
        }

        public static T SetDelay<T>(this T t, float delay) where T : Tween
        {
            if (t != null && t.active && t.sequenceParent == null) t.delay = delay;
            return t;
        }

        public static T SetLoops<T>(this T t, int loops) where T : Tween
        {
            if (t != null && t.active && !t.startupDone) t.loops = loops == 0 ? 1 : loops;
            return t;
        }

        public static T SetLoops<T>(this T t, int loops, LoopType loopType) where T : Tween
        {
            if (t != null && t.active && !t.startupDone)
            {
                t.loops = loops == 0 ? 1 : loops;
                t.loopType = loopType;
            }
            return t;
        }

        public static T OnStart<T>(this T t, TweenCallback action) where T : Tween
        {
            if (t != null && t.active) t.onStart = action;
            return t;
        }

        public static T OnUpdate<T>(this T t, TweenCallback action) where T : Tween
        {
            if (t != null && t.active) t.onUpdate = action;
            return t;
        }

        public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween
        {
            if (t != null && t.active) t.onComplete = action;
            return t;
        }

        public static Sequence Append(this Sequence s, Tween t)
        {
            if (s != null && s.active && !s.startupDone) s.Insert(s.duration, t);
            return s;
        }

        public static Sequence Join(this Sequence s, Tween t)
        {
            if (s != null && s.active && !s.startupDone) s.Insert(s.lastInsertTime, t);
            return s;
        }

        public static Sequence Insert(this Sequence s, float atPosition, Tween t)
        {
            if (s != null && s.active && !s.startupDone) s.Insert(atPosition, t);
            return s;
        }

        public static Sequence AppendInterval(this Sequence s, float interval)
        {
            if (s != null && s.active && !s.startupDone)
            {
                s.lastInsertTime = s.duration;
                s.duration += interval;
            }
            return s;
        }

        public static Sequence AppendCallback(this Sequence s, TweenCallback callback)
        {
            if (s != null && s.active && !s.startupDone) s.InsertCallback(s.duration, callback);
            return s;
        }
    }
}
