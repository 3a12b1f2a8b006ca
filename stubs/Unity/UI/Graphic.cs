// Stand-in for UnityEngine.UI graphics (Graphic, MaskableGraphic, Image, RawImage, Text) and
// UnityEngine.CanvasRenderer: nothing is drawn headless; each keeps what the code sets and gives it back.
namespace UnityEngine
{
    public class CanvasRenderer : Component
    {
        private Texture _texture;

        public void SetTexture(Texture texture) { _texture = texture; }
    }
}

namespace UnityEngine.UI
{
    public enum HorizontalWrapMode { Wrap = 0, Overflow = 1 }

    public enum VerticalWrapMode { Truncate = 0, Overflow = 1 }

    public abstract class Graphic : MonoBehaviour
    {
        public Color color { get; set; } = Color.white;

        /// <summary>Whether a pointer's raycast can hit it (EngineStandIn.Click's cover).</summary>
        public bool raycastTarget { get; set; } = true;

        public RectTransform rectTransform => transform as RectTransform;

        public CanvasRenderer canvasRenderer => GetComponent<CanvasRenderer>() ?? gameObject.AddComponent<CanvasRenderer>();

        public virtual Texture mainTexture => null;

        public bool IsActive() => isActiveAndEnabled;
    }

    public abstract class MaskableGraphic : Graphic
    {
    }

    public class Image : MaskableGraphic
    {
        private float _fillAmount = 1f;

        public Sprite sprite { get; set; }
        public bool preserveAspect { get; set; }

        /// <summary>Clamped to 0..1, as Unity's.</summary>
        public float fillAmount { get { return _fillAmount; } set { _fillAmount = Mathf.Clamp01(value); } }

        public override Texture mainTexture => sprite != null ? sprite.texture : null;

        /// <summary>Sizes the rectangle to the sprite's pixel size.</summary>
        public void SetNativeSize()
        {
            if (sprite == null || rectTransform == null) return;
            rectTransform.anchorMax = rectTransform.anchorMin;
            rectTransform.sizeDelta = sprite.rect.size;
        }
    }

    public class RawImage : MaskableGraphic
    {
        public Texture texture { get; set; }

        public override Texture mainTexture => texture;
    }

    public class Text : MaskableGraphic
    {
        public string text { get; set; } = "";
        public Font font { get; set; }
        public bool resizeTextForBestFit { get; set; }
        public HorizontalWrapMode horizontalOverflow { get; set; }
        public VerticalWrapMode verticalOverflow { get; set; }
    }
}
