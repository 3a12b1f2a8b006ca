/*
 * Shows one item of a pack as an image plus a localized description with an optional quantity. The
 * Factory sets ItemInfoInstance and then calls Refresh. Refresh picks a localization key through
 * ResourceManager, fills in the text, prepends the quantity, and chooses a sprite. Event boosters
 * are handled separately, with a boost percentage and the active event's currency name and sprite.
 */
using UnityEngine;
using UnityEngine.UI;
using Zenject;
using CatCafe.Managers;
using Runaway.Extensions;
using CatCafe.Enums;
using CatCafe.Localization;
using CatCafe.Data;
using CatCafe.Instances;
using DG.Tweening;

namespace CatCafe.UI
{
    public class PackContentItemUI : MonoBehaviour
    {
        #region - - - - - - Member Variables - - - - - -
        private Text _itemDescription;
        private LocalizedText _localizedItemDescription;
        private Image _currenyImage;
        private ResourceManager _resourceManager;
        private IGEventManager _iGEventManager;
        private DataManager _dataManager;
        #endregion
        // - - - - - - Properties - - - - - -
        public ItemInfoInstance ItemInfoInstance { get; set; }

        #region - - - - - - Zen Methods - - - - - -

        [Inject]
        private void Initialize(ResourceManager resourceManager, IGEventManager iGEventManager, DataManager dataManager)
        {
            _resourceManager = resourceManager;
            _iGEventManager = iGEventManager;
            _dataManager = dataManager;
        }

        #endregion

        #region - - - - - - Unity Methods - - - - - -

        private void Awake()
        {
            _itemDescription = GameObjectExtension.SearchForNamedChild<Text>(transform, "QuantityText");
            _localizedItemDescription = _itemDescription.GetComponent<LocalizedText>();
            _currenyImage = GameObjectExtension.SearchForNamedChild<Image>(transform, "Image");
        }

        #endregion

        #region - - - - - - Public Methods - - - - - -

        public void Refresh()
        {
            string key = _resourceManager.GetLocalizationKeyForItemOrCurrency(ItemInfoInstance.ItemID, ItemInfoInstance.ItemType, ItemInfoInstance.Currency);

            if (ItemInfoInstance.ItemType == ItemType.EventBooster)
            {
                // Turns a boost fraction into a whole percentage that truncates, for example 0.25
                // gives 25 and 0.255 gives 25.
                int boost = (int)(_dataManager.MiscConfigData.EventBoosterBoost * 100);
                // Reads the active event, so a booster shown with no active event has no currency
                // name to use.
                string eventCurrency = _iGEventManager.ActiveIGEvent.EventCurrencyNamePlural;
                _localizedItemDescription.FormatLabel(key, boost.ToString(), eventCurrency);
            }
            else
            {
                _localizedItemDescription.SetKeyAndUpdate(key);
            }
            
            // A prefix is added only for quantities above 1, for example 1500 becomes "1,500 ". It
            // goes in front of the text just set, so this must run after the key update.
            string amountPrefix = ItemInfoInstance.Quantity > 1 ? ItemInfoInstance.Quantity.ToString("n0") + " " : "";
            _itemDescription.text = amountPrefix + _itemDescription.text;

            if (ItemInfoInstance.ItemType == ItemType.EventBooster)
            {
                _currenyImage.sprite = _resourceManager.GetSpriteFromCurrency(Currency.EventCurrency);
            }
            else
            {
                // Builds a fresh ItemInfoInstance from the current fields and passes that to the
                // sprite lookup.
                ItemInfoInstance info = new ItemInfoInstance(ItemInfoInstance.ItemType, ItemInfoInstance.ItemID, ItemInfoInstance.Currency, ItemInfoInstance.Quantity);
                _currenyImage.sprite = _resourceManager.GetSpriteForInfoItem(info);
            }
        }

        #endregion

        #region - - - - - - Factory - - - - - -

        public class Factory : PlaceholderFactory<PackContentItemUI>
        {
            public PackContentItemUI Create(ItemInfoInstance itemInfoInstance)
            {
                PackContentItemUI instance = base.Create();
                // ItemInfoInstance must be assigned before Refresh, which reads it straight away.
                instance.ItemInfoInstance = itemInfoInstance;

                instance.Refresh();

                return instance;
            }
        }

        #endregion
    }
}
