// The engine stand-in's own entry (not a Unity API): clicks an object as a finger would, sending the
// pointer down, up and click events the way Unity's event system does (each to the nearest object,
// from the target up its parents, with an enabled handler). Button and Toggle answer the click. A path names one of
// several siblings of the same name by its place among them: "Parent/Name[2]" is the second. A UI object that a
// canvas drawn in front covers is not reached: the finger lands on the cover.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.EventSystems;

namespace UnityEngine
{
    public static partial class EngineStandIn
    {
        /// <summary>Clicks the active object at the path (root/child/child) or with the bare name;
        /// false if there is no such object or nothing on it or above it handles a pointer.</summary>
        public static bool Click(string path)
        {
            var target = Find(path);
            if (target == null) return false;
            var data = PointerAt(target);
            target = Hit(target, data.position);

            // Pressing elsewhere than the selected object clears the selection, as Unity does.
            var system = EventSystem.current;
            if (system != null && HandlerObject<ISelectHandler>(target) != system.currentSelectedGameObject)
                system.SetSelectedGameObject(null);

            bool handled = Send<IPointerDownHandler>(target, h => h.OnPointerDown(data));
            handled |= Send<IPointerUpHandler>(target, h => h.OnPointerUp(data));
            handled |= Send<IPointerClickHandler>(target, h => h.OnPointerClick(data));
            return handled;
        }

        /// <summary>Whether what covers the object (a canvas drawn in front) would take a tap meant for it.</summary>
        public static bool Covered(GameObject target) => Hit(target, PointerAt(target).position) != target;

        /// <summary>The active object at the path (a "[n]" after a name picks the n-th sibling of that name), or with the bare name.</summary>
        public static GameObject Find(string path)
        {
            if (!path.Contains("[")) return GameObject.Find(path);
            Transform found = null;
            foreach (var part in path.Trim('/').Split('/'))
            {
                int open = part.LastIndexOf('[');
                string name = open > 0 && part.EndsWith("]") ? part.Substring(0, open) : part;
                int index = name != part && int.TryParse(part.Substring(open + 1, part.Length - open - 2), out var n) ? n : 1;
                var siblings = found == null
                    ? Engine.SceneObjects().Where(g => g.transform.parent == null).Select(g => g.transform)
                    : found.Cast<Transform>();
                found = siblings.Where(t => t.name == name).Skip(index - 1).FirstOrDefault();
                if (found == null) return null;
            }
            return found.gameObject.activeInHierarchy ? found.gameObject : null;
        }

        /// <summary>The path that Find takes back to this object, with "[n]" where siblings share its name.</summary>
        public static string PathOf(Transform transform)
        {
            var siblings = transform.parent != null
                ? transform.parent.Cast<Transform>()
                : Engine.SceneObjects().Where(g => g.transform.parent == null).Select(g => g.transform);
            var same = siblings.Where(t => t.name == transform.name).ToList();
            string name = same.Count > 1 ? transform.name + "[" + (same.IndexOf(transform) + 1) + "]" : transform.name;
            return transform.parent == null ? name : PathOf(transform.parent) + "/" + name;
        }

        /// <summary>
        /// A pointer on the object: a world object is seen through the main camera; a UI object through its canvas'
        /// camera (none: an overlay canvas, whose positions are screen pixels).
        /// </summary>
        private static PointerEventData PointerAt(GameObject target)
        {
            var camera = CameraOf(target);
            return new PointerEventData(EventSystem.current) { position = ScreenPoint(camera, target.transform.position), pressEventCamera = camera };
        }

        /// <summary>
        /// What the pointer on a UI object hits, as Unity's graphic raycaster: of the raycast targets under it the one
        /// drawn last, canvas by canvas in sort order. The views give no layout inside a canvas (their rectangles keep
        /// the defaults and lie on one another), so only a graphic on a canvas sorted in front of the object's covers it;
        /// a world object, only one on a canvas sorted in front of the rest.
        /// </summary>
        private static GameObject Hit(GameObject target, Vector2 point)
        {
            bool ui = target.transform is RectTransform;
            var front = ui ? Canvas.SortingCanvasOf(target) : null;
            if (ui && front == null) return target;
            var hit = target;
            foreach (UI.Graphic graphic in Engine.FindAll(typeof(UI.Graphic)))
            {
                var canvas = graphic.isActiveAndEnabled && graphic.raycastTarget ? Canvas.SortingCanvasOf(graphic.gameObject) : null;
                // A world object lies behind the canvases that the code sorts in front of the rest (the input blockers).
                bool inFront = canvas != null && (front != null ? canvas.SortsInFrontOf(front) : canvas.sortingOrder > 0);
                if (!inFront || !Contains(graphic.gameObject, point)) continue;
                hit = graphic.gameObject;
                front = canvas;
            }
            return hit;
        }

        private static Camera CameraOf(GameObject target)
        {
            if (!(target.transform is RectTransform)) return Camera.main;
            var canvas = target.GetComponentInParent<Canvas>();
            return canvas != null ? canvas.worldCamera : null;
        }

        private static Vector2 ScreenPoint(Camera camera, Vector3 position) => camera != null ? (Vector2)camera.WorldToScreenPoint(position) : (Vector2)position;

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
            Execute(go, send);
            return true;
        }

        /// <summary>While a frame's input is delivered, pointer events wait for the event system's turn in the frame.</summary>
        static List<Action> s_Dispatch;

        /// <summary>The event to the enabled handlers on this very object, as Unity's ExecuteEvents.Execute.</summary>
        private static void Execute<T>(GameObject go, Action<T> send) where T : class
        {
            if (s_Dispatch != null)
            {
                s_Dispatch.Add(() => Execute(go, send));
                return;
            }
            foreach (var handler in go.GetComponents<T>())
                if (!(handler is Behaviour b) || b.isActiveAndEnabled)
                {
                    // As Unity's event system: an exception in a handler is logged and the frame goes on.
                    try { send(handler); }
                    catch (Exception e) { Debug.LogException(e, handler as Object); }
                }
        }
    }
}
