// Replacement for the maker's UI graphic helpers (Runaway.Extensions): alpha of a graphic's colour.
using UnityEngine;
using UnityEngine.UI;

namespace Runaway.Extensions
{
    public static class GraphicExtensions
    {
        /// <summary>Sets the colour's alpha, keeping its red, green and blue.</summary>
        public static void SetAlpha(this Graphic graphic, float alpha)
        {
            Color color = graphic.color;
            color.a = alpha;
            graphic.color = color;
        }
    }
}
