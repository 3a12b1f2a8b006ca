/*
 * Shows and hides tooltips through one menu controller. Each tooltip shown is remembered in a
 * list, so HideAllTooltips can hide them together. Showing a tooltip also activates the close-all
 * container and puts its canvas on the given sorting layer and order.
 */
using System.Collections.Generic;
using CatCafe.UI.ToolTip;
using CatCafe.UIControllers;
using UnityEngine;
using Zenject;

namespace CatCafe.UI.ToolTip
{
    public class TooltipController : UIMenuController
    {
        CloseAllTooltipsContainer _closeAllTooltipsContainer;
        List<Tooltip> _tooltips;
    
        [Inject]
        void Initialize(CloseAllTooltipsContainer closeAllTooltipsContainer)
        {
            _closeAllTooltipsContainer = closeAllTooltipsContainer;
            _tooltips = new List<Tooltip>();
        }

        /// <summary>
        /// Works as a toggle: if the tooltip is already active, it is hidden and the method returns
        /// before the close-all container is touched. The defaults place the container on layer
        /// "HUD" at order 805.
        /// </summary>
        public void ShowMenu(Tooltip tooltip, Vector2 position, string blockerLayer = "HUD", int orderInLayer = 805)
        {        
            if (tooltip.gameObject.activeSelf)
            {
                HideTooltip(tooltip);
                return;
            }

            AppendNewTooltip(tooltip);
            SetUIBehaviour(tooltip);
        
            ShowMenu();
            ShowTooltip(tooltip, position);
            _closeAllTooltipsContainer.gameObject.SetActive(true);
            _closeAllTooltipsContainer.ParentCanvas.sortingLayerName = blockerLayer;
            _closeAllTooltipsContainer.ParentCanvas.sortingOrder = orderInLayer;
        }

        public void ShowTooltip(Tooltip tooltip, Vector2 position)
        {
            tooltip.ShowTooltip(position);
        }

        public void HideTooltip(Tooltip tooltip)
        {
            tooltip.DoHideTooltipEffect();
        }

        public void HideAllTooltips()
        {
            foreach (var tooltip in _tooltips)
            {
                // Unity's == treats destroyed objects as null, so this check skips tooltips that
                // were destroyed. The list is never pruned, so tooltips already hidden get the
                // hide effect called again.
                if (tooltip != null)
                {
                    HideTooltip(tooltip);
                }
            }
        }

        void AppendNewTooltip(Tooltip tooltip)
        {
            // Keeps each tooltip in the list only once.
            if (!_tooltips.Contains(tooltip))
            {
                _tooltips.Add(tooltip);
            }
        }
    }
}
