// Replacement for the maker's transform helpers (Runaway.Extensions.GameObjectExtension): child
// lookup by name or path, and scale without the canvas.
using UnityEngine;

namespace Runaway.Extensions
{
    public static class GameObjectExtension
    {
        /// <summary>
        /// Finds a child by name or by path ("A/B"). Recursive: the first match, breadth first, at
        /// any depth below parent; otherwise only the path straight under parent. Null if none.
        /// </summary>
        public static Transform SearchForNamedChild(this Transform parent, string name, bool recursive = true)
        {
            var level = new System.Collections.Generic.List<Transform> { parent };
            while (level.Count > 0)
            {
                var next = new System.Collections.Generic.List<Transform>();
                foreach (var t in level)
                {
                    var found = t.Find(name);
                    if (found != null)
                        return found;
                    if (!recursive)
                        return null;
                    for (int i = 0; i < t.childCount; i++)
                        next.Add(t.GetChild(i));
                }
                level = next;
            }
            return null;
        }

        /// <summary>The component T on the child found as above; null if the child or component is missing.</summary>
        public static T SearchForNamedChild<T>(this Transform parent, string name, bool recursive = true) where T : Component
        {
            var child = SearchForNamedChild(parent, name, recursive);
            return child != null ? child.GetComponent<T>() : null;
        }

        /// <summary>The scale of transform as the product of local scales up to, not including, the first Canvas.</summary>
        public static Vector3 CanvaslessLossyScale(this Transform transform)
        {
            Vector3 scale = Vector3.one;
            for (var t = transform; t != null && t.GetComponent<Canvas>() == null; t = t.parent)
                scale = Vector3.Scale(scale, t.localScale);
            return scale;
        }
    }
}
