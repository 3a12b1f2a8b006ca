// Replacement for DOTween's Tween, Tweener and Sequence (DG.Tweening): a tween moves its value over
// its duration as frames pass, with ease, delay and loops, and fires OnStart, OnUpdate and OnComplete in
// that order. Part of the DOTween replacement; not the DOTween library.
using System;
using System.Collections.Generic;

namespace DG.Tweening
{
    public abstract class Tween
    {
        public TweenCallback onComplete;
        internal TweenCallback onStart, onUpdate;

        internal object target;
        internal float duration, delay, elapsedDelay;
        internal int loops = 1;
        internal LoopType loopType = LoopType.Restart;
        internal Ease easeType = Ease.OutQuad;
        internal float easeOvershoot = 1.70158f;
        internal bool autoKill = true, isPlaying = true, active = true;
        internal bool isComplete, startupDone, playedOnce;
        internal Sequence sequenceParent;
        internal float position;
        internal int completedLoops;

        internal float FullDuration => duration <= 0 ? 0 : loops < 0 ? float.PositiveInfinity : duration * loops;

        internal bool TargetGone => target is UnityEngine.Object o && o == null;

        /// <summary>Reads the start values, once, when the tween first plays (after its delay).</summary>
        internal abstract void Startup();

        /// <summary>Applies the state at <paramref name="pos"/> (0..duration) of loop number <paramref name="loop"/>.</summary>
        internal abstract void Apply(float pos, int loop);

        internal virtual void OnLoopRestart()
        {
        }

        internal void Step(float dt)
        {
            if (!isPlaying || isComplete) return;
            if (elapsedDelay < delay)
            {
                elapsedDelay += dt;
                if (elapsedDelay < delay) return;
                dt = elapsedDelay - delay;
                elapsedDelay = delay;
            }
            GoTo(position + dt);
        }

        /// <summary>Moves to <paramref name="to"/> seconds after the delay, across loops, firing callbacks.</summary>
        internal void GoTo(float to)
        {
            if (!active || isComplete) return;
            if (!startupDone)
            {
                startupDone = true;
                Startup();
            }
            if (!playedOnce)
            {
                playedOnce = true;
                onStart?.Invoke();
                if (!active) return;
            }
            float full = FullDuration;
            bool done = to >= full;
            if (done) to = full;
            int loopsReached = done ? Math.Max(loops, 1) : (int)(to / duration);
            while (completedLoops < loopsReached)
            {
                Apply(duration, completedLoops);
                if (!active) return;
                completedLoops++;
                if (completedLoops < loopsReached || !done) OnLoopRestart();
            }
            position = to;
            if (!done) Apply(to - completedLoops * duration, completedLoops);
            if (!active) return;
            onUpdate?.Invoke();
            if (!done || !active) return;
            isComplete = true;
            onComplete?.Invoke();
            if (autoKill && sequenceParent == null) DoKill();
        }

        internal void Complete()
        {
            if (!active || loops < 0 || sequenceParent != null) return;
            elapsedDelay = delay;
            GoTo(FullDuration);
        }

        /// <summary>Puts the tween back to its start, as a sequence does to its parts when it loops.</summary>
        internal void Rewind()
        {
            if (startupDone) Apply(0, 0);
            position = 0;
            completedLoops = 0;
            isComplete = false;
        }

        internal virtual void DoKill()
        {
            if (!active) return;
            active = false;
            isPlaying = false;
            TweenManager.Remove(this);
        }
    }

    public abstract class Tweener : Tween
    {
        /// <summary>The eased 0..1 progress at a position of a loop (Yoyo loops run backwards every other loop).</summary>
        internal float Eased(float pos, int loop)
        {
            if (loopType == LoopType.Yoyo && loop % 2 == 1) pos = duration - pos;
            float t = duration > 0 ? pos / duration : 1f;
            return EaseManager.Evaluate(easeType, t, easeOvershoot);
        }
    }

    /// <summary>A tweener over one value read and written through a getter and a setter.</summary>
    internal sealed class ValueTweener<T> : Tweener
    {
        readonly Func<T> _getter;
        readonly Action<T> _setter;
        readonly Func<T, T, float, T> _lerp;
        readonly Func<T, T> _endFromStart;
        T _start, _end;

        internal ValueTweener(object target, Func<T> getter, Action<T> setter, T end, float duration,
            Func<T, T, float, T> lerp, Func<T, T> endFromStart = null)
        {
            this.target = target;
            this.duration = duration;
            _getter = getter;
            _setter = setter;
            _end = end;
            _lerp = lerp;
            _endFromStart = endFromStart;
        }

        internal override void Startup()
        {
            _start = _getter();
            if (_endFromStart != null) _end = _endFromStart(_start);
        }

        internal override void Apply(float pos, int loop)
        {
            _setter(_lerp(_start, _end, Eased(pos, loop)));
        }
    }

    public sealed class Sequence : Tween
    {
        sealed class Part
        {
            public float at;
            public Tween tween;
            public TweenCallback callback;
            public bool fired;
        }

        readonly List<Part> _parts = new List<Part>();
        internal float lastInsertTime;

        internal Sequence()
        {
            easeType = Ease.Linear;
        }

        internal void Insert(float at, Tween t)
        {
            if (t == null || !t.active) return;
            TweenManager.Remove(t);
            t.sequenceParent = this;
            t.autoKill = false;
            t.delay = t.elapsedDelay = 0;
            if (t.loops < 0) t.loops = 1;
            lastInsertTime = at;
            Add(new Part { at = at, tween = t });
            duration = Math.Max(duration, at + t.FullDuration);
        }

        internal void InsertCallback(float at, TweenCallback callback)
        {
            lastInsertTime = at;
            Add(new Part { at = at, callback = callback });
            duration = Math.Max(duration, at);
        }

        void Add(Part p)
        {
            int i = _parts.Count;
            while (i > 0 && _parts[i - 1].at > p.at) i--;
            _parts.Insert(i, p);
        }

        internal override void Startup()
        {
        }

        /// <summary>
        /// The loop number is not used, so a sequence given Yoyo loops plays forward on every loop,
        /// whereas DOTween plays it backwards on every other loop.
        /// </summary>
        internal override void Apply(float pos, int loop)
        {
            if (easeType != Ease.Linear && duration > 0)
                pos = duration * Math.Clamp(EaseManager.Evaluate(easeType, pos / duration, easeOvershoot), 0f, 1f);
            foreach (var p in _parts.ToArray())
            {
                if (!active) return;
                if (pos < p.at) continue;
                if (p.callback != null)
                {
                    if (p.fired) continue;
                    p.fired = true;
                    p.callback();
                }
                else if (!p.tween.isComplete && p.tween.active)
                {
                    if (p.tween.TargetGone) p.tween.isComplete = true;
                    else p.tween.GoTo(pos - p.at);
                }
            }
        }

        internal override void OnLoopRestart()
        {
            for (int i = _parts.Count - 1; i >= 0; i--)
            {
                var p = _parts[i];
                if (p.callback != null) p.fired = false;
                else if (!p.tween.TargetGone) p.tween.Rewind();
            }
        }

        internal override void DoKill()
        {
            if (!active) return;
            base.DoKill();
            foreach (var p in _parts)
                if (p.tween != null) p.tween.DoKill();
        }
    }
}
