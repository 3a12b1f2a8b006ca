/*
 * A tap on this object sends a tracked statistics event, then opens the currency tooltip for the
 * currency set in the inspector, placed at this object's world position.
 */
using CatCafe.Behaviours;
using CatCafe.Enums;
using CatCafe.Managers;
using CatCafe.UIControllers;
using UnityEngine.EventSystems;
using Zenject;

namespace CatCafe.UI.ToolTip
{
    public class CurrencyTooltipTarget : InteractableBehaviour
    {
        public Currency Currency;

        private CurrencyTooltipController _currencyTooltipController;
        private StatisticsManager _statsManager;

        [Inject]
        private void Initialize(CurrencyTooltipController currencyTooltipController, StatisticsManager statsManager)
        {
            _currencyTooltipController = currencyTooltipController;
            _statsManager = statsManager;
        }

        public override void OnTapStart(PointerEventData data)
        {
            // The same tracked event is sent whatever currency is set.
            _statsManager.SendEvent(TrackedEvent.CheckHeartsPanel);
            _currencyTooltipController.ShowMenu(Currency, transform.position);
        }
    }
}
