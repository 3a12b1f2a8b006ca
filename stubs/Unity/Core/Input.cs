// Stand-in for UnityEngine.Input and KeyCode: no device is attached headless; the one pointer and the keys are what the
// stand-in's input (EngineStandIn.Deliver: the host's console, drags) sets for the frame, and a press or release is
// seen for the one frame in which it happens, as in Unity.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum KeyCode { None = 0, Escape = 27, Mouse0 = 323, Mouse1 = 324, Mouse2 = 325 }

    public static class Input
    {
        static Vector3 s_Position;
        static bool s_Held, s_HeldBefore;
        static readonly HashSet<KeyCode> s_Down = new HashSet<KeyCode>();

        public static Vector3 mousePosition => s_Position;
        public static bool multiTouchEnabled { get; set; } = true;
        public static bool GetKeyDown(KeyCode key) => key == KeyCode.Mouse0 ? s_Held && !s_HeldBefore : s_Down.Contains(key);
        public static bool GetKeyUp(KeyCode key) => key == KeyCode.Mouse0 && GetMouseButtonUp(0);
        public static bool GetMouseButton(int button) => button == 0 && s_Held;
        public static bool GetMouseButtonDown(int button) => button == 0 && s_Held && !s_HeldBefore;
        public static bool GetMouseButtonUp(int button) => button == 0 && !s_Held && s_HeldBefore;

        /// <summary>A new frame: what was pressed or released in the last one is no longer new.</summary>
        internal static void NextFrame()
        {
            s_HeldBefore = s_Held;
            s_Down.Clear();
        }

        internal static void SetPointer(Vector2 position, bool held)
        {
            s_Position = position;
            s_Held = held;
        }

        internal static void PressKey(KeyCode key) => s_Down.Add(key);

        internal static void Reset()
        {
            s_Position = Vector3.zero;
            s_Held = s_HeldBefore = false;
            s_Down.Clear();
        }
    }
}
