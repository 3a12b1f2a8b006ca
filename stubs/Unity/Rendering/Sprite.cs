// Stand-in for UnityEngine.Sprite: keeps its texture, rectangle, pivot and pixels-per-unit and derives
// its local bounds from them, as Unity does. Nothing is drawn headless.
namespace UnityEngine
{
    public sealed class Sprite : Object
    {
        private Texture2D _texture;
        private Rect _rect;
        private Vector2 _pivot;
        private float _pixelsPerUnit = 100f;

        // A blank placeholder (Resources.Load of an image) holds a blank texture, as a Unity sprite always has one.
        private Sprite() { _texture = (Texture2D)Engine.CreateBlank(typeof(Texture2D)); }

        public Texture2D texture => _texture;
        public Rect rect => _rect;

        /// <summary>Local bounds in world units, centred by the pivot (given in 0..1 of the rectangle).</summary>
        public Bounds bounds
        {
            get
            {
                var size = new Vector3(_rect.width / _pixelsPerUnit, _rect.height / _pixelsPerUnit, 0f);
                var centre = new Vector3((0.5f - _pivot.x) * size.x, (0.5f - _pivot.y) * size.y, 0f);
                return new Bounds(centre, size);
            }
        }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot)
        {
            return Create(texture, rect, pivot, 100f);
        }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit)
        {
            return new Sprite { _texture = texture, _rect = rect, _pivot = pivot, _pixelsPerUnit = pixelsPerUnit, name = "" };
        }
    }
}
