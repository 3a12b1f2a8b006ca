// Stand-in for UnityEngine.Canvas and RectTransformUtility: the canvas keeps what the code sets and gives the order
// canvases are drawn in; a root canvas in camera space (Screen Space - Camera, with its camera) stands in front of that
// camera, as Unity places it before each render; RectTransformUtility computes from the rectangles' transforms and the
// camera as Unity's does.
namespace UnityEngine
{
    public enum RenderMode { ScreenSpaceOverlay, ScreenSpaceCamera, WorldSpace }

    public class Canvas : Behaviour
    {
        public RenderMode renderMode { get; set; }
        public Camera worldCamera { get; set; }
        public float scaleFactor { get; set; } = 1f;
        public int sortingOrder { get; set; }
        public string sortingLayerName { get; set; } = "Default";

        /// <summary>Unity's default distance of a camera-space canvas from its camera.</summary>
        const float PlaneDistance = 100f;

        /// <summary>
        /// Each root canvas in camera space is put at the plane distance in front of its camera, centred on the view
        /// (the views give the canvas' scale).
        /// </summary>
        internal static void PlaceInFrontOfCameras()
        {
            foreach (Canvas canvas in Engine.FindAll(typeof(Canvas)))
            {
                if (!canvas.enabled || canvas.renderMode != RenderMode.ScreenSpaceCamera || canvas.worldCamera == null) continue;
                var parent = canvas.transform.parent;
                if (parent != null && parent.GetComponentInParent<Canvas>() != null) continue;
                var eye = canvas.worldCamera.transform;
                canvas.transform.position = eye.position + eye.rotation * Vector3.forward * PlaneDistance;
            }
        }

        /// <summary>
        /// The canvas whose sorting draws the object: the outermost above it (a nested canvas sorts with its parent, as
        /// Unity's does without override sorting); null outside any canvas.
        /// </summary>
        internal static Canvas SortingCanvasOf(GameObject go)
        {
            Canvas found = null;
            for (var t = go.transform; t != null; t = t.parent) found = t.GetComponent<Canvas>() ?? found;
            return found;
        }

        /// <summary>
        /// Whether this canvas is drawn after (over) the other: on one sorting layer, the higher order. The order of the
        /// project's sorting layers is not in the sources, so canvases on different layers are not compared.
        /// </summary>
        internal bool SortsInFrontOf(Canvas other) => sortingLayerName == other.sortingLayerName && sortingOrder > other.sortingOrder;
    }

    public static class RectTransformUtility
    {
        /// <summary>Bounds of the rectangle and all its descendants, in its own local space.</summary>
        public static Bounds CalculateRelativeRectTransformBounds(Transform trans) => CalculateRelativeRectTransformBounds(trans, trans);

        /// <summary>Bounds of the child rectangle and all its descendants, in the root's local space.</summary>
        public static Bounds CalculateRelativeRectTransformBounds(Transform root, Transform child)
        {
            var corners = new Vector3[4];
            bool any = false;
            var min = new Vector3(float.MaxValue, float.MaxValue, float.MaxValue);
            var max = new Vector3(float.MinValue, float.MinValue, float.MinValue);
            foreach (var rect in child.GetComponentsInChildren<RectTransform>())
            {
                rect.GetWorldCorners(corners);
                foreach (var corner in corners)
                {
                    var local = root.InverseTransformPoint(corner);
                    min = Vector3.Min(min, local);
                    max = Vector3.Max(max, local);
                    any = true;
                }
            }
            if (!any) return new Bounds(Vector3.zero, Vector3.zero);
            var bounds = new Bounds(min, Vector3.zero);
            bounds.Encapsulate(max);
            return bounds;
        }

        /// <summary>The screen point on the rectangle's plane, in its local space (an overlay canvas when cam is null).</summary>
        public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
        {
            Vector3 world = cam == null ? (Vector3)screenPoint : cam.ScreenToWorldPoint(screenPoint);
            world.z = rect.position.z;
            localPoint = rect.InverseTransformPoint(world);
            return true;
        }
    }
}
