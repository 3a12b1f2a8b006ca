/*
 * Shows a currency tooltip at a given position and hides it again when the same currency is asked
 * for twice. Zenject injection makes the tooltip this controller's UI behaviour and registers the
 * tooltip with the back button manager. Show requests are ignored while the item selection scroll
 * view is open, and showing also enables the close-all tooltips container.
 */
using CatCafe.Enums;
using CatCafe.Managers;
using CatCafe.UI.ToolTip;
using UnityEngine;
using Zenject;

namespace CatCafe.UIControllers
{
    public class CurrencyTooltipController : UIMenuController
    {
        private CurrencyTooltip _currencyTooltip;
        private CloseAllTooltipsContainer _closeAllTooltipsContainer;
        private ItemSelectionScrollViewManager _itemSelectionScrollViewManager;

        #region Dependencies

        [Inject]
        void Initialize(CurrencyTooltip currencyTooltip, CloseAllTooltipsContainer closeAllTooltipsContainer, 
            ItemSelectionScrollViewManager itemSelectionScrollViewManager, BackButtonManager backButtonManager)
        {
            _currencyTooltip = currencyTooltip;
            _closeAllTooltipsContainer = closeAllTooltipsContainer;
            _itemSelectionScrollViewManager = itemSelectionScrollViewManager;

            SetUIBehaviour(_currencyTooltip);
            InitialiseBackButton(backButtonManager, "CurrencyTooltip", 100);
        }

        #endregion

        public void ShowMenu(Currency currency, Vector2 position)
        {
            // While the item selection scroll view is open, the request returns without changing
            // anything.
            if (_itemSelectionScrollViewManager.IsItemSelectionScrollviewOpen())
            {
                return;
            }

            // A second request for the currency already on display hides the tooltip instead, so
            // repeated taps toggle it.
            if (currency == _currencyTooltip.CurrentCurrency && _currencyTooltip.gameObject.activeSelf)
            {
                HideMenu();
                return;
            }

            ShowMenu();

            _currencyTooltip.ShowTooltip(currency, position);
            _closeAllTooltipsContainer.gameObject.SetActive(true);
        }

        /// <summary>
        /// Clears IsShowing and plays the tooltip's hide effect.
        /// </summary>
        public override void HideMenu()
        {
            IsShowing = false;
            _currencyTooltip.DoHideTooltipEffect();
        }
    }
}
