/*
 * Turns item ID strings from gifts and event rewards into ItemInfoInstance values and hands each
 * one to the manager that owns that kind of item. An ID is read as "identifier:amount". The
 * identifier is matched first against currency names, then against item rarities, then by the part
 * before its last underscore. GiveItem routes each instance to cats, furniture, upgrade-item
 * inventory, subscription days or currency. The event-reward methods pick a tier's reward, swap it
 * for a replacement basket when needed, and show dialogues. Zenject must call Initialise before
 * any instance method runs, since every manager field is set only there.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Zenject;
using Runaway.Extensions;
using CatCafe.Enums;
using CatCafe.Data;
using CatCafe.Instances;
using CatCafe.UI;
using CatCafe.UI.CatInfo;
using CatCafe.UI.CatInventory;

namespace CatCafe.Managers
{
    public class ItemManager
    {
        /// <summary>
        /// Bounds for how GetRandomCatUpgradeItemFromRarity splits a large amount into chunks.
        /// Random.Range with ints excludes its upper bound, so a randomly drawn chunk is between 5
        /// and 11, never 12.
        /// </summary>
        private const int _minChunkSize = 5;
        private const int _maxChunkSize = 12;

        /// <summary>
        /// Holds the cat just added by GiveCatReward until its dialogue is dismissed, when
        /// HandleCatDialogueDismissed opens it and sets the field back to null; a second cat reward
        /// before dismissal replaces it.
        /// </summary>
        private CatInstance _storedCatInstance;

        private CatManager _catManager;
        private FurnitureManager _furnitureManager;
        private InventoryManager _inventoryManager;
        private DataManager _dataManager;
        private LocalizationManager _localizationManager;
        private IGEventManager _igEventManager;
        private WorldManager _worldManager;
        private FCMManager _fcmManager;
        private StatisticsManager _statsManager;
        private ModalDialogueManager _modalDialogueManager;
        private DeliveryManager _deliveryManager;
        private MenuManager _menuManager;

        private CatInfoContainer _catInfoContainer;
        private CatInventoryContainer _catInventoryContainer;

        /// <summary>
        /// Keyed by the text before an ID's last underscore, so "FURN_018" resolves through "FURN"
        /// and "I_UP_C1" through "I_UP".
        /// </summary>
        private static Dictionary<string, ItemType> _itemPrefixLookup = new Dictionary<string, ItemType>
        {
            { "CAT", ItemType.Cats },
            { "FURN", ItemType.Furniture },
            { "I_UP", ItemType.CatUpgradeItem},
            { "FCM", ItemType.FCMSubscription },
            { "BASK", ItemType.Delivery },
            { "EVBOOST", ItemType.EventBooster },
        };

        /// <summary>
        /// Keyed by whole identifiers. Gift and description building look it up with the full
        /// identifier, but GetItemTypeForID uses the prefix. "FC" and "Tokens" are two spellings of
        /// the same currency.
        /// </summary>
        internal static Dictionary<string, Currency> _currencyPrefixLookup = new Dictionary<string, Currency>
        {
            { "HC", Currency.HC },
            { "SC", Currency.SC },
            { "FC", Currency.Tokens },
            { "Tokens", Currency.Tokens },
            { "Hearts", Currency.Hearts },
            { "XP", Currency.XP },
            { "EC", Currency.EventCurrency }
        };

        /// <summary>
        /// Takes every collaborator in one parameter list; the two UI containers are used only when
        /// a claimed-cat dialogue is dismissed.
        /// </summary>
        [Inject]
        private void Initialise(
            CatManager catManager,
            FurnitureManager furnitureManager,
            InventoryManager inventoryManager,
            DataManager dataManager,
            LocalizationManager localizationManager,
            IGEventManager igEventManager,
            WorldManager worldManager,
            FCMManager fcmManager,
            StatisticsManager statsManager,
            ModalDialogueManager modalDialogueManager,
            DeliveryManager deliveryManager,
            MenuManager menuManager,

            CatInfoContainer catInfoContainer,
            CatInventoryContainer catInventoryContainer)
        {
            _catManager = catManager;
            _furnitureManager = furnitureManager;
            _inventoryManager = inventoryManager;
            _dataManager = dataManager;
            _localizationManager = localizationManager;
            _igEventManager = igEventManager;
            _worldManager = worldManager;
            _fcmManager = fcmManager;
            _statsManager = statsManager;
            _modalDialogueManager = modalDialogueManager;
            _deliveryManager = deliveryManager;
            _menuManager = menuManager;

            _catInfoContainer = catInfoContainer;
            _catInventoryContainer = catInventoryContainer;
        }

        /// <summary>
        /// Classifies an ID by the text before its last underscore, or by the whole ID when it has
        /// none. For example, "I_UP_C1" gives "I_UP", which is CatUpgradeItem, and "HC" gives
        /// currency HC, which is ItemType.HC.
        /// </summary>
        public static ItemType GetItemTypeForID(string itemID)
        {
            // Split based of last "_"
            int lastUnderscoreIndex = itemID.LastIndexOfAny(new char[] { '_' });
            string itemPrefix;
            if (lastUnderscoreIndex < 0)
            {
                itemPrefix = itemID;
            }
            else
            {
                itemPrefix = itemID.Remove(lastUnderscoreIndex);
            }

            // The ID must come without an ":amount" suffix: "HC:5" has no underscore, matches
            // neither table and ends as GenericCurrency.
            if(_itemPrefixLookup.ContainsKey(itemPrefix))
            {
                return _itemPrefixLookup[itemPrefix];
            }
            else if(_currencyPrefixLookup.ContainsKey(itemPrefix))
            {
                // Only three currencies have their own item type; Hearts, XP and event currency
                // fall to GenericCurrency, as does any unknown prefix.
                switch(_currencyPrefixLookup[itemPrefix])
                {
                    case Currency.HC:
                        return ItemType.HC;
                    case Currency.SC:
                        return ItemType.SC;
                    case Currency.Tokens:
                        return ItemType.FC;
                    default:
                        return ItemType.GenericCurrency;
                }
            }

            return ItemType.GenericCurrency;
        }

        #region Create Item Instances

        /// <summary>
        /// Flattens several gift strings into one list in content order; a single rarity entry can
        /// add several instances.
        /// </summary>
        public List<ItemInfoInstance> CreateGiftItemInstanceListForAllContents(List<string> contents)
        {
            List<ItemInfoInstance> giftItemInstances = new List<ItemInfoInstance>();
            foreach(string entry in contents)
            {
                giftItemInstances.AddRange(CreateGiftItemInstanceList(entry));
            }
            return giftItemInstances;
        }

        public List<ItemInfoInstance> CreateGiftItemInstanceList(string giftItem)
        {
            // "BASK_X:3" gives identifier "BASK_X" and amount 3; with no colon the amount is 1,
            // and a non-numeric amount makes int.Parse throw FormatException.
            string[] idParts = giftItem.Split(new char[] { ':' });
            string itemIdentifier = idParts[0];
            int itemAmount = (idParts.Length > 1) ? int.Parse(idParts[1]) : 1;

            // Currency names are tested on the whole identifier before any underscore split, so
            // "HC:20" yields one currency instance of 20.
            if (_currencyPrefixLookup.ContainsKey(itemIdentifier))
            {
                Currency currencyType = _currencyPrefixLookup[itemIdentifier];
                return new List<ItemInfoInstance>() { new ItemInfoInstance(currencyType, itemAmount) };
            }
            else if(ItemRarityHelper.IsValidRarity(itemIdentifier))
            {
                ItemRarity itemRarity = ItemRarityHelper.GetRarityFromString(itemIdentifier);
                return GetRandomCatUpgradeItemFromRarity(itemRarity, itemAmount);
            }

            // Same prefix split as GetItemTypeForID, but the text after the underscore is kept as
            // well: "BASK_07" gives prefix "BASK" and ID "07".
            int lastUnderscoreIndex = itemIdentifier.LastIndexOfAny(new char[] { '_' });
            string itemPrefix;
            string itemID;
            if (lastUnderscoreIndex < 0)
            {
                itemPrefix = itemIdentifier;
                itemID = itemIdentifier;
            }
            else
            {
                itemPrefix = itemIdentifier.Remove(lastUnderscoreIndex);
                itemID = itemIdentifier.Substring(lastUnderscoreIndex + 1);
            }

            if (_itemPrefixLookup.ContainsKey(itemPrefix))
            {
                ItemType itemType = _itemPrefixLookup[itemPrefix];
                // Deliveries carry only the suffix as their ID. Every other type keeps the full
                // identifier such as "FURN_018", which is what GiveItem later passes on to the
                // owning manager.
                if(itemType == ItemType.Delivery)
                {
                    return new List<ItemInfoInstance>() { new ItemInfoInstance(itemType, itemID, itemAmount) };
                } else
                {
                    return new List<ItemInfoInstance>() { new ItemInfoInstance(itemType, itemIdentifier, itemAmount) };
                }
                
            }

            // An unmatched identifier gives null, not an empty list.
            Debug.LogWarningFormat("No item could be given for id: {0}", itemIdentifier);
            return null;
        }

        /// <summary>
        /// Uses the same "identifier:amount" format; a currency reads as amount then localized
        /// name, so "SC:50" gives "50 " followed by the localized "SC" string.
        /// </summary>
        public string GetItemDescFromItemID(string rawItemID)
        {
            string[] idParts = rawItemID.Split(new char[] { ':' });
            string itemIdentifier = idParts[0];
            int itemAmount = (idParts.Length > 1) ? int.Parse(idParts[1]) : 1;
            if (_currencyPrefixLookup.ContainsKey(itemIdentifier))
            {
                Currency currencyType = _currencyPrefixLookup[itemIdentifier];
                // Of the mapped currencies only EventCurrency keeps the empty key, so it skips
                // this branch and goes to the prefix lookup below, which it does not match.
                string key = "";
                switch (currencyType)
                {
                    case Currency.HC:
                        key = "HC";
                        break;
                    case Currency.Hearts:
                        key = "HEARTS";
                        break;
                    case Currency.SC:
                        key = "SC";
                        break;
                    case Currency.Tokens:
                        key = "TOKENS";
                        break;
                    case Currency.XP:
                        key = "XP";
                        break;
                }

                if (key != "")
                {
                    return string.Format("{0} {1}", itemAmount, _localizationManager.GetString(key));
                }
            }

            int lastUnderscoreIndex = itemIdentifier.LastIndexOfAny(new char[] { '_' });
            string itemPrefix;
            string itemID;
            if (lastUnderscoreIndex < 0)
            {
                itemPrefix = itemIdentifier;
                itemID = itemIdentifier;
            }
            else
            {
                itemPrefix = itemIdentifier.Remove(lastUnderscoreIndex);
                itemID = itemIdentifier.Substring(lastUnderscoreIndex + 1);
            }

            if (_itemPrefixLookup.ContainsKey(itemPrefix))
            {
                ItemType itemType = _itemPrefixLookup[itemPrefix];
                // Delivery and EventBooster have no case here, so like unknown prefixes they reach
                // the warning and the fallback text.
                switch(itemType)
                {
                    case ItemType.FurnitureStorage:
                    case ItemType.GenericCurrency:
                        break;
                    case ItemType.Cats:
                        // For "CAT_003" the suffix "003" forms the key "CAT_NAME_003", and that
                        // localized name fills the reward template.
                        string catDescKey = string.Format("CAT_NAME_{0}", itemID);
                        string catName = _localizationManager.GetString(catDescKey);
                        return string.Format(_localizationManager.GetString("CAT_AS_EVENT_REWARD"), catName);
                    case ItemType.Furniture:
                        return _localizationManager.GetString("SHOP_PACK_DESCRIPTION_FURNITURE");
                    case ItemType.CatUpgradeItem:
                        return _localizationManager.GetString("REWARD_ITEM_DESCRIPTION");
                    case ItemType.FCMSubscription:
                        return _localizationManager.GetString("MEMBER_NO_DESCRIPTION");
                }
            }

            Debug.LogWarningFormat("No item could be given for id: {0}", itemIdentifier);
            return "Description not found";
        }

        /// <summary>
        /// Builds instances from one gift string and grants each with currency modifiers applied;
        /// the returned instances show the quantities actually granted.
        /// </summary>
        public List<ItemInfoInstance> GiveItem(string giftItem)
        {
            List<ItemInfoInstance> giftItemInstances = CreateGiftItemInstanceList(giftItem);
            foreach(ItemInfoInstance instance in giftItemInstances)
            {
                GiveItem(instance);
            }
            return giftItemInstances;
        }

        public bool GiveItem(ItemInfoInstance giftItemInstance, bool shouldAccountForCurrencyModifiers = true)
        {
            switch (giftItemInstance.ItemType)
            {
                case ItemType.Cats:
                    _catManager.CreateCatInWorldFromID(giftItemInstance.ItemID);
                    break;
                case ItemType.Furniture:
                    _furnitureManager.GiveFurniture(giftItemInstance.ItemID, giftItemInstance.Quantity);
                    break;
                case ItemType.CatUpgradeItem:
                    GiveCatUpgradeItem(giftItemInstance.ItemID, giftItemInstance.Quantity);
                    break;
                case ItemType.FCMSubscription:
                    GiveFCMSubscription(giftItemInstance.Quantity);
                    break;
                case ItemType.GenericCurrency:
                    // The event modifier scales the amount and the rounded result is written back
                    // into the caller's instance: 10 at 1.5 gives 15, and 5 at 1.25 gives 6.25,
                    // rounded to 6.
                    if(shouldAccountForCurrencyModifiers)
                    {
                        float modifier = _igEventManager.GetModifierForCurrency(giftItemInstance.Currency);
                        float newAmount = giftItemInstance.Quantity * modifier;
                        giftItemInstance.Quantity = Mathf.RoundToInt(newAmount); ;
                    }

                    _inventoryManager.ModifyCurrency(giftItemInstance.Currency, giftItemInstance.Quantity);
                    break;
                // Types with no case here, including Delivery, EventBooster, HC, SC and FC, log a
                // warning and return false without granting anything.
                default:
                    Debug.LogWarningFormat("No item could be given for id: {0}", giftItemInstance.ItemID);
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Adds the items to inventory and returns an instance describing what was granted.
        /// </summary>
        private ItemInfoInstance GiveCatUpgradeItemsFromReward(CatUpgradeItemData catUpgradeItem, int amount)
        {
            _inventoryManager.ModifyItem(catUpgradeItem, amount);
            return new ItemInfoInstance(ItemType.CatUpgradeItem, catUpgradeItem.ID, amount);
        }

        /// <summary>
        /// An FCMSubscription instance's quantity is read as a number of days to append.
        /// </summary>
        private ItemInfoInstance GiveFCMSubscription(int days)
        {
            _fcmManager.AppendDaysToFCM(days);
            return null;
        }

        /// <summary>
        /// Splits amount into chunks, gives each chunk a random upgrade item of the rarity, then
        /// merges chunks that drew the same item. With 14, the first draw is Range(5,12), say 8,
        /// leaving 6; Range(5,6) then gives 5, leaving a final chunk of 1. With useChunks false one
        /// chunk takes the whole amount, and an amount of 0 or less gives an empty list.
        /// </summary>
        private List<ItemInfoInstance> GetRandomCatUpgradeItemFromRarity(ItemRarity rarity, int amount, bool useChunks = true)
        {
            List<ItemInfoInstance> rawItems = new List<ItemInfoInstance>();
            List<ItemInfoInstance> consolidatedItems = new List<ItemInfoInstance>();

            int remainingAmount = amount;
            while(remainingAmount > 0)
            {
                int chunkSize = remainingAmount;
                if (useChunks)
                {
                    chunkSize = (remainingAmount <= _minChunkSize) ? remainingAmount : UnityEngine.Random.Range(_minChunkSize, Math.Min(_maxChunkSize, remainingAmount));
                }

                remainingAmount -= chunkSize;
                ItemRarity tryRarity = rarity;
                CatUpgradeItemData catUpgradeItem = null;

                // When no available item has this rarity, the rarity is lowered and tried again;
                // the loop ends only once RandomItem returns an item.
                while(catUpgradeItem == null)
                {
                    catUpgradeItem = GetAvailableCatUpgradeItemsOfRarity(tryRarity).RandomItem();
                    tryRarity = ItemRarityHelper.Downgrade(tryRarity);
                }

                rawItems.Add(new ItemInfoInstance(ItemType.CatUpgradeItem, catUpgradeItem.ID, chunkSize));
            }

            // Merging adds quantities into the first instance with the same ItemID, so chunks of 8
            // and 5 of one item become one instance of 13.
            foreach (ItemInfoInstance giftItem in rawItems)
            {
                ItemInfoInstance existingInstance = consolidatedItems
                    .Where(i => i.ItemID == giftItem.ItemID)
                    .FirstOrDefault();

                if (existingInstance == null)
                {
                    consolidatedItems.Add(giftItem);
                }
                else
                {
                    existingInstance.Quantity += giftItem.Quantity;
                }
            }
            return consolidatedItems;
        }

        /// <summary>
        /// Looks up by exact ID. An unknown code or zero amount logs and returns null without
        /// touching inventory, while a negative amount is passed on to ModifyItem.
        /// </summary>
        private ItemInfoInstance GiveCatUpgradeItem(string upgradeItemCode, int amount)
        {
            CatUpgradeItemData catUpgradeItem = _dataManager.CatUpgradeItemDB.Items.Where(i => i.ID == upgradeItemCode).FirstOrDefault();
            if (catUpgradeItem == null || amount == 0)
            {
                Debug.LogWarningFormat("No item given for code {0}", upgradeItemCode);
                return null;
            }

            return GiveCatUpgradeItemsFromReward(catUpgradeItem, amount);
        }

        #endregion Create Item Instances

        #region Get Generic Item Data

        /// <summary>
        /// Lists the upgrade items used by cats whose Level is above 0, each once; with no such cat
        /// it falls back to the single item "I_UP_C1".
        /// </summary>
        public List<CatUpgradeItemData> GetAvailableCatUpgradeItems()
        {
            List<CatInstance> currentCats = _worldManager.GetAllCats()
                .Where(i => i.Level > 0)
                .ToList();

            if (currentCats.Any() == false)
            {
                CatUpgradeItemData catUpgradeItem = _dataManager.CatUpgradeItemDB.GetByID("I_UP_C1");
                return new List<CatUpgradeItemData>() { catUpgradeItem };
            }
            else
            {
                List<CatUpgradeItemData> catUpgradeItems = new List<CatUpgradeItemData>();
                foreach (CatInstance catInstance in currentCats)
                {
                    // Each cat adds its two upgrade items; the Contains checks keep an item shared
                    // by several cats from appearing twice.
                    CatItemData catItem = catInstance.Data as CatItemData;
                    CatUpgradeItemData upgradeItem1 = _dataManager.CatUpgradeItemDB.GetByID(catItem.UpgradeItem1);
                    CatUpgradeItemData upgradeItem2 = _dataManager.CatUpgradeItemDB.GetByID(catItem.UpgradeItem2);
                    if (!catUpgradeItems.Contains(upgradeItem1))
                    {
                        catUpgradeItems.Add(upgradeItem1);
                    }
                    if (!catUpgradeItems.Contains(upgradeItem2))
                    {
                        catUpgradeItems.Add(upgradeItem2);
                    }
                }
                return catUpgradeItems;
            }
        }

        /// <summary>
        /// Recomputes the available list on every call, then keeps only items whose rarity is in
        /// the list.
        /// </summary>
        public List<CatUpgradeItemData> GetAvailableCatUpgradeItemsOfRarity(List<ItemRarity> rarities)
        {
            return GetAvailableCatUpgradeItems().Where(i => rarities.Contains(i.Rarity)).ToList();
        }

        public List<CatUpgradeItemData> GetAvailableCatUpgradeItemsOfRarity(ItemRarity rarity)
        {
            return GetAvailableCatUpgradeItemsOfRarity(new List<ItemRarity>() { rarity });
        }

        #endregion Get Generic Item Data

        #region Event Reward Related

        /// <summary>
        /// Grants one event tier's reward only if the event manager allows it, then sends the
        /// goal-reached statistics event.
        /// </summary>
        public void GiveEventReward(int rewardIndex, bool isSuccessivePlaythrough = false, bool showAnimation = true)
        {
            if(_igEventManager.CanPlayerReceiveReward(rewardIndex))
            {
                string rewardID = _igEventManager.ActiveIGEvent.TierRewards[rewardIndex];
                // At the maximum tier, when the player already owns that reward, the secondary
                // replacement is given instead.
                if(rewardIndex == _igEventManager.MaximumTier &&
                    _igEventManager.PlayerAlreadyOwnedT6Reward())
                {
                    rewardID = _igEventManager.ActiveIGEvent.SecondaryReplacementReward;
                }

                // The unlock is recorded before granting. IDs containing none of "FURN", "BASK" or
                // "CAT" are recorded and reported but not granted here.
                _igEventManager.MarkRewardUnlocked(rewardIndex);

                // Matching is by substring in this order, so an ID containing both "FURN" and
                // "CAT" counts as furniture. On a successive playthrough, furniture and cat
                // rewards become the event's replacement basket.
                if (rewardID.Contains("FURN"))
                {
                    if (isSuccessivePlaythrough)
                    {
                        rewardID = _igEventManager.ActiveIGEvent.ReplacementReward;
                        GiveBasketEventReward(rewardID, showAnimation);
                    }
                    else
                    {
                        GiveFurnitureEventReward(rewardID);
                    }
                }
                else if (rewardID.Contains("BASK"))
                {
                    GiveBasketEventReward(rewardID, showAnimation);
                }
                else if (rewardID.Contains("CAT"))
                {
                    if (isSuccessivePlaythrough)
                    {
                        rewardID = _igEventManager.ActiveIGEvent.ReplacementReward;
                        GiveBasketEventReward(rewardID, showAnimation);
                    }
                    else
                    {
                        GiveCatReward(rewardID);
                    }
                }

                // All parameters are strings; the boolean goes through ToString, giving "True" or
                // "False".
                var parameters = new Dictionary<string, string>();
                parameters.Add("GoalIndex", rewardIndex.ToString());
                parameters.Add("IsSuccessivePlaythrough", isSuccessivePlaythrough.ToString());
                parameters.Add("EventID", _igEventManager.ActiveIGEvent.ID);

                _statsManager.SendEvent(TrackedEvent.EventGoalReached, parameters);
            }
        }

        /// <summary>
        /// Grants through the gift-string path, shows the reward dialogue, then tells the event
        /// manager the reward was claimed.
        /// </summary>
        private void GiveFurnitureEventReward(string rewardID)
        {
            GiveItem(rewardID);
            _modalDialogueManager.CreateNotificationDialogue(_localizationManager.GetString("EVENT_DIALOG_REWARD_TITLE"), _localizationManager.GetString("EVENT_DIALOG_REWARD_DESC"), false);
            _igEventManager.HandlePlayerClaimedReward();
        }

        private void GiveBasketEventReward(string rewardID, bool showAnimation = true)
        {
            // Everything after the last underscore becomes the basket ID: "BASK_07" gives "07".
            // With no underscore, -1 + 1 = 0, so nothing is removed.
            int lastUnderscoreIndex = rewardID.LastIndexOfAny(new char[] { '_' }) + 1;
            string basketID = rewardID.Remove(0, lastUnderscoreIndex);
            DeliveryInstance basket = _deliveryManager.GetInstantBasket(basketID, true);
            // A null basket from GetInstantBasket is skipped without any message.
            if(basket != null)
            {
                _deliveryManager.OpenEarnedDeliveryInstance(basket, showAnimation);
            }
        }

        private void GiveCatReward(string rewardID)
        {
            // The cat data is read before the ownership check, though it is used only when a new
            // cat is added.
            CatItemData catData = _dataManager.CatsDB.GetByID(rewardID);

            // If the player already has the cat, give them the replacement basket instead
            if (_worldManager.HasPlayerUnlockedCat(rewardID))
            {
                string basketID = _igEventManager.ActiveIGEvent.ReplacementReward;
                GiveBasketEventReward(basketID);
                return;
            }

            CatInstance catInstance = new CatInstance(catData);
            _worldManager.AddCat(catInstance);

            // Read by HandleCatDialogueDismissed, which runs only when the dialogue is dismissed,
            // after the rest of this method has finished.
            _storedCatInstance = catInstance;

            string descFormat = _localizationManager.GetString("CAT_CLAIMED_DESCRIPTION");
            // The key uses the second underscore-separated segment, so "CAT_003" becomes
            // "CAT_NAME_003"; an ID with no underscore throws IndexOutOfRangeException here.
            string catNameKey = "CAT_NAME_" + rewardID.Split(new char[] { '_' })[1];
            string catName = _localizationManager.GetString(catNameKey);
            string desc = string.Format(descFormat, catName);
            _modalDialogueManager.CreateNotificationDialogue(_localizationManager.GetString("CAT_CLAIMED_TITLE"), desc, false, HandleCatDialogueDismissed);
            GiveItem(rewardID);
            _igEventManager.HandlePlayerClaimedReward();
        }

        /// <summary>
        /// The accepted flag is ignored. The stored cat is opened and the cards rebuilt before the
        /// field is cleared.
        /// </summary>
        private void HandleCatDialogueDismissed(bool accepted)
        {
            _menuManager.OpenCatDetail(_storedCatInstance);
            _catInventoryContainer.RecreateCards();
            _storedCatInstance = null;
            _catInfoContainer.TriggerAlternateCatUpgradeFeedback();
        }

        /// <summary>
        /// Pays out tiers 0 through Count-1 when an unlock-reward event finishes. Animations are
        /// off, and the call counts as a successive playthrough only when NumCompletions is 0.
        /// </summary>
        public void OnEventFinishedHandler(IGEventData eventData)
        {
            if(eventData.EventType == IGEventType.UnlockReward)
            {
                // totalTier is the last index; an empty reward list gives -1 and no calls. Each
                // index still goes through GiveEventReward's CanPlayerReceiveReward check.
                int totalTier = eventData.TierRewards.Count() - 1;
                for(int i = 0; i <= totalTier; i++)
                {
                    GiveEventReward(i, _igEventManager.NumCompletions == 0, false);
                }
            }
        }

        #endregion Event Reward Related
    }
}
