// Stand-in for UnityEngine.Renderer, SpriteRenderer, MeshRenderer, LineRenderer, Material, Shader and
// Font: nothing is drawn headless; each keeps what the code sets. Renderer bounds are the world box of
// what it shows (a sprite's bounds scaled and placed by the transform).
namespace UnityEngine
{
    public class Material : Object
    {
    }

    public class Font : Object
    {
        private Material _material;

        /// <summary>The names of the font; a placeholder font carries its asset name.</summary>
        public string[] fontNames => new[] { name };

        public Material material
        {
            get { return _material ?? (_material = new Material { name = name }); }
            set { _material = value; }
        }
    }

    public class Renderer : Component
    {
        private bool _enabled = true;

        public bool enabled { get { return _enabled; } set { _enabled = value; } }
        public int sortingOrder { get; set; }
        public string sortingLayerName { get; set; } = "Default";
        public int sortingLayerID { get; set; }
        public Material material { get; set; }

        /// <summary>World box of what is drawn: by default an empty box at the transform.</summary>
        public virtual Bounds bounds => new Bounds(transform.position, Vector3.zero);
    }

    public class SpriteRenderer : Renderer
    {
        public Sprite sprite { get; set; }
        public Color color { get; set; } = Color.white;
        public Vector2 size { get; set; }

        public override Bounds bounds
        {
            get
            {
                if (sprite == null) return base.bounds;
                var local = sprite.bounds;
                var scale = transform.lossyScale;
                var size = new Vector3(Mathf.Abs(local.size.x * scale.x), Mathf.Abs(local.size.y * scale.y), 0f);
                return new Bounds(transform.position + Vector3.Scale(local.center, scale), size);
            }
        }
    }

    public class MeshRenderer : Renderer
    {
    }

    public class LineRenderer : Renderer
    {
        private Vector3[] _positions = new Vector3[0];

        public int positionCount
        {
            get { return _positions.Length; }
            set { System.Array.Resize(ref _positions, value); }
        }

        public void SetPositions(Vector3[] positions)
        {
            for (int i = 0; i < positions.Length && i < _positions.Length; i++) _positions[i] = positions[i];
        }
    }
}
