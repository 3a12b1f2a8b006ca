/*
 * Tracks the player's currencies, upgrade items, XP level and purchase tier, all held in one
 * inventory object taken from the world manager. Every currency change funnels into
 * ModifyCurrency(TransactionInstance, bool): HC is first mirrored to the platform server and event
 * currency to the event manager, then ProcessTransaction applies it locally, routing XP and Hearts
 * to their own roll-over logic. The resulting receipt is broadcast through OnCurrencyModified,
 * whose own handler sends analytics. Levelling up in GiveXP raises OnPlayerLevelUp, which grants
 * that level's currency rewards and unlocks cats. Item changes and SC changes ask the cat manager
 * to refresh whether any cat can be upgraded.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using CatCafe.Data;
using CatCafe.Enums;
using CatCafe.Instances;
using CatCafe.UI;
using Zenject;

namespace CatCafe.Managers
{
	public class InventoryManager
	{

		/// <summary>
		/// The IAP tier for players who did not purchase anything.
		/// </summary>
		private const int BASE_PAYING_TIER = 2;

		/// <summary>
		/// Receives the receipt for every applied or rejected currency change made through
		/// ModifyCurrency, and the zeroing done by EmptyKittenCurrency.
		/// </summary>
		public delegate void OnCurrencyModifiedHandler(TransactionReceiptInstance receipt);
		/// <summary>
		/// Invoked when a currency is successfully modified.
		/// </summary>
		public OnCurrencyModifiedHandler OnCurrencyModified;

		/// <summary>
		/// The value passed is the fractional level from GetPlayerLevel, not the XP amount.
		/// </summary>
		public delegate void OnPlayerGainedXPHandler(float level);
		/// <summary>
		/// Invoked after player has gained XP.
		/// </summary>
		public OnPlayerGainedXPHandler OnPlayerGainedXP;

		public delegate void OnPlayerLevelUpHandler(float newLevel);

		public delegate void OnLatePlayerLevelUpHandler(float newLevel);

		/// <summary>
		/// Invoked when the player levels up.
		/// </summary>
		public OnPlayerLevelUpHandler OnPlayerLevelUp;

		/// <summary>
		/// Raised straight after OnPlayerLevelUp for each level gained, so its subscribers run once
		/// the regular level-up work is done.
		/// </summary>
		public OnPlayerLevelUpHandler OnLatePlayerLevelUp;

		private WorldManager _worldManager;
		private DataManager _dataManager;
		private DeliveryManager _deliveryManager;
		private ResourceManager _resourceManager;
		private TimeManager _timeManager;
		private CatManager _catManager;
		private StatisticsManager _statsManager;
		private UPlatform.PlatformServer<WorldInstance, CatCafePublicData> _platformServer;
		private IGEventManager _igEventManager;
		/// <summary>
		/// Cached once at injection; item, HC bookkeeping, rate prompt and IAP methods all read and
		/// write this object.
		/// </summary>
		private InventoryInstance _playerInventory;

		#region Initialisation Functions
		/// <summary>
		/// Zenject calls this once after construction. Subscribing the handlers here guarantees
		/// each delegate has at least one target, which matters because ModifyCurrency and GiveXP
		/// invoke them without a null check and a null delegate would throw.
		/// </summary>
		[Inject]
		private void Initialise(WorldManager worldManager, DataManager dataManager, DeliveryManager deliveryManager,
			ResourceManager resourceManager, TimeManager timeManager, CatManager catManager, StatisticsManager statsManager,
			UPlatform.PlatformServer<WorldInstance, CatCafePublicData> platformServer, IGEventManager igEventManager)
		{
			_worldManager = worldManager;
			_dataManager = dataManager;
			_deliveryManager = deliveryManager;
			_resourceManager = resourceManager;
			_timeManager = timeManager;
			_catManager = catManager;
			_statsManager = statsManager;
			_platformServer = platformServer;
			_igEventManager = igEventManager;
			this.OnCurrencyModified += HandleCurrencyModified;
			OnPlayerLevelUp += HandlePlayerLevelUp;
			OnLatePlayerLevelUp += HandleLatePlayerLevelUpEmpty;
			OnPlayerGainedXP += HandlePlayerGainedXPEmpty;
			_playerInventory = _worldManager.GetInventory();

		}

		private void HandlePlayerGainedXPEmpty(float level)
		{
		}

		/// <summary>
		/// Upon player leveling up, add currency rewards to player's inventory
		/// Check if new cats have been unlocked at the new Player Level
		/// </summary>
		/// <param name="newLevel"></param>
		private void HandlePlayerLevelUp(float newLevel)
		{
			// Reward rows are keyed by the level as a string, so a float level of 5 must match the
			// text "5".
			var playerRewardLevelData = _dataManager.PlayerLevelUpRewardsDB.Items
				.Where(i => (i.Level == newLevel.ToString())).FirstOrDefault();
			var playerRewards = new List<PlayerLevelUpRewardDisplayable>();
			for (int i = 0; i < playerRewardLevelData.Rewards.Count; i++)
			{
				var reward = new PlayerLevelUpRewardDisplayable(i, _resourceManager, _dataManager);
				reward.SetRewardString(playerRewardLevelData.Rewards[i]);
				playerRewards.Add(reward);
			}

			// Only currency rewards are applied here; each goes through ModifyCurrency, so it
			// produces its own receipt and analytics event.
			foreach (var r in playerRewards)
			{
				if (r.CurrencyReward)
				{
					ModifyCurrency(r.Currency, r.itemQuantity);
				}
			}

			CheckForUnlockedCats();

			var evtParams = new Dictionary<string, string>{ {"NewLevel", newLevel.ToString()} };
			_statsManager.SendEvent(TrackedEvent.PlayerLevelUp, evtParams);
			// Currency rewards may have changed SC, so upgrade availability is recomputed after
			// they are granted.
			_catManager.OnCatUpgradeStatusChanged(_catManager.CatsAreAvailableForUpgrade());
		}

		public IList<ShelfItemType> GetVisitedShelfItems()
		{
			return _playerInventory.VisitedShelfItems;
		}

		public void SetShelfItemVisited(ShelfItemType shelfItem)
		{
			// Keeps the visited list free of duplicates, so repeated visits add nothing.
			if (!_playerInventory.VisitedShelfItems.Contains(shelfItem))
			{
				_playerInventory.VisitedShelfItems.Add(shelfItem);
			}
		}

		/// <summary>
		/// Use this to check if new cats are unlocked at player's new level
		/// </summary>
		public void CheckForUnlockedCats()
		{
			var unlockedCats = _catManager.GetCatsUnlockedAtPlayerLevel();

			foreach (var catData in unlockedCats)
			{
				//If player level is high enough, and player does not already have this cat, give player this cat
				if (_worldManager.GetCatForItemID(catData.ID) == null && catData.ObtainMethod == CatObtainMethod.Default)
				{
					var newCat = new CatInstance(catData);
					// New cats start at level 0.
					newCat.Level = 0;
					_worldManager.AddCat(newCat);
				}
			}
		}
		#endregion

		#region Player Level/XP Functions
		/// <summary>
		/// Just in case there are things to do after player levels up in the future.
		/// </summary>
		/// <param name="newLevel"></param>
		private void HandleLatePlayerLevelUpEmpty(float newLevel)
		{
		}

		#endregion

		#region Modify Currency & Items
		private void HandleCurrencyModified(TransactionReceiptInstance receipt)
		{
			Debug.Log(receipt);
			var evtParams = new Dictionary<string, string>
			{
				{ "NewValue", receipt.NewValue.ToString()},
				{ "OriginalValue", receipt.OriginalValue.ToString()},
				{ "Amount", receipt.TransactionInstance.Delta.ToString()},
				{ "EarnType", receipt.TransactionInstance.Currency.ToString()}
			};

			// XP, KittenCurrency, EventCurrency and any other currency fall through with no
			// analytics event; the debug log above still runs.
			switch (receipt.TransactionInstance.Currency)
			{
				case Enums.Currency.SC:
					_statsManager.SendEvent(TrackedEvent.EarnSC, evtParams);
					break;

				case Enums.Currency.Hearts:
					_statsManager.SendEvent(TrackedEvent.EarnHeart, evtParams);
					break;

				case Enums.Currency.Tokens:
					_statsManager.SendEvent(TrackedEvent.EarnFurnitureToken, evtParams);
					break;

				case Enums.Currency.HC:
					_statsManager.SendEvent(TrackedEvent.EarnHC, evtParams);
					break;
			}

			// Only SC changes can alter whether a cat upgrade is affordable here, so only they
			// trigger the refresh.
			if (receipt.TransactionInstance.Currency == Enums.Currency.SC)
				_catManager.OnCatUpgradeStatusChanged(_catManager.CatsAreAvailableForUpgrade());
		}

		public long GetQuantity(string itemID, ItemType itemType)
		{
			long quantity = 0;
			// Any item type other than the three cases returns 0.
			switch (itemType)
			{
				case ItemType.Furniture:
					quantity = GetFurnitureQuantityInWorldForID(itemID);
					break;
				case ItemType.FurnitureStorage:
					quantity = GetFurnitureQuantityStoredForID(itemID);
					break;
				case ItemType.CatUpgradeItem:
					quantity = GetCatUpgradeItemQuantityForID(itemID);
					break;
			}

			return quantity;
		}

		public long GetFurnitureQuantityForID(string id)
		{
			// Total owned is placed-in-world plus in storage.
			return GetFurnitureQuantityInWorldForID(id) + GetFurnitureQuantityStoredForID(id);
		}

		public long GetFurnitureQuantityInWorldForID(string id)
		{
			return _worldManager.GetFurnitureQuantityInWorldForID(id);
		}

		public long GetFurnitureQuantityStoredForID(string id)
		{
			return _worldManager.GetFurnitureQuantityStoredForID(id);
		}

		public long GetCatUpgradeItemQuantityForID(string id)
		{
			return _worldManager.GetInventory().GetItemAmount(id);
		}
		/// <summary>
		/// Returns main level parts in front of decimal, progress towards next level after decimal
		/// </summary>
		/// <returns></returns>
		public float GetPlayerLevel()
		{
			// The fraction is XP over the next level's requirement. Example: level 4 with 150 of
			// 300 XP gives 4.5. At max level the requirement is -1 and only the level is returned.
			if (GetXPRequiredForNextLevel() < 0)
				return _worldManager.GetInventory().Level;
			return _worldManager.GetInventory().Level + (_worldManager.GetInventory().XP / Mathf.Abs(GetXPRequiredForNextLevel()));
		}

		/// <summary>
		/// Changes the amount without logging or notifying the cat manager; use it when batching
		/// and notify once afterwards, as ModifyItems does.
		/// </summary>
		public void QuietModifyItem(CatUpgradeItemData item, long delta)
		{
			_playerInventory.ModifyItem(item.ID, delta);
		}

		public void ModifyItem(CatUpgradeItemData item, long delta)
		{
			var startingValue = _playerInventory.GetItemAmount(item.ID);
			QuietModifyItem(item, delta);
			var newValue = _playerInventory.GetItemAmount(item.ID);

			Debug.LogFormat("+{0} Item {1} updated: {2} -> {3}", delta, item.ID, startingValue, newValue);
			// Refreshes cat upgrade availability after every single change, unlike ModifyItems,
			// which refreshes once for the whole list.
			_catManager.OnCatUpgradeStatusChanged(_catManager.CatsAreAvailableForUpgrade());
		}

		public void ModifyItems(List<UpgradeItemProxy> itemProxies)
		{
			foreach (var item in itemProxies)
			{
				// Each proxy's id must exist in CatUpgradeItemDB, since the looked-up data is
				// passed on to QuietModifyItem.
				var itemData = _dataManager.CatUpgradeItemDB.GetByID(item.id);
				var startingValue = _playerInventory.GetItemAmount(item.id);
				QuietModifyItem(itemData, item.amount);
				var newValue = _playerInventory.GetItemAmount(item.id);

				Debug.LogFormat("+{0} Item {1} updated: {2} -> {3}", item.amount, item.id, startingValue, newValue);
			}


			_catManager.OnCatUpgradeStatusChanged(_catManager.CatsAreAvailableForUpgrade());
		}

		public TransactionReceiptInstance ModifyCurrency(Currency currency, long delta)
		{
			// Stamps the transaction with the current game time before delegating.
			var transaction = new TransactionInstance(currency, delta, _timeManager.GetTime());
			return ModifyCurrency(transaction);
		}

		public TransactionReceiptInstance ModifyCurrency(Currency currency, long delta, bool waitForFeedback)
		{
			var transaction = new TransactionInstance(currency, delta, _timeManager.GetTime());
			return ModifyCurrency(transaction, waitForFeedback);
		}

		public TransactionReceiptInstance ModifyCurrency(TransactionInstance transaction)
		{
			return ModifyCurrency(transaction, false);
		}

		public TransactionReceiptInstance ModifyCurrency(TransactionInstance transaction, bool waitForFeedback)
		{
			// HC is sent to the server before the local transaction is processed; a spend is only
			// posted when the local balance can cover it. Each call passes the last
			// server transaction id and stores the new one when the callback arrives.
			if (transaction.Currency == Currency.HC)
			{
				// The delta is cast to int for the server. Only gains and spends the local balance
				// covers reach the server; an unaffordable spend is not posted and is then
				// rejected locally by ProcessTransaction.
				if (transaction.Delta > 0)
					_platformServer.AddHC("Generic", (int)transaction.Delta, _playerInventory.LastHCTransaction, data =>
					{
						_playerInventory.LastHCTransaction = (int)data.hc_transaction_id;
					});
				else if (CanAfford(Currency.HC, -transaction.Delta))
				{
					int spendAmount = (int)-transaction.Delta;

					_platformServer.SpendHC("Generic", spendAmount, 1, _playerInventory.LastHCTransaction, data =>
					{
						_playerInventory.LastHCTransaction = (int)data.hc_transaction_id;
					});
				}

			}
			else if (transaction.Currency == Currency.EventCurrency)
			{
				// Event currency is held by the event manager; ProcessTransaction still runs on
				// the local inventory afterwards.
				_igEventManager.AddEventCurrency((int)transaction.Delta);
			}

			// The local change is applied whatever the server later answers; the server callback
			// only updates LastHCTransaction.
			var receipt = ProcessTransaction(transaction);
			var transactionFeedback = new TransactionFeedbackInstance(waitForFeedback);
			receipt.TransactionFeedbackInstance = transactionFeedback;
			OnCurrencyModified(receipt);

			// Listeners get the fractional level after the XP is applied, including any level-ups
			// it caused.
			if (receipt.TransactionInstance.Currency == Currency.XP)
				OnPlayerGainedXP(GetPlayerLevel());

			return receipt;
		}

		public long GetCurrency(Currency currency)
		{
			if (currency == Currency.EventCurrency)
				return _igEventManager.CurrentEventCurrencyQuantity;

			return _playerInventory.GetCurrency(currency);
		}
		/// <summary>
		/// Returns a receipt whose last flag tells whether the change was applied.
		/// </summary>
		private TransactionReceiptInstance ProcessTransaction(TransactionInstance transaction)
		{
			// Special case if we are gaining XP
			if (transaction.Currency == Currency.XP) return GiveXP(transaction);
			// Special case for Hearts
			if (transaction.Currency == Currency.Hearts) return GiveHearts(transaction);
			// Get the inventory instance from the world manager
			var inventory = _worldManager.GetInventory();
			// Get the current amount
			var originalValue = inventory.GetCurrency(transaction.Currency);

			// Check to see if we have enough for this transaction
			if (transaction.Delta < 0 && originalValue < -transaction.Delta)
				return (new TransactionReceiptInstance(transaction, originalValue, originalValue, false));

			// Otherwise update the inventory
			inventory.ModifyCurrency(transaction.Currency, transaction.Delta);

			return new TransactionReceiptInstance(transaction, originalValue, inventory.GetCurrency(transaction.Currency), true);
		}

		private PlayerLevelData GetNextPlayerLevelData()
		{
			// Level data is keyed by the next level number as a string. The count check treats
			// levels past the number of rows as maximum.
			int playerLevel = _worldManager.GetInventory().Level + 1;
			PlayerLevelData nextPlayerLevelData = null;

			if (_dataManager.PlayerLevelDB.Items.Count() >= playerLevel)
				nextPlayerLevelData = _dataManager.PlayerLevelDB.GetByID(playerLevel.ToString());

			//Give fake level data with -1 as xp required: Level is max at this point
			if (nextPlayerLevelData == null)
			{
				nextPlayerLevelData = new PlayerLevelData();
				nextPlayerLevelData.XPRequired = -1;
			}
			return nextPlayerLevelData;
		}

		public long GetXPRequiredForNextLevel()
		{

			return GetNextPlayerLevelData().XPRequired;
		}

		public long GetHeartsNeeded()
		{
			return GetHeartsNeeded(0);
		}

		/// <summary>
		/// The requirement grows linearly with deliveries earned and is clamped to a cap. With an
		/// initial 10, a rate of 5, 3 deliveries and a cap of 40 it is min(10 + 5 × 3, 40) = 25. A
		/// positive modifier previews the requirement for later deliveries.
		/// </summary>
		public long GetHeartsNeeded(int deliveryNumberModifier)
		{
			return Mathf.Min(_dataManager.MiscConfigDB.Items[0].InitalHeartsForDelivery + _dataManager.MiscConfigDB.Items[0].HeartRequirementIncrementRate * (_worldManager.GetEarnedDeliveryTrackerInstance().NumDeliveries + deliveryNumberModifier), _dataManager.MiscConfigDB.Items[0].HeartRequirementMaxCap);
		}

		/// <summary>
		/// Hearts fill a bar. Each full bar grants one earned delivery, and the excess carries into
		/// the next bar. BarFills on the receipt counts the bars filled.
		/// </summary>
		private TransactionReceiptInstance GiveHearts(TransactionInstance transaction)
		{
			var inventory = _worldManager.GetInventory();

			long originalValue = inventory.GetCurrency(transaction.Currency);

			// Once the delivery limit is reached, hearts are discarded and reset to 0, and the
			// receipt reports the change as not applied.
			if (_deliveryManager.EarnedDeliveryLimitReached())
			{
				inventory.Hearts = 0;
				return new TransactionReceiptInstance(transaction, originalValue, originalValue, false);
			}

			long newHeartTotal = inventory.Hearts + transaction.Delta;
			long heartReq = GetHeartsNeeded();
			int totalFills = 0;

			if (newHeartTotal >= heartReq)
			{
				long rollover = newHeartTotal;
				// Example: 20 hearts plus 30 against a requirement of 25 gives 50. One fill leaves
				// 25; if the recomputed requirement is then 30, the loop ends with Hearts at 25
				// and BarFills at 1.
				while (rollover >= heartReq)
				{
					// The limit is rechecked before each fill. Hitting it mid-loop zeroes hearts
					// and returns a not-applied receipt that still reports the fills already
					// granted.
					if (_deliveryManager.EarnedDeliveryLimitReached())
					{
						inventory.Hearts = 0;
						var reInstance = new TransactionReceiptInstance(transaction, originalValue, originalValue, false);
						reInstance.BarFills = totalFills;
						return reInstance;
					}
					rollover -= heartReq;
					_statsManager.SendEvent(TrackedEvent.BasketEarned);
					_deliveryManager.GetNewEarnedDelivery();
					// Recomputed after each delivery, since GetHeartsNeeded depends on the earned
					// delivery count.
					heartReq = GetHeartsNeeded();

					totalFills++;

				}
				inventory.Hearts = rollover;
			}
			else
				inventory.ModifyCurrency(transaction.Currency, transaction.Delta);
			var reInstanceChance = new TransactionReceiptInstance(transaction, originalValue, inventory.GetCurrency(transaction.Currency), true);
			reInstanceChance.BarFills = totalFills;
			return reInstanceChance;
		}

		/// <summary>
		/// Adds XP and levels up as many times as the total allows, carrying the excess over. When
		/// there is no next level, XP is left unchanged, but the receipt still reports success.
		/// </summary>
		private TransactionReceiptInstance GiveXP(TransactionInstance transaction)
		{
			int totalFills = 0;

			var inventory = _worldManager.GetInventory();

			var originalValue = inventory.XP;

			if (GetXPRequiredForNextLevel() > 0)
			{
				var newXPTotal = originalValue + transaction.Delta;
				var xpReq = GetXPRequiredForNextLevel();

				if (newXPTotal >= xpReq)
				{
					var rollover = newXPTotal;
					// Example: 250 XP plus 100 against a requirement of 300 gives 350. Level rises
					// by one and 50 carries over; if the next requirement is 400, the loop ends
					// with XP at 50 and BarFills at 1.
					while (rollover >= xpReq)
					{
						rollover -= xpReq;
						inventory.Level++;
						xpReq = GetXPRequiredForNextLevel();
						// On reaching the last level, the loop stops after incrementing Level and
						// before the level-up events. The leftover is kept as XP.
						if (xpReq < 0)
							break;
						OnPlayerLevelUp(inventory.Level);
						OnLatePlayerLevelUp(inventory.Level);
						totalFills++;
					}
					inventory.XP = rollover;
				}
				else
					inventory.XP += transaction.Delta;

			}
			var reInstance = new TransactionReceiptInstance(transaction, originalValue, inventory.GetCurrency(transaction.Currency), true);
			reInstance.BarFills = totalFills;
			return reInstance;
		}

		public bool CanAfford(Currency currency, long currencyValue)
		{
			var currentCurrencyValue = _worldManager.GetInventory().GetCurrency(currency);

			// Equal balance counts as affordable.
			return currencyValue <= currentCurrencyValue;
		}

		public void EmptyKittenCurrency()
		{
			var inventory = _worldManager.GetInventory();
			var originalValue = inventory.KittenCurrency;
			// Bypasses ProcessTransaction and sets the balance to 0 directly; the receipt records
			// a negative delta equal to the old balance.
			var transaction = new TransactionInstance(Currency.KittenCurrency, -originalValue, _timeManager.GetTime());
			inventory.KittenCurrency = 0;

			OnCurrencyModified(new TransactionReceiptInstance(transaction, originalValue, 0, true));
		}

		#endregion
		public void SetHasAcceptedRatePrompt()
		{
			_playerInventory.RatePromptAccepted = true;
		}

		public bool HasAcceptedRatePrompt()
		{
			return _playerInventory.RatePromptAccepted;
		}

		public void SetRatePromptProgress(int newValue)
		{
			_playerInventory.LastRatePromptProgress = newValue;
		}

		public int GetRatePromptProgress()
		{
			return _playerInventory.LastRatePromptProgress;
		}

		
		public void SetPlayerPaid()
		{
			// Only raises the tier to the base paying tier; a player already at or above it is
			// unchanged.
			if (_playerInventory.IAPTier < BASE_PAYING_TIER)
			{
				_playerInventory.IAPTier = BASE_PAYING_TIER;
				_playerInventory.HighestIAPTierPurchased = BASE_PAYING_TIER;
			}

		}

		public bool HasPlayerPaid()
		{
			return _playerInventory.IAPTier >= BASE_PAYING_TIER;
		}

		public void IncrementIAPTier()
		{
			// Records the current tier as bought, then advances only if the shop has a pack at the
			// next tier, so the tier never exceeds the highest defined pack tier.
			_playerInventory.HighestIAPTierPurchased = _playerInventory.IAPTier;
			if (_dataManager.ShopPackDB.Items.Where(i =>  i.Tier == _playerInventory.IAPTier + 1).Count() > 0)
			{
				_playerInventory.IAPTier++;
			}
		}

		public void DecrementIAPTier()
		{
			// Lowers the tier only while it stays at least at the base paying tier and above the
			// highest tier actually purchased.
			if (_playerInventory.IAPTier > BASE_PAYING_TIER && _playerInventory.IAPTier > _playerInventory.HighestIAPTierPurchased)
			{
				_playerInventory.IAPTier--;
			}
		}

		public int GetIAPTier()
		{
			return _playerInventory.IAPTier;
		}

		public void ResetIAPTier()
		{
			// Tier 1 is below BASE_PAYING_TIER, so HasPlayerPaid returns false after a reset.
			_playerInventory.IAPTier = 1;
			_playerInventory.HighestIAPTierPurchased = 1;
		}

		public string GetLastIAPID()
		{
			return _playerInventory.LastTieredIAPID;
		}

		public void SetLastIAPID(string newLastIAPID)
		{
			_playerInventory.LastTieredIAPID = newLastIAPID;
		}

		public int GetCurrentShopVersion()
		{
			return _playerInventory.CurrentShopVersion;
		}

		public void SetShopVersion(int shopVersion)
		{
			_playerInventory.CurrentShopVersion = shopVersion;
		}

	}

}
