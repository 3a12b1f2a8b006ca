// Stand-in for UnityEngine.Camera: nothing is drawn headless; it keeps what the code sets and converts
// between screen, viewport and world space for an orthographic camera from its position, its
// orthographicSize and the pixel size of the screen (or of its target texture).
namespace UnityEngine
{
    public class Camera : Behaviour
    {
        public float orthographicSize { get; set; } = 5f;
        public RenderTexture targetTexture { get; set; }

        /// <summary>The first enabled camera tagged MainCamera on an active object, as Unity's.</summary>
        public static Camera main
        {
            get
            {
                foreach (var camera in FindObjectsOfType<Camera>())
                    if (camera.isActiveAndEnabled && camera.CompareTag("MainCamera")) return camera;
                return null;
            }
        }

        public int pixelWidth => targetTexture != null ? targetTexture.width : Screen.width;
        private int PixelHeight => targetTexture != null ? targetTexture.height : Screen.height;
        public float aspect => (float)pixelWidth / PixelHeight;

        // World units per screen pixel.
        private float UnitsPerPixel => 2f * orthographicSize / PixelHeight;

        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            var c = transform.position;
            float k = UnitsPerPixel;
            return new Vector3(c.x + (position.x - pixelWidth * 0.5f) * k, c.y + (position.y - PixelHeight * 0.5f) * k, c.z + position.z);
        }

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            var c = transform.position;
            float k = UnitsPerPixel;
            return new Vector3((position.x - c.x) / k + pixelWidth * 0.5f, (position.y - c.y) / k + PixelHeight * 0.5f, position.z - c.z);
        }

        public Vector3 ScreenToViewportPoint(Vector3 position)
        {
            return new Vector3(position.x / pixelWidth, position.y / PixelHeight, position.z);
        }

        public Vector3 ViewportToWorldPoint(Vector3 position)
        {
            return ScreenToWorldPoint(new Vector3(position.x * pixelWidth, position.y * PixelHeight, position.z));
        }

        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            var s = WorldToScreenPoint(position);
            return new Vector3(s.x / pixelWidth, s.y / PixelHeight, s.z);
        }

        /// <summary>Nothing to draw headless.</summary>
        public void Render() { }
    }
}
