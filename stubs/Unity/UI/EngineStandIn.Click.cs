// The engine stand-in's own entry (not a Unity API): clicks an object as a finger would, sending the
// pointer down, up and click events the way Unity's event system does (each to the nearest object,
// from the target up its parents, with an enabled handler). Button and Toggle answer the click.
using System;
using UnityEngine.EventSystems;

namespace UnityEngine
{
    public static partial class EngineStandIn
    {
        /// <summary>Clicks the active object at the path (root/child/child) or with the bare name;
        /// false if there is no such object or nothing on it or above it handles a pointer.</summary>
        public static bool Click(string path)
        {
            var target = GameObject.Find(path);
            if (target == null) return false;

            // A world object is seen through the main camera; a UI object through its canvas' camera
            // (none: an overlay canvas, whose positions are screen pixels).
            Camera camera;
            if (target.transform is RectTransform)
            {
                var canvas = target.GetComponentInParent<Canvas>();
                camera = canvas != null ? canvas.worldCamera : null;
            }
            else camera = Camera.main;
            var position = target.transform.position;
            var data = new PointerEventData(EventSystem.current)
            {
                position = camera != null ? (Vector2)camera.WorldToScreenPoint(position) : (Vector2)position,
                pressEventCamera = camera
            };

            // Pressing elsewhere than the selected object clears the selection, as Unity does.
            var system = EventSystem.current;
            if (system != null && HandlerObject<ISelectHandler>(target) != system.currentSelectedGameObject)
                system.SetSelectedGameObject(null);

            bool handled = Send<IPointerDownHandler>(target, h => h.OnPointerDown(data));
            handled |= Send<IPointerUpHandler>(target, h => h.OnPointerUp(data));
            handled |= Send<IPointerClickHandler>(target, h => h.OnPointerClick(data));
            return handled;
        }

        private static GameObject HandlerObject<T>(GameObject target) where T : class
        {
            for (var t = target.transform; t != null; t = t.parent)
                foreach (var handler in t.GetComponents<T>())
                    if (!(handler is Behaviour b) || b.isActiveAndEnabled) return t.gameObject;
            return null;
        }

        private static bool Send<T>(GameObject target, Action<T> send) where T : class
        {
            var go = HandlerObject<T>(target);
            if (go == null) return false;
            foreach (var handler in go.GetComponents<T>())
                if (!(handler is Behaviour b) || b.isActiveAndEnabled)
                {
                    // As Unity's event system: an exception in a handler is logged and the frame goes on.
                    try { send(handler); }
                    catch (Exception e) { Debug.LogException(e, handler as Object); }
                }
            return true;
        }
    }
}
