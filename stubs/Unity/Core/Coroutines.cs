// Stand-in for Unity's coroutine scheduler and yield instructions: Coroutine, YieldInstruction, WaitForSeconds,
// WaitForEndOfFrame, CustomYieldInstruction, AsyncOperation; a nested IEnumerator runs inside its parent.
// Coroutines are stepped once a frame by the stand-in frame loop.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class YieldInstruction { }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float m_Seconds;
        public WaitForSeconds(float seconds) { m_Seconds = seconds; }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction { }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current => null;
        public bool MoveNext() => keepWaiting;
        public virtual void Reset() { }
    }

    public class AsyncOperation : YieldInstruction
    {
        internal bool m_IsDone;

        public bool isDone => m_IsDone;
        /// <summary>
        /// Only 0 or 1 in this stub; Unity's scene loads report fractions while loading.
        /// </summary>
        public float progress => m_IsDone ? 1f : 0f;

        internal void Finish() => m_IsDone = true;
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour m_Owner;
        internal IEnumerator m_Root;
        internal readonly Stack<IEnumerator> m_Stack = new Stack<IEnumerator>();
        internal object m_Wait;             // what the coroutine waits on
        internal int m_WaitFrame;           // frame of the yield
        internal float m_WaitUntilTime;     // for WaitForSeconds (scaled time)
        internal bool m_Done;

        internal Coroutine() { }
    }

    /// <summary>The stand-in's coroutine scheduler.</summary>
    internal static class Coroutines
    {
        static readonly List<Coroutine> s_All = new List<Coroutine>();

        internal static void Clear() => s_All.Clear();

        internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine)
        {
            var c = new Coroutine { m_Owner = owner, m_Root = routine };
            c.m_Stack.Push(routine);
            s_All.Add(c);
            Advance(c);
            return c;
        }

        internal static void Stop(MonoBehaviour owner, Predicate<Coroutine> match)
        {
            foreach (var c in s_All.ToArray())
                if (ReferenceEquals(c.m_Owner, owner) && match(c)) Finish(c);
        }

        static void Finish(Coroutine c)
        {
            c.m_Done = true;
            c.m_Stack.Clear();
            s_All.Remove(c);
        }

        /// <summary>Runs the coroutine until its next yield and records what it waits on.</summary>
        static void Advance(Coroutine c)
        {
            while (!c.m_Done)
            {
                if (c.m_Stack.Count == 0) { Finish(c); return; }
                var top = c.m_Stack.Peek();
                bool moved;
                try { moved = top.MoveNext(); }
                catch (Exception e) { Finish(c); Debug.LogException(e, c.m_Owner); return; }
                if (c.m_Done) return;
                if (!moved) { c.m_Stack.Pop(); continue; }
                var y = top.Current;
                if (y is IEnumerator nested && !(y is CustomYieldInstruction)) { c.m_Stack.Push(nested); continue; }
                c.m_Wait = y;
                c.m_WaitFrame = Time.frameCount;
                if (y is WaitForSeconds w) c.m_WaitUntilTime = Time.time + w.m_Seconds;
                return;
            }
        }

        static bool Ready(Coroutine c, bool endOfFrame)
        {
            var w = c.m_Wait;
            if (w is WaitForEndOfFrame) return endOfFrame;
            if (endOfFrame) return false;
            if (Time.frameCount <= c.m_WaitFrame) return false;
            switch (w)
            {
                case null: return true;
                case WaitForSeconds _: return Time.time >= c.m_WaitUntilTime;
                case CustomYieldInstruction cy: return !cy.keepWaiting;
                case Coroutine other: return other.m_Done;
                case AsyncOperation op: return op.isDone;
                default: return true;
            }
        }

        /// <summary>Steps every coroutine whose wait is over (the after-Update pass, or the end-of-frame pass).</summary>
        internal static void Step(bool endOfFrame)
        {
            foreach (var c in s_All.ToArray())
            {
                if (c.m_Done) continue;
                if (c.m_Owner == null || c.m_Owner.m_GameObject == null || !c.m_Owner.m_GameObject.activeInHierarchy) { Finish(c); continue; }
                bool ready;
                try { ready = Ready(c, endOfFrame); }
                catch (Exception e) { Finish(c); Debug.LogException(e, c.m_Owner); continue; }
                if (ready) Advance(c);
            }
        }
    }
}
