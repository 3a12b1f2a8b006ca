/*
 * Shows one item from a bought shop pack flying from the pack's spot to the HUD element that holds
 * it. The nested factory builds each item. It copies the pack's parent, size and position, stores
 * the contents and default sprite, and fixes the destination from a lookup table filled once when
 * the factory is injected. Awake then finds the child widgets, and Start fills them from Contents.
 * A caller then starts either the scale-in-then-fly path or the fly-only path. Both paths end by
 * destroying the item and then calling the callback.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using CatCafe.Enums;
using CatCafe.Instances;
using CatCafe.Managers;
using CatCafe.UI.CatInventory;
using CatCafe.UI.Panel;
using CatCafe.UI.UIButton;

using DG.Tweening;

using Talbefen.Extensions;

using UnityEngine;
using UnityEngine.UI;

using Zenject;

using Object = UnityEngine.Object;

namespace CatCafe.UI
{
    public class PurchaseItem : MonoBehaviour
    {
        [Header("Audio")]
        public AudioEvent ScaleInSFX;
        public AudioEvent ToStorageSFX;
        [Tooltip("The amount of time it takes for the item to animate in")]
        public float AnimateInTime = 0.33f;
        [Tooltip("The duration of the pause after the item has animated in")]
        public float PauseDuration = 1;
        [Tooltip("The amount of item it takes for the item to animate to its destination")]
        public float AnimateToTargetTime = 0.5f;
        /// <summary>
        /// Shown until the type-specific sprite lookup in LoadSprite fills the image, and kept for
        /// item types it has no case for. The factory sets it from the pack's image.
        /// </summary>
        private Sprite _defaultSprite;
        private ResourceManager _resourceManager;
        private AudioManager _audioManager;
        private Image _itemImage;
        private Text _quantity;
        private ParticleSystem _cloudPuffParticleSystem;
        private DataManager _dataManager;
        /// <summary>
        /// Must be set before Start runs, because Refresh and both animation paths read it without
        /// a null check. The factory sets it right after instantiation.
        /// </summary>
        public ItemInfoInstance Contents { get; set; }
        /// <summary>
        /// A world position taken once at creation. The item flies to this point even if the target
        /// element moves later.
        /// </summary>
        public Vector2 Destination { get; set; }

        [Inject]
        private void Initialize(ResourceManager resourceManager, AudioManager audioManager, DataManager dataManager)
        {
            _resourceManager = resourceManager;
            _audioManager = audioManager;
            _dataManager = dataManager;
        }

        /// <summary>
        /// Looks up children by name, so the prefab must hold children called Image, Quantity and
        /// CloudPuffParticleSystem.
        /// </summary>
        private void Awake()
        {
            _itemImage = transform.SearchForNamedChild<Image>("Image");
            _quantity = transform.SearchForNamedChild<Text>("Quantity");
            _cloudPuffParticleSystem = transform.SearchForNamedChild<ParticleSystem>("CloudPuffParticleSystem");
        }
        private void Start()
        {
            Refresh();
        }

        /// <summary>
        /// Picks the pop-in sound by content: a currency gets its own collect sound, and every
        /// other type gets the generic one. This overwrites the inspector value on the item.
        /// </summary>
        public void AnimateInToStorage(Action OnCompleteCallback = null)
        {
            switch (Contents.ItemType)
            {
                case ItemType.GenericCurrency:
                    ScaleInSFX = _resourceManager.GetAudioEventFromCollectCurrency(Contents.Currency);
                    break;
                default:
                    ScaleInSFX = AudioEvent.CollectItem;
                    break;
            }

            StartCoroutine(DOAnimateInToStorage(OnCompleteCallback));
        }

        /// <summary>
        /// Skips the scale-in, so ScaleInSFX and AnimateInTime go unused on this path; only the
        /// pause and the flight run.
        /// </summary>
        public void AnimateToStorage(Action OnCompleteCallback = null)
        {
            StartCoroutine(DoAnimateToStorage(OnCompleteCallback));
        }

        public void Refresh()
        {
            LoadSprite();

            _quantity.text = Contents.Quantity.ToString();
            // A quantity of 1 or less hides the count, so a single item shows only its picture.
            if (Contents.Quantity <= 1)
            {
                _quantity.gameObject.SetActive(false);
            }
        }

        private void LoadSprite()
        {
            // Reset first, so a type without a case, or a lookup that fills the image later, shows
            // the default meanwhile.
            _itemImage.sprite = _defaultSprite;

            switch (Contents.ItemType)
            {
                case ItemType.CatUpgradeItem:
                    _resourceManager.GetSpriteFromUpgradeItemIntoImage(Contents.ItemID, _itemImage);
                    break;
                case ItemType.Furniture:
                    _resourceManager.GetPreviewOrDefaultCustomisationSprite(Contents.ItemID, sprite => { _itemImage.sprite = sprite; });
                    break;
                case ItemType.GenericCurrency:
                    _resourceManager.GetCurrencySpriteIntoImage(Contents.Currency, _itemImage);
                    break;
                case ItemType.Cats:
                    // A cat is looked up by ID in the cat database to get the resource tag that
                    // the portrait lookup needs.
                    string catResourceTag = _dataManager.CatsDB.GetByID(Contents.ItemID).ResourceTag;
                    _resourceManager.GetCatPortraitIntoImage(catResourceTag, _itemImage);
                    break;
            }
        }

        private IEnumerator DOAnimateInToStorage(Action onCompleteCallback = null)
        {
            yield return StartCoroutine(DoAnimateIn());
            yield return StartCoroutine(DoAnimateToStorage(onCompleteCallback));
        }

        private IEnumerator DoAnimateIn()
        {
            _audioManager.PlaySFX(ScaleInSFX);

            // Whatever scale the factory set becomes the tween target; the item starts at zero and
            // grows to it over AnimateInTime.
            Vector3 finalScale = transform.localScale;
            transform.localScale = Vector3.zero;


            _cloudPuffParticleSystem.Play();

            DOTween.Sequence().Append(transform.DOScale(finalScale, AnimateInTime));

            // Waits as long as the tween runs, so the caller resumes when the grow ends without
            // tracking the tween itself.
            yield return new WaitForSeconds(AnimateInTime);
        }

        private IEnumerator DoAnimateOut()
        {
            _audioManager.PlaySFX(ToStorageSFX);

            var sequence = DOTween.Sequence();
            // X and Y tween separately with different eases, so the path bends. X covers most of
            // its distance early (OutCubic) while Y starts slowly (InSine), and the item shrinks
            // to nothing along the way.
            sequence.Append(transform.DOMoveX(Destination.x, AnimateToTargetTime).SetEase(Ease.OutCubic));
            sequence.Join(transform.DOMoveY(Destination.y, AnimateToTargetTime).SetEase(Ease.InSine));
            sequence.Join(transform.DOScale(0, AnimateToTargetTime).SetEase(Ease.InCubic));
            yield return new WaitForSeconds(AnimateToTargetTime);
        }

        private IEnumerator DoAnimateToStorage(Action OnCompleteCallback = null)
        {
            yield return new WaitForSeconds(PauseDuration);

            yield return StartCoroutine(DoAnimateOut());


            // Unity defers Destroy to the end of the frame, so the callback below still runs.
            Destroy(gameObject);

            if (OnCompleteCallback != null)
            {
                OnCompleteCallback();
            }
        }

        public class Factory : Factory<PurchaseItem>
        {
            [Inject]
            private void Initialize()
            {
                FindDestinations();
            }

            /// <summary>
            /// Keys are boxed enums of two types. A boxed ItemType never equals a boxed Currency,
            /// so both kinds share one dictionary without clashing.
            /// </summary>
            private Dictionary<object, Transform> destinations = new Dictionary<object, Transform>();

            private void FindDestinations()
            {
                // Each FindObjectOfType must find its object when the factory is injected, or the
                // member access throws. Cats and upgrade items share the cat inventory button, and
                // event boosters share the XP slot.
                destinations.Add(ItemType.CatUpgradeItem, Object.FindObjectOfType<CatInventoryButtonDisplay>().transform);
                destinations.Add(ItemType.Furniture, Object.FindObjectOfType<FurnitureInventoryButtonDisplay>().transform);
                destinations.Add(Currency.Tokens, Object.FindObjectOfType<StatusPanel>().Furniture);
                destinations.Add(Currency.HC, Object.FindObjectOfType<StatusPanel>().HC);
                destinations.Add(Currency.SC, Object.FindObjectOfType<StatusPanel>().SC);
                destinations.Add(Currency.XP, Object.FindObjectOfType<StatusPanel>().XP);
                destinations.Add(ItemType.Cats, Object.FindObjectOfType<CatInventoryButtonDisplay>().transform);
                destinations.Add(ItemType.Delivery, Object.FindObjectOfType<DeliveryButtonDisplay>().transform);
                destinations.Add(ItemType.EventBooster, Object.FindObjectOfType<StatusPanel>().XP);
            }

            public PurchaseItem Create(ItemInfoInstance contents, PurchasedShopPack purchasedPack, Vector3 scale, Sprite defaultSprite)
            {
                PurchaseItem item = Create();
                RectTransform itemRectTransform = item.transform as RectTransform;
                item.Contents = contents;

                // Parents the item to the pack's parent without keeping world position, then
                // copies the pack's size and world position so the item appears exactly over it.
                item.transform.SetParent(purchasedPack.transform.parent, false);
                itemRectTransform.sizeDelta = purchasedPack.RectTransform.rect.size;
                item.transform.position = purchasedPack.transform.position;
                item.transform.localScale = scale;
                item._defaultSprite = defaultSprite;
                // A generic currency goes to the HUD slot for its specific currency, and other
                // types go to the slot for their ItemType. A key missing from the table, such as
                // Token, throws KeyNotFoundException.
                object key = contents.ItemType;
                if (contents.ItemType == ItemType.GenericCurrency)
                {
                    key = contents.Currency;
                }
                item.Destination = destinations[key].position;

                return item;
            }
        }
    }
}
