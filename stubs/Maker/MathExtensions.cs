// Replacement for the maker's MathExtensions (Runaway.Extensions): easing helpers.
using UnityEngine;

namespace Runaway.Extensions
{
    public static class MathExtensions
    {
        /// <summary>
        /// Eases from start to end with a springy overshoot that settles on end; t is clamped to
        /// [0, 1], so t of 1 or more gives end.
        /// </summary>
        public static float Spring(float start, float end, float t)
        {
            t = Mathf.Clamp01(t);
            t = (Mathf.Sin(t * Mathf.PI * (0.2f + 2.5f * t * t * t)) * Mathf.Pow(1f - t, 2.2f) + t) * (1f + 1.2f * (1f - t));
            return start + (end - start) * t;
        }
    }
}
