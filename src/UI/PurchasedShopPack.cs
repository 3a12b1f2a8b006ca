/*
 * Plays the animation that opens a bought shop pack and hands out its contents as flying items. A
 * nested factory places the pack either over the shop card's information panel or at a given spot,
 * and stores the pack data and the transaction receipts. PurchaseSequence then picks a path. When
 * the information UI holds a static card, the pack is pulled off that card; otherwise it scales
 * in, unless it is an FCM pack. Both paths then spawn PurchaseItems through the item factory, fire
 * the caller's callbacks at each stage, and destroy the pack.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using CatCafe.Data;
using CatCafe.Enums;
using CatCafe.Instances;
using CatCafe.Managers;
using CatCafe.UI.UIButton;

using DG.Tweening;

using Talbefen.Extensions;

using UnityEngine;
using UnityEngine.UI;

using Zenject;

using Resources = UnityEngine.Resources;

namespace CatCafe.UI
{
    public class PurchasedShopPack : MonoBehaviour
    {
        [Header("Audio")]
        public AudioEvent PinchPullSFX;
        public AudioEvent PopSFX;
        public AudioEvent ScaleOut;
        public AudioEvent ScaleIn;
        [Tooltip("The delay between when a content item has been spawned / scaled in and when the next content item is spawned")]
        public float MultiItemDelay = 0.5f;
        [Tooltip("The time that the pack spends being pulled / pinched")]
        [Header("Pop Off Animation")]
        public float PullPinchTime = 1f;
        [Tooltip("The y scale tweened to during pulling")]
        public float PullScale = 1.25f;
        [Tooltip("The x scale tweened to during pinching")]
        public float PinchScale = 0.9f;
        [Tooltip("The time it takes for the pack to snap back after being pulled")]
        public float SnapTime = 0.2f;
        [Tooltip("The amount of time the pack bounces for after being pulled")]
        public float BounceTime = 0.4f;
        /// <summary>
        /// Only waited in the composite path, between the pack arriving and scaling out.
        /// </summary>
        [Tooltip("The duration of the pause after the pack has snapped. Onlyused if the pack has multiple contents")]
        public float WaitTime = 1;
        [Tooltip("The time it takes for this shop pack to scale in")]
        [Header("Scale In Animation")]
        public float ScaleInTime = 0.5f;
        private Image _image;
        /// <summary>
        /// Indexed in step with ShopPack.ContentList, so receipt i must belong to content i,
        /// counting skipped entries too.
        /// </summary>
        private IList<TransactionReceiptInstance> acquiredItemsReceipts;
        [Header("Scale Out Animation")]
        [Tooltip("The time it takes this shop pack to scale out")]
        public float ScaleOutEnlargeTime = 0.25f;
        [Tooltip("The time it takes this shop pack to scale out")]
        public float ScaleOutContractTime = 0.5f;
        [Tooltip("The amount this pack is enlarged before contracting again.This value is applied to the packs current scale.")]
        public float ScaleOutEnlargeFactor = 1.2f;
        private PurchaseItem.Factory _purchaseItemFactory;
        private ResourceManager _resourceManager;
        private ShopCardInformationUI _shopCardInformationUI;
        private CurrencyFeedbackManager _currencyFeedbackManager;
        private AudioManager _audioManager;

        /// <summary>
        /// Relies on Awake having filled _image, which happens when the factory instantiates the
        /// pack.
        /// </summary>
        public Sprite Sprite
        {
            set
            {
                _image.sprite = value;
            }
        }

        public ShopPackData ShopPack
        {
            get;
            private set;
        }

        public RectTransform RectTransform => transform as RectTransform;

        /// <summary>
        /// A static card on the information UI means the pack sits on a card and is pulled off it;
        /// otherwise it scales in on its own.
        /// </summary>
        private bool ShouldPopOffCard => _shopCardInformationUI.StaticCard != null;

        [Inject]
        private void Initialize(PurchaseItem.Factory purchaseItemFactory, ResourceManager resourceManager, ShopCardInformationUI shopCardInformationUI, CurrencyFeedbackManager currencyFeedbackManager, AudioManager audioManager)
        {
            _purchaseItemFactory = purchaseItemFactory;
            _resourceManager = resourceManager;
            _shopCardInformationUI = shopCardInformationUI;
            _currencyFeedbackManager = currencyFeedbackManager;
            _audioManager = audioManager;
        }

        private void Awake()
        {
            _image = transform.SearchForNamedChild<Image>("Image");
            _image.preserveAspect = true;
        }

        private void Start()
        {
            SetItemImage();
        }

        /// <summary>
        /// Runs in Start, after a factory has set ShopPack, and replaces any sprite the factory
        /// assigned. With an image path the sprite is returned directly; without one, the resource
        /// manager fills the image itself.
        /// </summary>
        private void SetItemImage()
        {
            if (!string.IsNullOrEmpty(ShopPack.ImagePath))
            {
                _image.sprite = _resourceManager.GetSpriteForShopPackData(ShopPack);
                return;
            }

            _resourceManager.GetSpriteForShopPackDataIntoImage(ShopPack, _image);
        }

        /// <summary>
        /// Callbacks fire in this order: onInAnimationComplete once the pack has arrived,
        /// onContentItemSpawned for each spawned item, onContentItemAnimationComplete for each item
        /// that lands, and onCompleteCallback just before the pack destroys itself. Any of them may
        /// be null.
        /// </summary>
        public void PurchaseSequence(Action onInAnimationComplete = null, Action onContentItemSpawned = null, Action onContentItemAnimationComplete = null, Action onCompleteCallback = null)
        {
            if (ShouldPopOffCard)
            {
                PurchaseSequenceWithPopIn(onInAnimationComplete, onContentItemSpawned, onContentItemAnimationComplete,
                                          onCompleteCallback);
            }
            else
            {
                PurchaseSequenceWithScaleIn(onInAnimationComplete, onContentItemSpawned, onContentItemAnimationComplete,
                                            onCompleteCallback);
            }
        }

        private void PurchaseSequenceWithScaleIn(Action onInAnimationComplete, Action onContentItemSpawned, Action
                                                 onContentItemAnimationComplete, Action onCompleteCallback)
        {
            StartCoroutine(DoPurchaseSequenceWithScaleIn(onInAnimationComplete, onContentItemSpawned,
                                                         onContentItemAnimationComplete, onCompleteCallback));
        }

        private void PurchaseSequenceWithPopIn(Action onInAnimationComplete, Action onContentItemSpawned, Action
                                               onContentItemAnimationComplete, Action onCompleteCallback)
        {
            StartCoroutine(DoPurchaseSequenceWithPopIn(onInAnimationComplete, onContentItemSpawned,
                                                       onContentItemAnimationComplete, onCompleteCallback));
        }

        private IEnumerator DoPurchaseSequenceWithScaleIn(Action onInAnimationComplete, Action onContentItemSpawned,
                                                          Action onContentItemAnimationComplete, Action onCompleteCallback)
        {
            // On this path FCM packs skip the scale-in and so never call onInAnimationComplete.
            if (ShopPack.PackType != ShopPackType.FCM)
            {
                yield return StartCoroutine(DoScaleIn(onInAnimationComplete));
            }

            yield return StartCoroutine(DoSpawnContentsSequence(onContentItemSpawned, onContentItemAnimationComplete,
                                                                onCompleteCallback));
        }

        private IEnumerator DoPurchaseSequenceWithPopIn(Action onInAnimationComplete, Action onContentItemSpawned,
                                                        Action onContentItemAnimationComplete, Action onCompleteCallback)
        {
            // Hides the card's own item image so that only this pack is seen being pulled off.
            // DoSpawnContentsSequence shows it again at the end.
            _shopCardInformationUI.ShopCardInformationCard.ShowItemImage(false);
            yield return StartCoroutine(DoPopOffCard(onInAnimationComplete));
            yield return StartCoroutine(DoSpawnContentsSequence(onContentItemSpawned, onContentItemAnimationComplete,
                                                                onCompleteCallback));
        }

        private IEnumerator DoScaleIn(Action OnScaledIn = null)
        {
            // The scale set by the factory is the target; the pack grows from zero to it.
            Vector3 finalScale = transform.localScale;
            transform.localScale = Vector3.zero;
            _audioManager.PlaySFX(ScaleIn);
            DOTween.Sequence().Append(transform.DOScale(finalScale, ScaleInTime));

            yield return new WaitForSeconds(ScaleInTime);

            if (OnScaledIn != null)
            {
                OnScaledIn();
            }
        }

        private IEnumerator DoScaleOut()
        {
            _audioManager.PlaySFX(ScaleOut);
            var sequence = DOTween.Sequence();
            // Enlarges relative to the current scale, so a scale of 1 becomes 1.2 with the default
            // factor, then contracts to zero. The wait below sums both steps.
            sequence.Append(transform.DOScale(transform.localScale * ScaleOutEnlargeFactor, ScaleOutEnlargeTime).SetEase(Ease.OutExpo));
            sequence.Append(transform.DOScale(0, ScaleOutContractTime).SetEase(Ease.InExpo));

            yield return new WaitForSeconds(ScaleOutEnlargeTime + ScaleOutContractTime);
        }

        private IEnumerator DoPopOffCard(Action OnPoppedOffCard = null)
        {
            // Worked numbers with PullScale 1.25 and a world y of 400: the pull moves to 400 *
            // 1.25 = 500, and the snap goes to 400 * (1 + 0.25 * 2) = 600, twice the pull offset.
            // Both offsets scale with y itself, so a pack at y 0 does not move.
            float startYScale = transform.localScale.y;
            float startXScale = transform.localScale.x;
            float currentPositionY = transform.position.y * PullScale;
            float snapEndYPosition = transform.position.y * (1f + (PullScale - 1f) * 2f);
            _audioManager.PlaySFX(PinchPullSFX);
            Sequence popOffCard = DOTween.Sequence();
            popOffCard.Append(transform.DOScaleY(startYScale * PullScale, PullPinchTime)).SetEase(Ease.OutExpo);
            popOffCard.Join(transform.DOScaleX(startXScale * PinchScale, PullPinchTime)).SetEase(Ease.OutExpo);
            popOffCard.Join(transform.DOMoveY(currentPositionY, PullPinchTime)).SetEase(Ease.OutExpo);

            // The card pops only after the pull has finished.
            yield return new WaitForSeconds(PullPinchTime);

            _shopCardInformationUI.ShopCardInformationCard.Pop();
            _audioManager.PlaySFX(PopSFX);
            Sequence snapBack = DOTween.Sequence();
            snapBack.Append(transform.DOMoveY(snapEndYPosition, SnapTime).SetEase(Ease.OutExpo));
            snapBack.Join(transform.DOScaleY(startYScale, BounceTime).SetEase(Ease.OutBounce));
            snapBack.Join(transform.DOScaleX(startXScale, BounceTime).SetEase(Ease.OutBounce));

            // Waits for the longer of the two tweens; with the defaults that is the 0.4 s bounce,
            // not the 0.2 s snap.
            yield return new WaitForSeconds(Math.Max(BounceTime, SnapTime));

            if (OnPoppedOffCard != null)
            {
                OnPoppedOffCard();
            }
        }

        private IEnumerator DoSpawnContentsSequence(Action onContentItemSpawned, Action onContentItemAnimationComplete,
                                                    Action onCompleteCallback)
        {
            // Taken before DoScaleOut shrinks the pack to zero, so the items spawn at the pack's
            // full scale.
            Vector3 scale = transform.localScale;

            if (ShopPack.IsComposite)
            {
                yield return new WaitForSeconds(WaitTime);
                yield return StartCoroutine(DoScaleOut());
                yield return StartCoroutine(DoSpawnCompositeContentPackItems(scale, onContentItemSpawned,
                                                                             onContentItemAnimationComplete));
            }
            else
            {
                // A single-content pack hides its picture at once, because its one item appears
                // over it and uses the same sprite as its default.
                _image.enabled = false;
                yield return StartCoroutine(DoSpawnSingleContentPackItem(scale, onContentItemSpawned,
                                                                         onContentItemAnimationComplete));
            }

            // Restores the card's item image hidden in the pop-off path; a duration of 0 makes
            // this immediate.
            _shopCardInformationUI.ShopCardInformationCard.FadeItemImage(true, 0.0f);

            if (onCompleteCallback != null)
            {
                onCompleteCallback();
            }

            // Destroying the pack ends the pack's own coroutines but not the items' coroutines,
            // which run on the items' own objects, so items still in flight finish.
            Destroy(gameObject);
        }

        private IEnumerator DoSpawnCompositeContentPackItems(Vector3 scale, Action onContentItemSpawned = null, Action onContentItemAnimationComplete = null)
        {
            // Holds the last spawned item, used after the loop to time the final wait. It stays
            // null when no content was spawned.
            PurchaseItem item = null;

            for (int i = 0; i < ShopPack.ContentList.Count; i++)
            {
                ItemInfoInstance content = ShopPack.ContentList[i];


                // Token and FCMSubscription contents get no flying item and their receipts go
                // unread, but i still advances, so later receipts stay aligned.
                if (content.ItemType != ItemType.Token && content.ItemType != ItemType.FCMSubscription)
                {
                    item = _purchaseItemFactory.Create(content, this, scale, _image.sprite);

                    if (onContentItemSpawned != null)
                    {
                        onContentItemSpawned();
                    }

                    // Read outside the callback, so the lambda captures this iteration's receipt
                    // and content.
                    TransactionReceiptInstance receipt = acquiredItemsReceipts[i];
                    item.AnimateInToStorage(() =>
                        {
                            if (content.ItemType == ItemType.GenericCurrency)
                            {
                                // Only currency items pass their receipt to the currency feedback,
                                // once the item has reached its HUD slot.
                                _currencyFeedbackManager.OnCurrencyFeedback(receipt);
                            }

                            if (onContentItemAnimationComplete != null)
                            {
                                onContentItemAnimationComplete();
                            }
                        });

                    // Spacing between spawns: with the defaults, 0.33 + 1 + 0.5 = 1.83 s, so each
                    // item has scaled in and paused before the next one appears.
                    yield return new WaitForSeconds(item.AnimateInTime + item.PauseDuration + MultiItemDelay);
                }
            }

            if (item != null)
            {
                // Tops up the time after the last spawn to match that item's full run. An item
                // runs for AnimateInTime + PauseDuration + AnimateToTargetTime. The loop already
                // waited AnimateInTime + PauseDuration + MultiItemDelay, so this adds
                // AnimateToTargetTime - MultiItemDelay, which is 0.5 - 0.5 = 0 with the defaults.
                yield return new WaitForSeconds(item.AnimateToTargetTime - MultiItemDelay);
            }
        }

        private IEnumerator DoSpawnSingleContentPackItem(Vector3 scale, Action onContentItemSpawned = null, Action onContentItemAnimationComplete = null)
        {
            // Uses only the first content, so ContentList must hold at least one entry.
            PurchaseItem item = _purchaseItemFactory.Create(ShopPack.ContentList[0], this, scale, _image.sprite);

            if (onContentItemSpawned != null)
            {
                onContentItemSpawned();
            }

            // Fly-only path: the item skips its scale-in, then pauses and flies from the pack's
            // spot.
            item.AnimateToStorage(() =>
                {
                    if (ShopPack.ContentList[0].ItemType == ItemType.GenericCurrency)
                    {
                        _currencyFeedbackManager.OnCurrencyFeedback(acquiredItemsReceipts[0]);
                    }

                    if (onContentItemAnimationComplete != null)
                    {
                        onContentItemAnimationComplete();
                    }
                });


            // Matches the item's pause plus its flight, so the sequence continues as the item
            // lands.
            yield return new WaitForSeconds(item.PauseDuration + item.AnimateToTargetTime);
        }

        public class Factory : Factory<PurchasedShopPack>
        {
            private ShopCardInformationUI _shopCardInformationUI;
            private ResourceManager _resourceManager;

            [Inject]
            private void Initialize(ShopCardInformationUI shopCardInformationUI, ResourceManager resourceManager)
            {
                _shopCardInformationUI = shopCardInformationUI;
                _resourceManager = resourceManager;
            }

            /// <summary>
            /// Sizes and positions the pack to match the image on the shop card information panel,
            /// so it appears to lie on the card. The active card supplies the sprite and the pack
            /// data.
            /// </summary>
            public PurchasedShopPack Create(ShopCard activeCard, Transform parent, IList<TransactionReceiptInstance> acquiredItemsReceipts)
            {
                Vector3 scale = activeCard.transform.localScale;
                Vector3 position = activeCard.ImagePosition;
                PurchasedShopPack purchasedPack = Create();
                RectTransform rectTransform = purchasedPack.transform as RectTransform;
                purchasedPack.transform.SetParent(parent, false);
                rectTransform.sizeDelta = _shopCardInformationUI.ShopCardInformationCard.ImageSizeDelta;
                purchasedPack.transform.localScale = _shopCardInformationUI.ShopCardInformationCard.Scale;
                purchasedPack.transform.position = _shopCardInformationUI.ShopCardInformationCard.ImageMiddle.position;
                // Shown until Start's SetItemImage replaces it from the pack data.
                purchasedPack.Sprite = activeCard.PackContentSprite;
                purchasedPack.ShopPack = activeCard.ShopPackData;
                purchasedPack.acquiredItemsReceipts = acquiredItemsReceipts;
                return purchasedPack;
            }

            /// <summary>
            /// Places the pack at a given world position and scale rather than over the information
            /// card.
            /// </summary>
            public PurchasedShopPack Create(ShopPackData shopPack, Vector3 startScale, Vector3 spawnPosition, Transform parent, IList<TransactionReceiptInstance> acquiredItemsReceipts)
            {
                PurchasedShopPack purchasedPack = Create();
                purchasedPack.transform.SetParent(parent, false);
                purchasedPack.transform.position = spawnPosition;
                purchasedPack.transform.localScale = startScale;

                // Without an image path, a composite pack shows its first content's sprite, and
                // any other pack shows the sprite for its own ID. For composites, ContentList[0]
                // must exist. Start later reloads the image through SetItemImage.
                if (string.IsNullOrEmpty(shopPack.ImagePath))
                {
                    if (shopPack.IsComposite)
                    {
                        ItemInfoInstance firstContent = shopPack.ContentList[0];
                        _resourceManager.GetSpriteForID(firstContent.ItemID, purchasedPack._image);
                    }
                    else
                    {
                        _resourceManager.GetSpriteForID(shopPack.ID, purchasedPack._image);
                    }
                }
                else
                {
                    purchasedPack.Sprite = Resources.Load<Sprite>(shopPack.ImagePath);
                }

                purchasedPack.ShopPack = shopPack;

                purchasedPack.acquiredItemsReceipts = acquiredItemsReceipts;

                return purchasedPack;
            }

            /// <summary>
            /// Works the same way as the ShopPackData overload, taking the pack data from the shop
            /// item.
            /// </summary>
            public PurchasedShopPack Create(ShopItemInstance shopPack, Vector3 startScale, Vector3 spawnPosition, Transform parent, IList<TransactionReceiptInstance> acquiredItemsReceipts)
            {
                PurchasedShopPack purchasedPack = Create();
                purchasedPack.transform.SetParent(parent, false);
                purchasedPack.transform.position = spawnPosition;
                purchasedPack.transform.localScale = startScale;

                if (string.IsNullOrEmpty(shopPack.ShopPackData.ImagePath))
                {
                    if (shopPack.ShopPackData.IsComposite)
                    {
                        ItemInfoInstance firstContent = shopPack.ShopPackData.ContentList[0];
                        _resourceManager.GetSpriteForID(firstContent.ItemID, purchasedPack._image);
                    }
                    else
                    {
                        _resourceManager.GetSpriteForID(shopPack.ShopPackData.ID, purchasedPack._image);
                    }
                }
                else
                {
                    purchasedPack.Sprite = Resources.Load<Sprite>(shopPack.ShopPackData.ImagePath);
                }

                purchasedPack.ShopPack = shopPack.ShopPackData;

                purchasedPack.acquiredItemsReceipts = acquiredItemsReceipts;

                return purchasedPack;
            }
        }
    }
}
