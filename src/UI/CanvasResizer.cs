using UnityEngine;

namespace CatCafe.UI
{
    /// <summary>
    /// Used for dynamically changing the anchor of a child canvas to match a rect (normally at least). 
    /// This is so we can position and scale the UI anywhere on the screen with hard resizing (100% area equals 100% of screen size)
    /// </summary>
    public class CanvasResizer : MonoBehaviour
    {
        /// <summary>
        /// area is in screen pixels with a bottom-left origin. Example: on a 1000x500 screen, area
        /// (100,50,400,200) gives anchors min (0.1,0.1) and max (0.5,0.5).
        /// </summary>
        public void ResizeCanvas(Rect area)
        {
            // Requires this object to carry a RectTransform; otherwise the cast gives null and the
            // anchor writes throw.
            RectTransform thisRectTransform = this.transform as RectTransform;

            // Vector2.positions is the bottom-left position of the Rect
            var areaMin = area.position;
            var areaMax = area.position + area.size;

            // set the min value to be between 0 and 1
            areaMin.x /= Screen.width;
            areaMin.y /= Screen.height;

            // set the max value to be between 0 and 1
            areaMax.x /= Screen.width;
            areaMax.y /= Screen.height;

            // set the anchors
            thisRectTransform.anchorMin = areaMin;
            thisRectTransform.anchorMax = areaMax;
        }
    }
}
