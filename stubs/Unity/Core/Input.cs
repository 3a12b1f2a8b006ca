// Stand-in for UnityEngine.Input and KeyCode: no input device is attached headless, so no keys or buttons are ever down.
namespace UnityEngine
{
    public enum KeyCode { None = 0, Escape = 27, Mouse0 = 323, Mouse1 = 324, Mouse2 = 325 }

    public static class Input
    {
        public static Vector3 mousePosition => Vector3.zero;
        public static bool multiTouchEnabled { get; set; } = true;
        public static bool GetKeyDown(KeyCode key) => false;
        public static bool GetKeyUp(KeyCode key) => false;
        public static bool GetMouseButton(int button) => false;
        public static bool GetMouseButtonUp(int button) => false;
    }
}
