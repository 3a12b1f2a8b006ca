// The engine stand-in's own entry (not a Unity API): runs frames on the simulated clock, delivers input inside them,
// registers scene builders (scene files do not exist headless) and resets the whole engine state between tests.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static partial class EngineStandIn
    {
        /// <summary>Seconds of simulated time one frame advances (default 1/30 s).</summary>
        public static float FrameStep { get; set; } = 1f / 30f;

        /// <summary>Set by Application.Quit; the host stops running frames.</summary>
        public static bool QuitRequested { get; internal set; }

        /// <summary>Raised once every frame after all Update calls (and coroutines) and before LateUpdate. Survives Reset.</summary>
        public static event Action FrameTick;

        static readonly List<KeyValuePair<AsyncOperation, Action>> s_NextFrame = new List<KeyValuePair<AsyncOperation, Action>>();
        static readonly Queue<IEnumerator> s_Input = new Queue<IEnumerator>();

        /// <summary>
        /// Queues input (a tap, a drag, a key): one step of it runs in each frame before Update, as Unity reads the
        /// device, and the pointer events it sends reach their handlers before the frame's other Updates, as the event
        /// system's own Update; so what it starts (scene loads, destruction) follows the frame's order. The next input
        /// starts when this one ends.
        /// </summary>
        public static void Deliver(IEnumerator steps) => s_Input.Enqueue(steps);

        /// <summary>The key goes down in this frame (call it from delivered input): Input.GetKeyDown sees it for this frame.</summary>
        public static void Press(KeyCode key) => Input.PressKey(key);

        /// <summary>The app goes to the background (true) or comes back: OnApplicationPause to every behaviour.</summary>
        public static void Pause(bool paused) => Engine.Broadcast("OnApplicationPause", paused);

        /// <summary>Registers the builder of a scene; registration order is the build index.</summary>
        public static void RegisterScene(string name, Action builder)
        {
            var list = SceneManager.s_Builders;
            int i = list.FindIndex(b => b.Key == name);
            if (i >= 0) list[i] = new KeyValuePair<string, Action>(name, builder);
            else list.Add(new KeyValuePair<string, Action>(name, builder));
        }

        /// <summary>Runs one frame: Start, FixedUpdate, physics, Update, coroutines, FrameTick, LateUpdate, canvases before rendering, end-of-frame coroutines, destruction, scene loads.</summary>
        public static void RunFrame()
        {
            if (Engine.s_InFrame) throw new InvalidOperationException("RunFrame called from inside a frame.");
            Engine.s_InFrame = true;
            try
            {
                Time.Advance(FrameStep);
                var due = s_NextFrame.ToArray();
                s_NextFrame.Clear();
                foreach (var kv in due)
                {
                    kv.Value();
                    kv.Key.Finish();
                }
                Engine.QueueTimedDestroys();
                Engine.RunStarts();
                Input.NextFrame();
                s_Dispatch = new List<Action>();
                StepInput();
                var dispatch = s_Dispatch;
                s_Dispatch = null;
                Engine.RunMessage("FixedUpdate");
                Physics2D.Simulate(Time.deltaTime);
                Physics2D.SendTriggerMessages();
                // The event system's Update comes first: the pointer events of this frame's input reach their handlers.
                foreach (var send in dispatch) send();
                Engine.RunMessage("Update");
                Coroutines.Step(false);
                FrameTick?.Invoke();
                Engine.RunMessage("LateUpdate");
                Canvas.PlaceInFrontOfCameras();
                Coroutines.Step(true);
                Engine.ProcessDestroyQueue();
            }
            finally { Engine.s_InFrame = false; }
            SceneManager.RunPending();
        }

        static void StepInput()
        {
            if (s_Input.Count == 0) return;
            bool more;
            try { more = s_Input.Peek().MoveNext(); }
            catch (Exception e) { Debug.LogException(e); more = false; }
            if (!more) s_Input.Dequeue();
        }

        public static void RunFrames(int n) { for (int i = 0; i < n && !QuitRequested; i++) RunFrame(); }

        public static void RunSeconds(float seconds)
        {
            var end = Time.unscaledTime + seconds;
            while (Time.unscaledTime < end - 1e-4f && !QuitRequested) RunFrame();
        }

        /// <summary>Destroys every object (DontDestroyOnLoad ones too) and clears scenes, coroutines, tweens, time, callbacks and the PlayerPrefs cache.</summary>
        public static void Reset()
        {
            foreach (var go in Engine.SceneObjects())
                if (go.transform.parent == null) { try { Engine.DestroyNow(go); } catch (Exception e) { Console.WriteLine(e); } }
            Engine.ClearAll();
            Coroutines.Clear();
            DG.Tweening.TweenManager.Clear();
            s_NextFrame.Clear();
            s_Input.Clear();
            Input.Reset();
            SceneManager.ResetState();
            Application.ResetCallbacks();
            Time.Reset();
            PlayerPrefs.ClearCache();
            SystemInfo.Reset();
            Resources.ClearCache();
            Physics2D.Reset();
            QuitRequested = false;
        }

        internal static void QueueNextFrame(AsyncOperation op, Action action) => s_NextFrame.Add(new KeyValuePair<AsyncOperation, Action>(op, action));
    }
}
