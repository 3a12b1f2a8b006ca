// The engine stand-in's own entry (not a Unity API): drags as a finger would and types into an input field. A drag
// presses the object (or what covers it, as a tap does), begins dragging the nearest object above it with a drag
// handler (pointerDrag, which a handler may hand over), moves in steps over several frames sending OnDrag, then lifts:
// pointer up, end drag. On the way the objects under the pointer hear pointer enter and exit, and Input's pointer
// follows the finger.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace UnityEngine
{
    public static partial class EngineStandIn
    {
        const int StepsPerDrag = 10;

        /// <summary>
        /// A drag from the object at the path to another object's path or by a screen offset "dx,dy", one step a frame
        /// (give it to Deliver); several of them joined by ';' are passed through in turn. Null if there is no object
        /// at a path.
        /// </summary>
        public static IEnumerator Drag(string path, string to)
        {
            var target = Find(path);
            if (target == null) return null;
            var data = PointerAt(target);
            target = Hit(target, data.position);
            var points = new List<Vector2>();
            foreach (var point in to.Split(';'))
            {
                var parts = point.Split(',');
                if (parts.Length == 2 && float.TryParse(parts[0], NumberStyles.Float, CultureInfo.InvariantCulture, out var dx)
                    && float.TryParse(parts[1], NumberStyles.Float, CultureInfo.InvariantCulture, out var dy))
                {
                    points.Add(data.position + new Vector2(dx, dy));
                    continue;
                }
                var end = Find(point);
                if (end == null) return null;
                points.Add(ScreenPoint(CameraOf(end), end.transform.position));
            }
            return DragSteps(target, data, points);
        }

        private static IEnumerator DragSteps(GameObject target, PointerEventData data, List<Vector2> points)
        {
            var start = data.position;
            var end = points[points.Count - 1];
            var hovered = new List<GameObject>();
            Input.SetPointer(start, true);
            Hover(data, hovered);
            Send<IPointerDownHandler>(target, h => h.OnPointerDown(data));
            data.pointerDrag = HandlerObject<IDragHandler>(target);
            for (int i = 1; i <= StepsPerDrag * points.Count; i++)
            {
                yield return null;
                int leg = (i - 1) / StepsPerDrag;
                data.position = Vector2.Lerp(leg == 0 ? start : points[leg - 1], points[leg], (float)(i - leg * StepsPerDrag) / StepsPerDrag);
                Input.SetPointer(data.position, true);
                Hover(data, hovered);
                if (data.pointerDrag == null) continue;
                if (!data.dragging)
                {
                    data.dragging = true;
                    Execute<IBeginDragHandler>(data.pointerDrag, h => h.OnBeginDrag(data));
                }
                Execute<IDragHandler>(data.pointerDrag, h => h.OnDrag(data));
            }
            yield return null;
            Input.SetPointer(end, false);
            Send<IPointerUpHandler>(target, h => h.OnPointerUp(data));
            if (data.dragging) Execute<IEndDragHandler>(data.pointerDrag, h => h.OnEndDrag(data));
            data.dragging = false;
            // A finger lifted is over nothing any more.
            foreach (var go in hovered.Where(g => g != null)) Execute<IPointerExitHandler>(go, h => h.OnPointerExit(data));
        }

        /// <summary>Pointer exit to what is no longer under the pointer, enter to what now is (rectangles on screen).</summary>
        private static void Hover(PointerEventData data, List<GameObject> hovered)
        {
            var under = Engine.FindAll(typeof(IPointerEnterHandler)).Concat(Engine.FindAll(typeof(IPointerExitHandler)))
                .Cast<Component>().Select(c => c.gameObject).Distinct().Where(g => Contains(g, data.position)).ToList();
            foreach (var go in hovered.Except(under).ToList())
            {
                hovered.Remove(go);
                if (go != null) Execute<IPointerExitHandler>(go, h => h.OnPointerExit(data));
            }
            foreach (var go in under.Except(hovered).ToList())
            {
                hovered.Add(go);
                Execute<IPointerEnterHandler>(go, h => h.OnPointerEnter(data));
            }
        }

        /// <summary>Whether the screen point lies on the object's rectangle.</summary>
        private static bool Contains(GameObject go, Vector2 point)
        {
            if (!(go.transform is RectTransform rect)) return false;
            var corners = new Vector3[4];
            rect.GetWorldCorners(corners);
            var camera = CameraOf(go);
            Vector2 min = ScreenPoint(camera, corners[0]), max = ScreenPoint(camera, corners[2]);
            return point.x >= Mathf.Min(min.x, max.x) && point.x <= Mathf.Max(min.x, max.x)
                && point.y >= Mathf.Min(min.y, max.y) && point.y <= Mathf.Max(min.y, max.y);
        }

        /// <summary>Fills the input field at the path with the text and ends its edit; false if there is none.</summary>
        public static bool Type(string path, string text)
        {
            var field = Find(path)?.GetComponent<InputField>();
            if (field == null || !field.IsInteractable()) return false;
            field.text = text;
            field.onEndEdit.Invoke(text);
            return true;
        }
    }
}
