/*
 * Handles ShopManager's purchase-complete event. It plays a purchase animation for the bought
 * pack, and for packs priced in real currency it also plays a sound and opens a localized
 * thank-you notification. The animation starts from the card shown in ShopCardInformationUI when
 * that card is the one bought and the pack type is not FCM, and from the Spawn point otherwise.
 * When the animation ends and the information view is active, the owned quantity is refreshed; if
 * the pack contains cats, the modal and the view are closed and each cat is unlocked with
 * feedback.
 */
using System.Collections;
using System.Collections.Generic;
using CatCafe.Data;
using CatCafe.Enums;
using CatCafe.Events;
using CatCafe.Instances;
using CatCafe.Managers;
using CatCafe.UI.UIButton;
using CatCafe.UIControllers;
using DG.Tweening;
using Runaway.Extensions;
using UnityEngine;
using UnityEngine.UI;
using Zenject;
using System.Linq;

namespace CatCafe.UI
{
    public class SuccessfulPurchaseUI : MonoBehaviour
    {
        /// <summary>
        /// Localization keys for the thank-you dialog's title and description.
        /// </summary>
        const string THANKS_TITLE = "SHOP_THANKS_TITLE";
        const string THANKS_DESCRIPTION = "SHOP_THANKS_DESCRIPTION";

        [Tooltip("RectTransform that marks where items will be spawned")]
        public RectTransform Spawn;

        [Header("Audio")]
        public AudioEvent ThanksModalSpawnSFX;

        ShopManager _shopManager;
        DataManager _dataManager;

        private PurchasedShopPack.Factory _purchasedShopPackFactory;
        private ModalDialogueManager _modalDialogueManager;
        private ShopCardInformationUI _shopCardInformationUI;
        LocalizationManager _localizationManager;
        AudioManager _audioManager;
        CatManager _catManager;

        [Inject]
        private void Initialize(ShopManager shopManager, DataManager dataManager, ModalDialogueManager modalDialogueManager, ShopCardInformationUI shopCardInformationUI, PurchasedShopPack.Factory purchasedShopPackFactory, LocalizationManager localizationManager, AudioManager audioManager, CatManager catManager)
        {
            _shopManager = shopManager;
            _dataManager = dataManager;

            _modalDialogueManager = modalDialogueManager;
            _shopCardInformationUI = shopCardInformationUI;
            _purchasedShopPackFactory = purchasedShopPackFactory;
            _localizationManager = localizationManager;
            _audioManager = audioManager;
            _catManager = catManager;

            // Subscribes at injection time; a C# event handler runs whether or not this GameObject
            // is active.
            _shopManager.OnPurchaseComplete += _shopManager_OnPurchaseComplete;
        }

        /// <summary>
        /// An event carries either a ShopItemInstance or only a pack ID; in the ID case, the pack
        /// data is looked up in ShopPackDB. Both branches then run the same real-currency check.
        /// </summary>
        private void _shopManager_OnPurchaseComplete(object sender, ShopEventArgs e)
        {
            if (e.PackInstance != null)
            {
                ShowPurchaseAnimation(e.PackInstance, e.AcquiredItemsReceipts);

                // Only real-money purchases get the sound and the notification dialog, and false
                // is passed as its deniability flag.
                if (e.PackInstance.ShopPackData.PriceCurrency == Currency.RealCurrency)
                {
                    var title = _localizationManager.GetString(THANKS_TITLE);
                    var description = _localizationManager.GetString(THANKS_DESCRIPTION);
                    _audioManager.PlaySFX(ThanksModalSpawnSFX);
                    _modalDialogueManager.CreateModalDialogueWithTitleAndDescriptionAndDeniability(title, description, false, ModalDialogueType.Notification);
                }
            }
            else
            {
                var shopPackData = _dataManager.ShopPackDB.GetByID(e.PackID);
                ShowPurchaseAnimation(shopPackData, e.AcquiredItemsReceipts);

                if (shopPackData.PriceCurrency == Currency.RealCurrency)
                {
                    var title = _localizationManager.GetString(THANKS_TITLE);
                    var description = _localizationManager.GetString(THANKS_DESCRIPTION);
                    _audioManager.PlaySFX(ThanksModalSpawnSFX);
                    _modalDialogueManager.CreateModalDialogueWithTitleAndDescriptionAndDeniability(title, description, false, ModalDialogueType.Notification);
                }
            }
        }

        /// <summary>
        /// Pack-data overload. If the information view's card shows the same pack ID, for example
        /// pack 12 open and pack 12 bought, and the pack is not FCM, the animation starts from that
        /// card. Otherwise a new pack is created at Spawn with Vector3.one under this transform.
        /// </summary>
        private void ShowPurchaseAnimation(ShopPackData shopPack, IList<TransactionReceiptInstance> acquiredItemsReceipts)
        {
            PurchasedShopPack purchasedShopPack;

            if (_shopCardInformationUI.StaticCard != null && _shopCardInformationUI.StaticCard.ShopPackID == shopPack.ID && shopPack.PackType != ShopPackType.FCM)
            {
                purchasedShopPack = _purchasedShopPackFactory.Create(_shopCardInformationUI.StaticCard, transform, acquiredItemsReceipts);
            }
            else
            {
                purchasedShopPack = _purchasedShopPackFactory.Create(shopPack, Vector3.one, Spawn.position, transform, acquiredItemsReceipts);
            }

            // Only the fourth callback is supplied, and it passes this same pack object to
            // OnPurchaseCompleteCallback.
            purchasedShopPack.PurchaseSequence(null, null, null, () =>
            {
                OnPurchaseCompleteCallback(purchasedShopPack);
            });
        }

        /// <summary>
        /// Item-instance overload with the same choice, except that the open card's
        /// ShopItemInstance is compared to this instance with == instead of by pack ID.
        /// </summary>
        private void ShowPurchaseAnimation(ShopItemInstance shopPack, IList<TransactionReceiptInstance> acquiredItemsReceipts)
        {
            PurchasedShopPack purchasedShopPack;

            if (_shopCardInformationUI.StaticCard != null && _shopCardInformationUI.StaticCard.ShopItemInstance == shopPack && shopPack.ShopPackData.PackType != ShopPackType.FCM)
            {
                purchasedShopPack = _purchasedShopPackFactory.Create(_shopCardInformationUI.StaticCard, transform, acquiredItemsReceipts);
            }
            else
            {
                purchasedShopPack = _purchasedShopPackFactory.Create(shopPack, Vector3.one, Spawn.position, transform, acquiredItemsReceipts);
            }

            purchasedShopPack.PurchaseSequence(null, null, null, () =>
            {
                OnPurchaseCompleteCallback(purchasedShopPack);
            });
        }

        /// <summary>
        /// Runs only when the information view and its card exist and the view is active in the
        /// hierarchy; otherwise nothing is refreshed or unlocked.
        /// </summary>
        private void OnPurchaseCompleteCallback(PurchasedShopPack purchasedShopPack)
        {
            if (_shopCardInformationUI != null && _shopCardInformationUI.ShopCardInformationCard != null && _shopCardInformationUI.gameObject.activeInHierarchy)
            {
                _shopCardInformationUI.ShopCardInformationCard.RefreshQuantityOwned();

                // Collects every Cats entry in the bought pack. If there is at least one, the
                // modal and the view are closed once, then each cat is unlocked from its CatsDB
                // data.
                var catItemInstance = purchasedShopPack.ShopPack.ContentList.Where((i) => { return i.ItemType == ItemType.Cats; }).ToList();
                if (catItemInstance != null && catItemInstance.Any())
                {
                    _modalDialogueManager.CloseModalDialogue(true);
                    _shopCardInformationUI.Hide();
                    foreach (var c in catItemInstance)
                    {
                        var catData = _dataManager.CatsDB.GetByID(c.ItemID);
                        _catManager.UnlockPremiumCatAndDoFeedback(new CatInstance(catData));
                    }
                }
            }
        }
    }
}
