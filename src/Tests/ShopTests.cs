/*
 * Debug hooks for shop, subscription, time and rating behaviour. Each public method makes one
 * call, or a short sequence of calls, on managers that Zenject injects into the fields. The pack
 * checks ask ShopManager whether a pack containing a given cat or furniture ID can be bought, and
 * the tier methods change the stored IAP tier. The subscription helpers move stored renewal and
 * bonus-claim dates back from the localized current time, and the skip methods advance the cheat
 * clock.
 */
using System.Collections.Generic;
using UnityEngine;
using Zenject;
using CatCafe.Managers;
using CatCafe.Data;
using CatCafe.Enums;
using CatCafe.Instances;
using Facebook.Unity;

namespace CatCafe.Tests
{
    public class ShopTests : MonoBehaviour
    {
        [Inject]
        private ShopManager _shopManager;
        [Inject]
        private InventoryManager _inventoryManager;
        [Inject]
        private TimeManager _timeManager;
        [Inject]
        private ItemManager _itemManager;
        [Inject]
        private FCMManager _fcmManager;
        [Inject]
        private WorldManager _worldManager;
        [Inject]
        private RatePromptManager _ratePromptManager;

        private void LogPurchaseCheckResult(bool result, string item)
        {
        }

        public void CheckCanGiveBonChan()
        {
            bool purchasableViaPack = _shopManager.PlayerCanPurchasePackContainingCatID("CAT_003");
           LogPurchaseCheckResult(purchasableViaPack,"CAT_003");
        }

        public void CheckCanGiveOri()
        {
            bool purchasableViaPack = _shopManager.PlayerCanPurchasePackContainingCatID("CAT_032");
            LogPurchaseCheckResult(purchasableViaPack, "CAT_032");
        }

        public void CheckCanGiveBasicFloor()
        {
            bool purchasableViaPack = _shopManager.PlayerCanPurchasePackContainingFurnitureID("FURN_018");
            LogPurchaseCheckResult(purchasableViaPack, "FURN_018");
        }

        public void CheckCanGiveLightFloor()
        {
            bool purchasableViaPack = _shopManager.PlayerCanPurchasePackContainingFurnitureID("FURN_021");
            LogPurchaseCheckResult(purchasableViaPack, "FURN_021");
        }

        public void GetSampleTieredIAPID()
        {
            // Copies the active pack IDs into a list and joins them with commas.
            List<string> packsData = new List<string>(_shopManager.GetActiveAndAvailableIAPPacks(false));
            string packIDs = string.Join(",", packsData.ToArray());
        }

        public void IncrementIAPTier()
        {
            _inventoryManager.IncrementIAPTier();
        }

        public void DecrementIAPTier()
        {
            _inventoryManager.DecrementIAPTier();
        }

        public void ResetIAPTier()
        {
            _inventoryManager.ResetIAPTier();
        }

        public void CheckIAPTier()
        {
        }

        public void ForceNewShopItems()
        {
            // The reload comes first, so the pack list read next reflects the reloaded shop.
            _shopManager.ForceReloadShop();
            List<string> packsData = new List<string>(_shopManager.GetActiveAndAvailableIAPPacks(true));
            string packIDs = string.Join(",", packsData.ToArray());
        }

        public void CheckNewTieredIAPTimer()
        {
        }

        public void GiveFCMDays()
        {
            // Grants 3 days through ItemManager.GiveItem, which sends FCMSubscription quantities
            // to AppendDaysToFCM; the true flag matters only for currency items.
            ItemInfoInstance giftItemInstance = new ItemInfoInstance(ItemType.FCMSubscription, "FCM", 3);
            _itemManager.GiveItem(giftItemInstance, true);
        }

        public void CancelFCM()
        {
            _fcmManager.WipeFCM();
        }

        public void FCMLastDay()
        {
            // The cast drops any fraction of the renewal length. With 30 days, the renewal date is
            // set 29 days before now and the bonus-claim date moves back 29 days, so both offsets
            // match.
            int daysRenewedFor = (int)_worldManager.GetFCMDaysRenewedFor();
            _worldManager.SetFCMLastRenewalDate(_timeManager.GetLocalisedTime() - System.TimeSpan.FromDays(daysRenewedFor - 1));
            _fcmManager.UpdateBonusCurrencyClaimedDate(_worldManager.GetFCMLastBonusCurrencyClaimedDate() - System.TimeSpan.FromDays(daysRenewedFor - 1), 0);
        }

        public void FCMDayAfter()
        {
            int daysRenewedFor = (int)_worldManager.GetFCMDaysRenewedFor();
            // Moves both dates back by the full renewal length, one day more than FCMLastDay: with
            // 30 days, the renewal date lands 30 days before now.
            _fcmManager.UpdateBonusCurrencyClaimedDate(_worldManager.GetFCMLastBonusCurrencyClaimedDate() - System.TimeSpan.FromDays(daysRenewedFor), 0);
            _worldManager.SetFCMLastRenewalDate(_timeManager.GetLocalisedTime() - System.TimeSpan.FromDays(daysRenewedFor));
        }

        public void SkipOneDay()
        {
            // Advances the time manager's clock by one day; SkipOneWeek passes seven.
            _timeManager.CheatTime(System.TimeSpan.FromDays(1));
        }

        public void SkipOneWeek()
        {
            _timeManager.CheatTime(System.TimeSpan.FromDays(7));
        }

        public void RatePrompt()
        {
            _ratePromptManager.DebugForceShowRatePrompt();
        }
    }
}
