/*
 * Shows one game on a shelf as an icon tile with an optional tag holding either a gift reward or a
 * text label. Factory.Create builds a tile through Zenject, looks up the ShelfItemData for its
 * type, sets the icon and hides the tag. It then shows a gift tag for rewarding social or
 * incentivised entries, or an event or sale label for other games with an active calendar event.
 * The setters rely on the child references resolved in Awake. ShowGame hands the tile to
 * RunawayGameShelfController.
 */
using System.Linq;
using CatCafe.Data;
using CatCafe.Enums;
using CatCafe.Instances;
using CatCafe.Localization;
using CatCafe.Managers;
using CatCafe.UIControllers;
using DG.Tweening;
using Runaway.Extensions;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

namespace CatCafe.UI.Shelf {
    public class ShelfGame : MonoBehaviour {
        /// <summary>
        /// Localization keys for the tag labels shown during bonus and event periods.
        /// </summary>
        private const string SALE_LOCALIZATION_KEY = "SHELF_SALE_LABEL";
        private const string EVENT_LOCALIZATION_KEY = "SHELF_NEW_EVENT_LABEL";

        private Image _gameIcon;
        private GameObject _tag;
        private Text _tagText;

        /// <summary>
        /// Written only by Factory.Create, which as a nested class can reach this private field.
        /// </summary>
        private ShelfItemType _shelfItemType;

        public ShelfItemType ShelfItemType {
            get { return _shelfItemType; }
        }

        private ManualContentFitter _giftTagContentFitter;

        private Image _giftImage;
        private Text _giftAmount;
        private GameObject _giftTagParent;
        private GameObject _textTagParent;

        private RunawayGameShelfController _shelfController;
        private ResourceManager _resourceManager;

        [Inject]
        private void Initialize(ResourceManager resourceManager, RunawayGameShelfController shelfController) {
            _resourceManager = resourceManager;
            _shelfController = shelfController;
        }

        /// <summary>
        /// These paths must match the tile prefab. The gift and text tags are siblings under Tag,
        /// and the gift's image and amount sit inside its layout.
        /// </summary>
        private void Awake() {
            this._gameIcon = this.transform.SearchForNamedChild<Image>("Image");
            this._tag = this.transform.SearchForNamedChild("Tag").gameObject;
            this._tagText = this._tag.transform.SearchForNamedChild<Text>("TextOnly/Text");
            this._giftTagParent = this.transform.SearchForNamedChild("Tag/CurrencyAndText").gameObject;
            this._giftTagContentFitter = this.transform.SearchForNamedChild<ManualContentFitter>("Tag/CurrencyAndText/Layout");
            this._giftImage = this._giftTagContentFitter.transform.SearchForNamedChild<Image>("Image");
            this._giftAmount = this._giftTagContentFitter.transform.SearchForNamedChild<Text>("AmountText");
            this._textTagParent = this.transform.SearchForNamedChild("Tag/TextOnly").gameObject;
        }

        public void SetGameIcon(IconSpriteType newIcon) {
            this._gameIcon.sprite = _resourceManager.GetShelfSprite(newIcon);
        }

        /// <summary>
        /// The sprite comes back through a callback and may appear after the tag is already
        /// visible. The layout is refit right after the amount text changes, so its width follows
        /// the new number. The gift variant is shown and the text variant hidden.
        /// </summary>
        public void SetTagGift(ItemInfoInstance giftItemInstace) {
            _resourceManager.GetSpriteForInfoItemInstanceAsync(giftItemInstace, (sprite) => _giftImage.sprite = sprite);
            _giftAmount.text = giftItemInstace.Quantity.ToString();
            _giftTagContentFitter.FitChildrenHorizontal();
            _giftTagParent.SetActive(true);
            _textTagParent.SetActive(false);
            SetTagActive(true);
        }

        /// <summary>
        /// Text variant of the tag; it swaps out the gift variant.
        /// </summary>
        public void SetTagText(string text) {
            _tagText.text = text;
            _giftTagParent.SetActive(false);
            _textTagParent.SetActive(true);
            SetTagActive(true);
        }

        public void SetTagActive(bool active) {
            this._tag.SetActive(active);
        }

        /// <summary>
        /// Grows the tile to 1.2 scale when active and back to 1 otherwise, over 0.5 seconds with
        /// an overshooting ease.
        /// </summary>
        public void SetOutlineActive(bool active) {
            Sequence seq = DOTween.Sequence();
            if (active) {
                seq.Append(this.transform.DOScale(1.2f, 0.5f).SetEase(Ease.OutBack));
            }
            else {
                seq.Append(this.transform.DOScale(1f, 0.5f).SetEase(Ease.OutBack));
            }
        }

        public void ShowGame() {
            _shelfController.ShowGame(this);
        }

        public class Factory : Zenject.Factory<ShelfGame> {
            private DataManager _dataManager;
            private ItemManager _itemManager;
            private PlatformSettingsManager _platformSettingsManager;
            private LocalizationManager _localizationManager;

            [Inject]
            private void Initialize(DataManager dataManager, ItemManager itemManager, PlatformSettingsManager platformSettingsManager,
                LocalizationManager localizationManager) {
                _dataManager = dataManager;
                _itemManager = itemManager;
                _platformSettingsManager = platformSettingsManager;
                _localizationManager = localizationManager;
            }

            /// <summary>
            /// Single throws unless exactly one data entry matches the type.
            /// </summary>
            private ShelfItemData GetShelfItemDataForType(ShelfItemType shelfItemType) {
                return _dataManager.ShelfItemDataDB.Items.Single(i => i.ShelfItemType == shelfItemType);
            }

            public ShelfGame Create(ShelfItemType shelfItemType, bool isIncentivisedGame) {
                ShelfGame shelfGame = base.Create();
                ShelfItemData shelfItemData = this.GetShelfItemDataForType(shelfItemType);

                shelfGame._shelfItemType = shelfItemType;
                shelfGame.SetGameIcon(shelfItemData.Icon);
                shelfGame.SetTagActive(false);

                // A gift tag needs a non-empty reward and either a social entry or an incentivised
                // game. Only the first gift item is shown, and nothing if the list is empty.
                if (!string.IsNullOrEmpty(shelfItemData.Reward) && (shelfItemData.IsSocialNetwork || isIncentivisedGame)) {
                    ItemInfoInstance giftItemInstance = _itemManager.CreateGiftItemInstanceList(shelfItemData.Reward).FirstOrDefault();
                    if (giftItemInstance != null) {
                        shelfGame.SetTagGift(giftItemInstance);
                    }
                }

                // This branch needs a non-social entry and, below, a non-incentivised game, so it
                // never overlaps the gift branch above.
                if (!shelfItemData.IsSocialNetwork) {
                    // Shelf types without a matching case fall back to CatCafe for the calendar
                    // lookup.
                    RunawayGame runawayGame = RunawayGame.CatCafe;
                    switch (shelfItemType) {
                        case ShelfItemType.Flutter:
                            runawayGame = RunawayGame.Flutter;
                            break;
                        case ShelfItemType.Splash:
                            runawayGame = RunawayGame.Splash;
                            break;
                        case ShelfItemType.Starlight:
                            runawayGame = RunawayGame.Starlight;
                            break;
                    }

                    if (!isIncentivisedGame) {
                        CalendarEventType calendarEvent = _platformSettingsManager.GetActiveEventTypeForGame(runawayGame);
                        // Event shows the new-event label, and Bonus shows the sale label followed
                        // by "!". Any other event type leaves the tag hidden.
                        switch (calendarEvent) {
                            case CalendarEventType.Event:
                                string newEvent = _localizationManager.GetString(EVENT_LOCALIZATION_KEY);
                                shelfGame.SetTagText(newEvent);
                                break;
                            case CalendarEventType.Bonus:
                                string sale = _localizationManager.GetString(SALE_LOCALIZATION_KEY);
                                shelfGame.SetTagText(sale + "!");
                                break;
                        }
                    }
                }

                return shelfGame;
            }
        }
    }
}
