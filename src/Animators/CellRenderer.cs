/*
 * Sizes and tints the first SpriteRenderer on this object or its children, which Awake caches for
 * both setters.
 */
using UnityEngine;

namespace CatCafe.Animators
{
    public class CellRenderer : MonoBehaviour
    {
        private SpriteRenderer _cellSprite;

        void Awake()
        {
            _cellSprite = GetComponentInChildren<SpriteRenderer>();
        }

        public void SetCellSize(float size, float padding = 0)
        {
            // Scale is uniform: size 1 with padding 0.1 gives a local scale of 0.9 on every axis.
            _cellSprite.transform.localScale = Vector3.one * (size - padding);
        }

        public void SetCellColor(Color color)
        {
            _cellSprite.color = color;
        }
    }
}
