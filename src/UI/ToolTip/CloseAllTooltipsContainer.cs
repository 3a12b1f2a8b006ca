/*
 * Caches the Canvas on this object or its nearest parent in Awake.
 */
using UnityEngine;

namespace CatCafe.UI.ToolTip
{
    public class CloseAllTooltipsContainer : UIBehaviour
    {
        public Canvas ParentCanvas;

        void Awake()
        {
            ParentCanvas = GetComponentInParent<Canvas>();
        }
    }
}
