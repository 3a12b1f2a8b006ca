// Stand-in for UnityEngine.UI layout (LayoutElement, VerticalLayoutGroup, GridLayoutGroup,
// LayoutUtility): the components keep their settings; LayoutUtility computes preferred sizes from
// them as Unity's layout does (a LayoutElement's preferred size, or a vertical group's stack of its
// active children).
using System.Linq;

namespace UnityEngine.UI
{
    public class LayoutElement : MonoBehaviour
    {
        public float minHeight { get; set; } = -1f;
        public float preferredWidth { get; set; } = -1f;
        public float preferredHeight { get; set; } = -1f;
    }

    public abstract class LayoutGroup : MonoBehaviour
    {
    }

    public class VerticalLayoutGroup : LayoutGroup
    {
        public float spacing { get; set; }
    }

    public class GridLayoutGroup : LayoutGroup
    {
        public Vector2 cellSize { get; set; } = new Vector2(100f, 100f);
        public Vector2 spacing { get; set; }
        public int constraintCount { get; set; } = 2;
    }

    public static class LayoutUtility
    {
        public static float GetPreferredWidth(RectTransform rect) => GetPreferred(rect, 0);
        public static float GetPreferredHeight(RectTransform rect) => GetPreferred(rect, 1);

        /// <summary>
        /// Only an enabled LayoutElement's preferred size and a VerticalLayoutGroup's stack of
        /// children count in this stub; Unity's also weighs the minimum size, the group's padding,
        /// a Text's or Image's own size and a GridLayoutGroup's cells.
        /// </summary>
        private static float GetPreferred(RectTransform rect, int axis)
        {
            float size = 0f;
            var element = rect.GetComponent<LayoutElement>();
            if (element != null && element.enabled)
                size = Mathf.Max(size, axis == 0 ? element.preferredWidth : element.preferredHeight);
            var group = rect.GetComponent<VerticalLayoutGroup>();
            if (group != null && group.enabled)
            {
                var children = rect.Cast<Transform>().OfType<RectTransform>().Where(c => c.gameObject.activeSelf).ToList();
                var sizes = children.Select(c => GetPreferred(c, axis)).ToList();
                float stacked = axis == 0 ? sizes.DefaultIfEmpty(0f).Max() : sizes.Sum() + group.spacing * Mathf.Max(0, children.Count - 1);
                size = Mathf.Max(size, stacked);
            }
            return size;
        }
    }
}
