// Stand-in for UnityEngine.Canvas and RectTransformUtility: the canvas keeps what the code sets; a root canvas in
// camera space (Screen Space - Camera, with its camera) stands in front of that camera, as Unity places it before each
// render; RectTransformUtility computes from the rectangles' transforms and the camera as Unity's does.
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
    }

    public static class RectTransformUtility
    {
        /// <summary>Bounds of the rectangle and all its descendants, in its own local space.</summary>
        public static Bounds CalculateRelativeRectTransformBounds(Transform trans)
        {
            var corners = new Vector3[4];
            bool any = false;
            var min = new Vector3(float.MaxValue, float.MaxValue, float.MaxValue);
            var max = new Vector3(float.MinValue, float.MinValue, float.MinValue);
            foreach (var rect in trans.GetComponentsInChildren<RectTransform>())
            {
                rect.GetWorldCorners(corners);
                foreach (var corner in corners)
                {
                    var local = trans.InverseTransformPoint(corner);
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
