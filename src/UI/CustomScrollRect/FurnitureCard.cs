/*
 * A scroll-list card for one stored furniture item. It shows a rarity border, a portrait, a
 * localized title, and either a quantity or a cost, and it locks by player level; dragged out, it
 * spawns furniture or a wall/floor customisation preview. Injection caches the managers and finds
 * every child element, so the lookups are done before Start. The Factory sets ItemInstance and
 * _referencedFurnitureData, both of which Start's RefreshCardFields needs. RefreshCardFields
 * decides LevelLocked, and the pointer overrides check that value to block drags and selection.
 * Update hides the card's image while it sits horizontally outside the camera view.
 */
using CatCafe.Data;
using CatCafe.Enums;
using CatCafe.Behaviours;
using CatCafe.Instances;
using CatCafe.Localization;
using CatCafe.Managers;
using DG.Tweening;
using Runaway.Extensions;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Zenject;

namespace CatCafe.UI.CustomScrollRect
{
    public class FurnitureCard : ScrollRectCard
    {
        private FurnitureManager               _furnitureManager;
        private EnvironmentCustomisationManager _environmentCustomisationManager;

        private ResourceManager _resourceManager;

        private Transform _imageRoot;
        private Image     _portrait;
        private Transform _quantityRoot;

        private RectTransform _rectTransform;
        private Image         _quantityBacking;
        private Text          _quantityLabel;
        private Image         _border;

        private Camera _mainCamera;
        private Transform _costArea;
        private Text      _costLabel;

        private Transform      _lockedArea;
        private Image          _lockImage;
        private Text           _levelUnlockedText;
        private Text      _title;
        private LocalizedText _localizedTitle;

        /// <summary>
        /// Filled by the Factory from the item's ID; the refresh, quantity and removal code all
        /// read it directly.
        /// </summary>
        public FurnitureItemData   _referencedFurnitureData;
        private InventoryManager    _inventoryManager;

        /// <summary>
        /// Set and cleared only in RefreshCardFields, and checked by OnEndDrag, OnPointerDown and
        /// OnPointerUp.
        /// </summary>
        public bool LevelLocked;

        [Inject]
        void Initialise(FurnitureManager furnitureManager, EnvironmentCustomisationManager environmentCustomisationManager,
            InventoryManager inventoryManager, ResourceManager resourceManager)
        {
            _furnitureManager             = furnitureManager;
            _environmentCustomisationManager = environmentCustomisationManager;
            _inventoryManager             = inventoryManager;
            _resourceManager              = resourceManager;

            _imageRoot                   = transform.SearchForNamedChild("ImageRoot");
            _portrait                    = _imageRoot.SearchForNamedChild<Image>("Portrait");
            _quantityRoot                = _imageRoot.SearchForNamedChild("Quantity");
            _rectTransform               = GetComponent<RectTransform>();
            _quantityBacking             = _quantityRoot.SearchForNamedChild<Image>("QuantityBacking");;
            _quantityLabel               = _quantityRoot.SearchForNamedChild<Text>("QuantityText");;
            _border                      = _imageRoot.SearchForNamedChild<Image>("BG/BorderImage");;
            // The main camera is cached once here and used by Update every frame.
            _mainCamera                  = Camera.main;

            _costArea                    = _imageRoot.SearchForNamedChild("CostArea");
            _costLabel                   = _costArea.SearchForNamedChild<Text>("CostText");;

            _title                       = _imageRoot.SearchForNamedChild<Text>("Title/TitleText");
            _localizedTitle              = _title.GetComponent<LocalizedText>();

            _lockedArea                  = _imageRoot.SearchForNamedChild("LockedHolder");
            _lockImage                   = _imageRoot.SearchForNamedChild<Image>("LockImage");
            _levelUnlockedText           = _lockedArea.SearchForNamedChild<Text>("UnlockedLevelText");
            soundEventDragOut = AudioEvent.TakeOutCustomisation;

        }

        void Update()
        {
            var furnitureInWorldPositionViewportX = _mainCamera.WorldToViewportPoint(transform.position).x;
            // sizeDelta is treated as a screen point and converted, so its x gives the card width
            // as a viewport fraction. For example, a 200-pixel card on a 1000-pixel screen gives
            // 0.2: centred at x = -0.1 it stays shown (-0.1 + 0.2 = 0.1), and centred at -0.25 it
            // is hidden.
            var halfCardSize = _mainCamera.ScreenToViewportPoint(_rectTransform.sizeDelta).x;

            if (furnitureInWorldPositionViewportX + halfCardSize < 0 || furnitureInWorldPositionViewportX - halfCardSize > 1)
            {
                // Only the image root is hidden, so the card keeps its place in the list and
                // Update keeps running.
                _imageRoot.gameObject.SetActive(false);
            }
            else
            {
                _imageRoot.gameObject.SetActive(true);
            }
        }

        public override void OnEndDrag(PointerEventData eventData)
        {
            if (LevelLocked) return;
            base.OnEndDrag(eventData);
        }

        public override void OnPointerDown(PointerEventData eventData)
        {

            // The base handler runs first; for a locked card the container's current selection is
            // then cleared so this card is not left selected.
            base.OnPointerDown(eventData);
            if (LevelLocked)
            {
                _container._currentSelected = null;
            }
        }

        public override void OnPointerUp(PointerEventData eventData)
        {
            if (LevelLocked) return;
            base.OnPointerUp(eventData);
        }

        public override void OnDrag(PointerEventData eventData)
        {
            base.OnDrag(eventData);
        }

        public override void RemoveCard(PointerEventData data)
        {
            // The transform is reset before either branch, even when nothing is created.
            ResetTransform();

            // When CanCreateFurnitureFromData passes, creation uses a false flag and the quantity
            // labels are refreshed; only this branch refreshes them. WorldWall and WorldFloor
            // items get a customisation preview instead of world furniture.
            if (_furnitureManager.CanCreateFurnitureFromData(_referencedFurnitureData))
            {
                //Do not create if is a customisable
                if (_referencedFurnitureData.FurnitureType == FurnitureType.WorldWall ||
                    _referencedFurnitureData.FurnitureType == FurnitureType.WorldFloor)
                {
                    var preview = _environmentCustomisationManager.CreateCustomisablePreview(_referencedFurnitureData, false);
                    preview.PickUp(data, this);
                }
                else
                {
                    var instanceBehaviour =  (FurnitureBehaviour)_furnitureManager.CreateFurnitureInWorldFromData(_referencedFurnitureData, false).Behaviour;
                    instanceBehaviour.PickUp(data, this);
                }

                RefreshQuantityLabels();
            }
            else if (_referencedFurnitureData.ObtainMethod == FurnitureObtainMethod.Standard)
            {
                //Do not create if is a customisable
                if (_referencedFurnitureData.FurnitureType == FurnitureType.WorldWall ||
                    _referencedFurnitureData.FurnitureType == FurnitureType.WorldFloor)
                {
                    var preview = _environmentCustomisationManager.CreateCustomisablePreview(_referencedFurnitureData, true);
                    preview.PickUp(data, this);
                }
                else
                {
                    var instanceBehaviour = (FurnitureBehaviour)_furnitureManager.CreateFurnitureInWorldFromData(_referencedFurnitureData, true).Behaviour;
                    instanceBehaviour.PickUp(data, this);
                }
            }
        }

        protected override void Start()
        {
            base.Start();
            RefreshCardFields();
            _title.color = ColourReference.GetColour(ColourEnum.BrownColourText);
        }

        public override void RefreshCardFields()
        {
            // The lock is only set while not already locked, and is cleared once the player reaches
            // the unlock level. A card stays usable below the unlock level while stored copies exist
            // and none is in the world.
            if ((_inventoryManager.GetPlayerLevel() < _referencedFurnitureData.LevelUnlocked) && !LevelLocked)
            {
                // ItemInstance must be a FurnitureStorageInstance for this cast and the one in
                // RefreshQuantityLabels.
                var storageInstance = (FurnitureStorageInstance)ItemInstance;
                if (storageInstance.Quantity <= 0 || storageInstance.IsInWorld)
                {
                    // Below player level 3 the card is hidden instead of locked, and LevelLocked
                    // stays false. With an unlock level of 5 and no stock, a level 2 player sees
                    // no card and a level 4 player sees a locked one.
                    if (_inventoryManager.GetPlayerLevel() < 3)
                    {
                        gameObject.SetActive(false);
                        return;
                    }

                    LevelLocked = true;
                }
            }
            else if (_inventoryManager.GetPlayerLevel() >= _referencedFurnitureData.LevelUnlocked)
            {
                LevelLocked = false;
            }

            // The base refresh runs after the lock state is settled.
            base.RefreshCardFields();

            Color color = ColourReference.GetColourFromItemRarity(_referencedFurnitureData.Rarity);
            
            // A common-rarity colour is swapped for the same brown that Start gives the title.
            if (color == ColourReference.GetColourFromItemRarity(ItemRarity.Common))
            {
                color = ColourReference.GetColour(ColourEnum.BrownColourText);
            }

            _border.color    = color;

            // Both branches use GetSpriteFromFurnitureID; only the key passed to it differs.
            if (_referencedFurnitureData.PreviewResourcePath == "-")
            {
                //If the id does not match an image, we need to use the model to get the sprite
                _portrait.sprite = _resourceManager.GetSpriteFromFurnitureID(_referencedFurnitureData.ID);
            }
            else
            {
                //Use the preview provided in the data, it has a matching image file
                _portrait.sprite = _resourceManager.GetSpriteFromFurnitureID(_referencedFurnitureData.PreviewResourcePath);
            }

            _localizedTitle.Key = _referencedFurnitureData.Name;
            // UpdateLabel is called after changing Key so the new text is displayed.
            _localizedTitle.UpdateLabel();

            RefreshQuantityLabels();

            if (LevelLocked)
            {
                _lockedArea.gameObject.SetActive(true);
                _lockImage.gameObject.SetActive(true);
                // A zero-duration DOFade sets the alpha immediately; locked portraits are shown at
                // half alpha.
                _portrait.DOFade(0.5f, 0f);
                _costArea.gameObject.SetActive(false);
                _quantityRoot.gameObject.SetActive(false);
                // The unlock level is appended to the label's existing text.
                _levelUnlockedText.text += " " + _referencedFurnitureData.LevelUnlocked;
            }
            else
            {
                // Unlocked cards get their portrait back at full alpha.
                _portrait.DOFade(1.0f, 0f);
                _lockImage.gameObject.SetActive(false);
                _lockedArea.gameObject.SetActive(false);
            }
        }

        public void RefreshQuantityLabels()
        {
            var storageInstance = (FurnitureStorageInstance) ItemInstance;

            // With no stock, non-Standard items show a "0" badge and return without touching the
            // cost area. Standard items hide the badge and show the cost, grouped by the current
            // culture, e.g. 1,500.
            if (storageInstance.Quantity == 0)
            {
                if (_referencedFurnitureData.ObtainMethod != FurnitureObtainMethod.Standard)
                {
                    _quantityRoot.gameObject.SetActive(true);
                    _quantityBacking.gameObject.SetActive(true);
                    _quantityLabel.text = storageInstance.Quantity.ToString("n0");
                    return;
                }

                _quantityRoot.gameObject.SetActive(false);
                _quantityBacking.gameObject.SetActive(false);
                _costArea.gameObject.SetActive(true);
                _costLabel.text = _referencedFurnitureData.Cost.ToString("n0");
                return;
            }

            // One-off items that are in stock show neither a quantity nor a cost.
            if (_referencedFurnitureData.OneOff)
            {
                _quantityRoot.gameObject.SetActive(false);
                _costArea.gameObject.SetActive(false);
                return;
            }

            // Any other stocked item shows its count and hides the cost.
            _quantityRoot.gameObject.SetActive(true);
            _quantityBacking.gameObject.SetActive(true);
            _quantityLabel.text = storageInstance.Quantity.ToString("n0");
            _costArea.gameObject.SetActive(false);
        }

        public class Factory : Factory<FurnitureCard>
        {
            DataManager _dataManager;
            
            [Inject]
            public void Initialise(DataManager dataManager)
            {
                _dataManager = dataManager;
            }

            public FurnitureCard Create(ItemInstance itemInstance)
            {
                var card = Create();
                card.ItemInstance    = itemInstance;
                // The data is looked up by the instance's ItemID at creation, before Start uses
                // it.
                card._referencedFurnitureData = _dataManager.FurnitureDB.GetByID(itemInstance.ItemID);
                return card;
            }
        }
    }
}
