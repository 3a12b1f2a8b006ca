/*
 * Closes every tooltip in one tap. It hides the general tooltips and the currency tooltip, then
 * deactivates the container object that holds this close control.
 */
using CatCafe.UIControllers;
using UnityEngine;
using Zenject;

namespace CatCafe.UI.ToolTip
{
    public class CloseTooltipsButton : MonoBehaviour
    {
        private TooltipController _tooltipController;
        private CurrencyTooltipController _currencyTooltipController;
        private CloseAllTooltipsContainer _closeAllTooltipsContainer;

        [Inject]
        private void Initialise(CurrencyTooltipController currencyTooltipController, CloseAllTooltipsContainer closeAllTooltipsContainer, TooltipController tooltipController)
        {
            _currencyTooltipController = currencyTooltipController;
            _closeAllTooltipsContainer = closeAllTooltipsContainer;
            _tooltipController = tooltipController;
        }

        public void CloseAllTooltips()
        {
            _tooltipController.HideAllTooltips();
            _currencyTooltipController.HideMenu();
            // Deactivating the container comes last, after both controllers have hidden their
            // tooltips.
            _closeAllTooltipsContainer.gameObject.SetActive(false);
        }
    }
}
