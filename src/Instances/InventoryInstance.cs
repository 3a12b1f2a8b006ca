using CatCafe.Data;
using CatCafe.Enums;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace CatCafe.Instances
{
    /// <summary>
    /// Saved player inventory. The dictionary of upgrade items is mirrored into a list, and
    /// CurrentDay into a long, around each serialization so that both survive a save and load.
    /// </summary>
    [Serializable]
    public class InventoryInstance : ISerializationCallbackReceiver
    {
        public long SC;
        public long HC;
        public long Tokens;
        public long Hearts;
        public long KittenCurrency;
        public long XP;

        public int Level;
        public int NumDeliveries;
        public int DeliveryVersionNumber;
        public DateTime CurrentDay;

        [SerializeField]
        private Int64 _currentDayProxy;

        public bool HCHasBeenBalancedToServer;
        public int LastHCTransaction;
        public bool RatePromptAccepted;
        public int LastRatePromptProgress;
        public int CurrentShopVersion;

        public List<string> BurntInDeliveryIDs = new List<string>();
        public List<string> NormalDeliveryIDs = new List<string>();

        public bool firstTimeDeliverySetup = true;
        public bool firstTimePlaying = true;
        public bool firstTimeGoalSetup = true;

        public List<string> BurntInGoalIDs = new List<string>();
        public List<UpgradeItemProxy> UpgradeItemsProxy = new List<UpgradeItemProxy>();

        // Unity does not serialize dictionaries, so a serializable List<Proxy> will be used to back this up
        public Dictionary<string, long> UpgradeItemsDictionary = new Dictionary<string, long>();

        public List<string> DiscoveredItemIDs = new List<string>();

        public bool AllowFreeBasketNotifications = true;
        public bool AllowBasketNotifications = true;
        public bool AllowCustomerNotifications = true;
        public int IAPTier = 1;
        public int HighestIAPTierPurchased = 1;
        public string LastTieredIAPID = "";

        public List<ShelfItemType> VisitedShelfItems = new List<ShelfItemType>();

        /// <summary>
        /// Sets up default values
        /// </summary>
        public InventoryInstance()
        {
            // Every new inventory starts with this amount of both SC and HC; all other currencies
            // start at 0.
            var defaultCurrencyAmount = 100100100;

            SC = defaultCurrencyAmount;
            HC = defaultCurrencyAmount;
            Tokens = 0;
            Hearts = 0;
            KittenCurrency = 0;
            XP = 0;

            Level = 1;
        }

        /// <summary>
        /// Sets up all of the upgrade items that the player will be able to possess.
        /// Initial default value is 0
        /// </summary>
        /// <param name="itemDataList"></param>
        public void InitializeInventory(List<CatUpgradeItemData> itemDataList)
        {
            foreach (var item in itemDataList)
            {
                // Overwrites any existing amount for a listed ID with 0, so calling this on a
                // loaded inventory wipes the counts of those items.
                UpgradeItemsDictionary[item.ID] = 0;
            }
        }

        /// <summary>
        /// Modifies the specified currency by the specified delta amount.
        /// </summary>
        /// <param name="currency"></param>
        /// <param name="delta"></param>
        public void ModifyCurrency(Currency currency, long delta)
        {
            // A currency with no case here is silently ignored. No lower bound is checked, so a
            // negative delta can take a balance below zero.
            switch (currency)
            {
                case Currency.HC:
                    HC += delta;
                    break;

                case Currency.SC:
                    SC += delta;
                    break;

                case Currency.Tokens:
                    Tokens += delta;
                    break;

                case Currency.Hearts:
                    Hearts += delta;
                    break;

                case Currency.KittenCurrency:
                    KittenCurrency += delta;
                    break;

                case Currency.XP:
                    XP += delta;
                    break;
            }
        }

        /// <summary>
        /// Get the amount of the specified currency.
        /// </summary>
        /// <param name="currency"></param>
        /// <returns></returns>
        public long GetCurrency(Currency currency)
        {
            switch (currency)
            {
                case Currency.HC:
                    return HC;

                case Currency.SC:
                    return SC;

                case Currency.Tokens:
                    return Tokens;

                case Currency.Hearts:
                    return Hearts;

                case Currency.KittenCurrency:
                    return KittenCurrency;

                case Currency.XP:
                    return XP;
            }

            // Any currency without a case returns -1, which callers can tell apart from a real
            // zero balance.
            return -1;
        }

        /// <summary>
        /// Gets an item amount by it's ID. Returns 0 if the item is no set.
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public long GetItemAmount(string id)
        {
            var val = 0L;

            // On a missing ID, TryGetValue sets val to 0, so unknown items read as 0 rather than
            // throwing.
            UpgradeItemsDictionary.TryGetValue(id, out val);

            return val;
        }

        /// <summary>
        /// Modifies the amount of the specified item by the specified amount.
        /// </summary>
        /// <param name="id"></param>
        /// <param name="delta"></param>
        public void ModifyItem(string id, long delta)
        {
            // An unknown ID is created at 0 first, so the result equals delta (for example 0 + 5
            // gives 5). A null id throws.
            if (!UpgradeItemsDictionary.ContainsKey(id))
            {
                UpgradeItemsDictionary.Add(id, 0);
            }

            UpgradeItemsDictionary[id] = UpgradeItemsDictionary[id] + delta;
        }

        /// <summary>
        /// Fill the UpgradeItems Proxy when serializing
        /// </summary>
        public void OnBeforeSerialize()
        {
            // A new list is built on every serialization, so entries for removed items never
            // linger in the proxy.
            UpgradeItemsProxy = new List<UpgradeItemProxy>();

            // Just copy over our current inventory
            foreach (var dx in UpgradeItemsDictionary)
            {
                UpgradeItemsProxy.Add(new UpgradeItemProxy(dx.Key, dx.Value));
            }

            // The round trip through ToBinary and FromBinary keeps the DateTime's Kind as well as
            // its ticks.
            _currentDayProxy = CurrentDay.ToBinary();
        }

        /// <summary>
        /// After recovery, rebuild the Upgrade Items Dictionary
        /// </summary>
        public void OnAfterDeserialize()
        {
            // The dictionary is rebuilt from the proxy alone, so any entries added before
            // deserialization are dropped. With duplicate IDs in the proxy, the last one wins.
            UpgradeItemsDictionary = new Dictionary<string, long>();

            foreach (var rx in UpgradeItemsProxy)
            {
                UpgradeItemsDictionary[rx.id] = rx.amount;
            }

            // There is also the special DateTime
            if (_currentDayProxy != 0)
                CurrentDay = DateTime.FromBinary(_currentDayProxy);
            // A saved day that is not today's date, or no saved day at all, becomes today at
            // midnight, so CurrentDay always holds the load date.
            if (CurrentDay.Date != DateTime.Today)
                CurrentDay = DateTime.Today;
        }
    }
}
