/*
 * Lets the player drag a furniture preview across the scene and drop it to place or buy it. A
 * factory fills in the furniture data, purchase flag, sprite and camera. Start then asks
 * EnvironmentCustomisationManager to show the preview, and dragging tints it by whether the
 * pointer lies in an unlocked area. Releasing applies the preview, resets it, or opens a purchase
 * dialogue whose answer is handled in PurchaseFurnitureDismissHandler. The preview object is
 * destroyed at the end of every drag.
 */
using CatCafe.Data;
using CatCafe.Enums;
using CatCafe.Managers;
using CatCafe.UI;
using CatCafe.UI.Effects;
using UnityEngine;
using UnityEngine.EventSystems;
using Zenject;

namespace CatCafe.Behaviours.Environment
{
    public class CustomisablePreview : InteractableBehaviour
    {
        /// <summary>
        /// Passed as the text argument to the floaty text factory when the item is not affordable.
        /// </summary>
        const string TOOLTIP_NEED_MORE_TOKENS = "TOOLTIP_NEED_MORE_TOKENS";

        EnvironmentCustomisationManager _environmentCustomisationManager;
        ExpansionManager _expansionManager;
        FurnitureManager _furnitureManager;
        FloatyTextBehaviour.Factory _floatyTextFactory;
        LocalizationManager _localizationManager;
        ModalDialogueManager _modalDialogueManager;
        AudioManager _audioManager;

        SpriteRenderer _previewSprite;
        FurnitureItemData _customisationData;
        /// <summary>
        /// True when dropping should buy the item through a confirmation dialogue; false when
        /// dropping simply applies the preview.
        /// </summary>
        bool _purchasePreview;
        Camera _mainCamera;


        [Inject]
        void Initialise(EnvironmentCustomisationManager environmentCustomisationManager, ExpansionManager expansionManager,
                        FurnitureManager furnitureManager, FloatyTextBehaviour.Factory floatyTextFactory, LocalizationManager localizationManager,
                        ModalDialogueManager modalDialogueManager, AudioManager audioManager)
        {
            _environmentCustomisationManager = environmentCustomisationManager;
            _expansionManager = expansionManager;
            _furnitureManager = furnitureManager;
            _floatyTextFactory = floatyTextFactory;
            _localizationManager = localizationManager;
            _modalDialogueManager = modalDialogueManager;
            _audioManager = audioManager;
        }

        protected override void Start()
        {
            base.Start();

            // Relies on Factory.Create having filled _customisationData, which happens before
            // Unity calls Start.
            _environmentCustomisationManager.PreviewEnvironmentFurniture(_customisationData);
        }

        public override void OnBeginDrag(PointerEventData data)
        {
            base.OnBeginDrag(data);
        }

        public override void OnDrag(PointerEventData data)
        {
            base.OnDrag(data);
            // Casting to Vector2 drops the depth, so the preview sits at z 0 under the pointer.
            transform.position = (Vector2)_mainCamera.ScreenToWorldPoint(data.position);

            if(CanPlaceHere())
            {
                _previewSprite.color = Color.white;
            }
            else
            {
                _previewSprite.color = Color.red;
            }
        }

        public override void OnEndDrag(PointerEventData data)
        {
            base.OnEndDrag(data);

            // Three outcomes: outside the unlocked area everything resets; inside it, a purchase
            // preview asks for confirmation if affordable or shows a warning and resets if not,
            // and a plain preview is applied at once.
            if(CanPlaceHere())
            {
                if(_purchasePreview)
                {
                    if(_furnitureManager.CanAffordFurnitureFromData(_customisationData))
                    {
                        // buy this furniture
                        string title = _localizationManager.GetString("DIALOGUE_PURCHASE_FURNITURE_TITLE");
                        string descriptionTemplate = _localizationManager.GetString("DIALOGUE_PURCHASE_FURNITURE_DESCRIPTION");
                        string furnitureName= _localizationManager.GetString(_customisationData.Name);
                        // The description template receives the localised furniture name as {0}
                        // and its cost as {1}.
                        string description = string.Format(descriptionTemplate, furnitureName, _customisationData.Cost);
                        _modalDialogueManager.CreateNotificationDialogue(title, description, true, PurchaseFurnitureDismissHandler);
                    }
                    else
                    {
                        // reset furniture
                        _floatyTextFactory.Create(TOOLTIP_NEED_MORE_TOKENS, transform.position, 2.5f, null, true);
                        _environmentCustomisationManager.ResetEnvironmentFurniture();
                    }
                }
                else
                {
                    // place down
                    _environmentCustomisationManager.ApplyEnvironmentPreviewFurniture();
                }
            }
            else
            {
                // reset position
                _environmentCustomisationManager.ResetEnvironmentFurniture();
            }

            // Runs on every path; in the purchase case the final apply or reset happens later in
            // the dialogue callback.
            Destroy(gameObject);
        }

        void PurchaseFurnitureDismissHandler(bool accepted)
        {
            if(accepted)
            {
                // The preview is applied before BuyCustomisation is called, and the drop sound
                // plays only on acceptance.
                _environmentCustomisationManager.ApplyEnvironmentPreviewFurniture();
                _environmentCustomisationManager.BuyCustomisation(_customisationData);
                _audioManager.PlaySFX(AudioEvent.DropCustomisation);
            }
            else
            {
                _environmentCustomisationManager.ResetEnvironmentFurniture();
            }
        }

        public void PickUp(PointerEventData data, UI.CustomScrollRect.FurnitureCard card)
        {
            Vector3 mousePos = _mainCamera.ScreenToWorldPoint(data.position);
            transform.position = mousePos;

            // Making this object the pointer's drag target lets the event system send the rest of
            // the drag already in progress to OnDrag and OnEndDrag here.
            data.pointerDrag = gameObject;
        }

        bool CanPlaceHere()
        {
            // Placement validity depends only on the preview's position lying inside the unlocked
            // expansion area.
            return _expansionManager.UnlockedAreaContains(transform.position);
        }

        public class Factory : Factory<CustomisablePreview>
        {
            ResourceManager _resourceManager;

            [Inject]
            void Initialize(ResourceManager resourceManager)
            {
                _resourceManager = resourceManager;
            }

            /// <summary>
            /// Fills every field that Start and the drag handlers rely on, including caching
            /// Camera.main for screen-to-world conversion; the sprite is looked up from
            /// ResourceManager by the furniture's ID.
            /// </summary>
            public CustomisablePreview Create(FurnitureItemData customisationData, bool purchasePreview)
            {
                var preview = base.Create();
                preview._customisationData = customisationData;
                preview._purchasePreview = purchasePreview;
                preview._previewSprite = preview.GetComponent<SpriteRenderer>();
                preview._previewSprite.sprite = _resourceManager.GetPreviewOrDefaultSpriteFromFurnitureID(customisationData.ID);
                preview._mainCamera = Camera.main;

                return preview;
            }
        }
    }
}
