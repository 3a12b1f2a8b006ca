/*
 * Switches a booster panel between two layouts, "available" and "active". Each layout shows its
 * own list of child objects, hides the other list, sets the panel width and fills the labels from
 * localisation keys. The boost value comes from the misc config as a fraction and is shown as a
 * whole percentage. The "active" layout also names the running event's currency.
 */
using System.Collections.Generic;
using CatCafe.Enums;
using CatCafe.Localization;
using CatCafe.Managers;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

namespace CatCafe.UI.InGameEvent
{
    public class EventBoosterPanel : MonoBehaviour
    {
        /// <summary>
        /// Objects shown only in available mode and hidden in active mode; BoostActiveOnlyItems
        /// below works the other way round.
        /// </summary>
        public List<Transform> BoostAvailableOnlyItems;

        public List<Transform> BoostActiveOnlyItems;

        /// <summary>
        /// Panel width applied in available mode; BoostActiveSize is the width for active mode.
        /// </summary>
        public float BoostAvailableSize;

        public float BoostActiveSize;


        // Main Components
        public Image EventCurrencyImage;
        public LocalizedText MainLabel;
        public LocalizedText SubLabel;
        [Inject]
        private LocalizationManager _localizationManager;
        [Inject]
        private ResourceManager _resourceManager;
        [Inject]
        private IGEventManager _iGEventManager;
        [Inject]
        private DataManager _dataManager;


        private const string EVENT_PACK_STATUS_AVAILABLE = "EVENT_PACK_STATUS_AVAILABLE";
        private const string EVENT_PACK_STATUS_ACTIVE = "EVENT_PACK_STATUS_ACTIVE";
        private const string EVENT_PACK_AVAILABLE_SHORT_DESCRIPTION = "EVENT_PACK_AVAILABLE_SHORT_DESCRIPTION";
        private const string EVENT_PACK_SHORT_DESCRIPTION = "EVENT_PACK_SHORT_DESCRIPTION";

        RectTransform _rectTransform;

        /// <summary>
        /// The cached RectTransform is needed by both Set methods, so neither may be called before
        /// Awake has run.
        /// </summary>
        void Awake()
        {
            _rectTransform = transform as RectTransform;
        }

        public void SetToAvailableMode()
        {
            foreach (Transform t in BoostAvailableOnlyItems)
            {
                t.gameObject.SetActive(true);
            }
            foreach (Transform t in BoostActiveOnlyItems)
            {
                t.gameObject.SetActive(false);
            }
            // Resizes horizontally around the current anchors, so how the panel grows depends on
            // its pivot.
            _rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, BoostAvailableSize);


            EventCurrencyImage.sprite = _resourceManager.GetSpriteFromCurrency(Currency.EventCurrency);
            MainLabel.SetKeyAndUpdate(EVENT_PACK_STATUS_AVAILABLE);
            // The config boost is a fraction: 0.25 × 100 = 25, and "n0" formats it with no
            // decimals, giving "25". A value such as 0.125 gives 12.5, which "n0" rounds to a
            // whole number.
            SubLabel.FormatLabel(EVENT_PACK_AVAILABLE_SHORT_DESCRIPTION, (_dataManager.MiscConfigData.EventBoosterBoost * 100).ToString("n0"));
        }

        public void SetToActiveMode()
        {
            foreach (Transform t in BoostAvailableOnlyItems)
            {
                t.gameObject.SetActive(false);
            }
            foreach (Transform t in BoostActiveOnlyItems)
            {
                t.gameObject.SetActive(true);
            }
            _rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, BoostActiveSize);

            EventCurrencyImage.sprite = _resourceManager.GetSpriteFromCurrency(Currency.EventCurrency);
            MainLabel.SetKeyAndUpdate(EVENT_PACK_STATUS_ACTIVE);
            // This reads ActiveIGEvent, so active mode expects an event to be running.
            SubLabel.FormatLabel(EVENT_PACK_SHORT_DESCRIPTION, (_dataManager.MiscConfigData.EventBoosterBoost * 100).ToString("n0"), _iGEventManager.ActiveIGEvent.EventCurrencyNamePlural);
        }
    }
}
