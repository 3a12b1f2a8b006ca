using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace CatCafe.Managers.UnityTaskManager
{
    /// <summary>
    /// A coroutine that runs without a MonoBehaviour of its own: the UnityTaskManager object, kept
    /// across scene loads, steps every task once a frame in the order of its list. Like
    /// StartCoroutine, a started task runs up to its first yield at once. Yielding null or a
    /// value waits a frame, yielding an IEnumerator runs it nested, and any other yield
    /// instruction (WaitForSeconds, AsyncOperation, a tween's wait) is waited on by the engine.
    /// </summary>
    public class Task
    {
        private readonly Stack<IEnumerator> _routines = new Stack<IEnumerator>();
        private Coroutine _engineWait;
        private bool _waitingOnEngine;

        /// <summary>
        /// True from the start until the routine ends or Stop is called.
        /// </summary>
        public bool Running { get; private set; }

        public Task(IEnumerator routine, bool autoStart = true) : this(routine, autoStart, false)
        {
        }

        protected Task(IEnumerator routine, bool autoStart, bool addToStartOfList)
        {
            _routines.Push(routine);
            if (autoStart)
            {
                Start(addToStartOfList);
            }
        }

        /// <summary>
        /// Starts the routine straight away. addToStartOfList puts the task at the head of the
        /// runner's list so it is stepped before the tasks already running in each later frame.
        /// </summary>
        public static Task Create(IEnumerator routine, bool addToStartOfList = false)
        {
            return new Task(routine, true, addToStartOfList);
        }

        public void Stop()
        {
            Running = false;
            if (_waitingOnEngine)
            {
                global::UnityTaskManager.Instance.StopCoroutine(_engineWait);
                _waitingOnEngine = false;
            }
            global::UnityTaskManager.Instance.Remove(this);
        }

        private void Start(bool addToStartOfList)
        {
            Running = true;
            Step();
            if (Running)
            {
                global::UnityTaskManager.Instance.Add(this, addToStartOfList);
            }
        }

        /// <summary>
        /// Runs the routine up to its next yield, unless the engine is still waiting on the last
        /// one.
        /// </summary>
        internal void Step()
        {
            while (Running && !_waitingOnEngine)
            {
                IEnumerator routine = _routines.Peek();
                bool hasMore;
                try
                {
                    hasMore = routine.MoveNext();
                }
                catch (Exception e)
                {
                    // As with a coroutine, an exception is logged and ends the task.
                    Debug.LogError(e.ToString());
                    Stop();
                    return;
                }

                if (!hasMore)
                {
                    _routines.Pop();
                    if (_routines.Count == 0)
                    {
                        Stop();
                        return;
                    }
                    // The outer routine carries on in the same frame.
                    continue;
                }

                object current = routine.Current;
                if (current is IEnumerator nested)
                {
                    _routines.Push(nested);
                    continue;
                }

                if (current != null && !current.GetType().IsValueType)
                {
                    _waitingOnEngine = true;
                    _engineWait = global::UnityTaskManager.Instance.StartCoroutine(WaitOnEngine(current));
                }
                return;
            }
        }

        private IEnumerator WaitOnEngine(object instruction)
        {
            yield return instruction;
            _waitingOnEngine = false;
        }
    }
}
