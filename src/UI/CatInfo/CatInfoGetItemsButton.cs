/*
 * Buys a cat's missing upgrade items with SC currency, using a tap-then-confirm pattern.
 * TopUpItems reads the cat from the parent CatInfoContainer and prices the shortfall of its first
 * two upgrade items. It then shows a floaty prompt, opens a buy-more-currency dialogue, or spends
 * the currency, adds the items, reports a stat and refreshes the panel. IsDoubleTap keeps the
 * previous tap time in _tapTime across calls, and OnDisable clears it so a reopened panel starts
 * with no pending confirmation.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Zenject;

using CatCafe.Data;
using CatCafe.Instances;
using CatCafe.UI.Effects;
using CatCafe.Localization;
using CatCafe.Managers;
using CatCafe.UIControllers;
using CatCafe.Enums;

namespace CatCafe.UI.CatInfo
{
	public class CatInfoGetItemsButton : MonoBehaviour
	{
		/// <summary>
		/// Localization keys passed to the floaty text factory.
		/// </summary>
		private const string TOOLTIP_TAP_CONFIRM = "TOOLTIP_TAP_CONFIRM";
		private const string TOOLTIP_CANNOT_AFFORD = "UPGRADE_FAILED_REASON3";
		/// <summary>
		/// Seconds a floaty prompt stays up, and also the window in which a second tap counts as a
		/// confirmation.
		/// </summary>
		private const float PROMPT_TIMER = 2.5f;

		private CatInfoContainer _catInfoContainer;

		private FloatyTextBehaviour.Factory _floatyTextFactory;
		private CatInfoController _catInfoController;
		private DataManager _dataManager;
		private CatManager _catManager;
		private InventoryManager _inventoryManager;
		private WorldManager _worldManager;
		private ModalDialogueManager _modalDialogueManager;
		private TimeManager _timeManager;
		private ShopManager _shopManager;
		private StatisticsManager _statsManager;

		/// <summary>
		/// Time of the previous tap; DateTime.MinValue makes the next tap a first tap.
		/// </summary>
		private DateTime _tapTime;

		[Inject]
		private void Initialise(FloatyTextBehaviour.Factory floatyTextFactory, CatInfoController catInfoController, DataManager dataManager, CatManager catManager, InventoryManager inventoryManager, WorldManager worldManager, ModalDialogueManager modalDialogueManager, TimeManager timeManager, ShopManager shopManager, StatisticsManager statisticsManager)
		{
			_floatyTextFactory = floatyTextFactory;
			_catInfoController = catInfoController;
			_dataManager = dataManager;
			_catManager = catManager;
			_inventoryManager = inventoryManager;
			_worldManager = worldManager;
			_modalDialogueManager = modalDialogueManager;
			_timeManager = timeManager;
			_shopManager = shopManager;
			_statsManager = statisticsManager;
		}

		private void OnDisable()
		{
			ResetDoubleTap();
		}

		public void TopUpItems()
		{
			_catInfoContainer = GetComponentInParent<CatInfoContainer>();
			CatInstance catInstance = _catInfoContainer._catInstance;
			CatItemData catItemData = _dataManager.CatsDB.GetByID(catInstance.ItemID);
			var itemsToUpgrade = _catManager.GetItemRequirementsToUpgradeForCatInstance(catInstance);
			InventoryInstance currentWorld = _worldManager.GetInventory();

            bool canAfford = true;
            long amountNeededToBuy = -1;

			// A cat at level 10 or above, or below level 1, skips the purchase branch; the
			// shortfall is still priced, and the cannot-afford prompt can still show.
			if (catInstance.Level >= 10)
			{
                canAfford = false;
			}

			if (catInstance.Level < 1)
			{
                canAfford = false;
			}

			List<UpgradeItemProxy> upgradeRequirements = _catManager.GetItemRequirementsToUpgradeForCatInstance(catInstance);
			CatUpgradeItemData upgradeItemData = _dataManager.CatUpgradeItemDB.GetByID(upgradeRequirements[0].id);
			CatUpgradeItemData upgradeItemData1 = _dataManager.CatUpgradeItemDB.GetByID(upgradeRequirements[1].id);
			long itemInventory = _inventoryManager.GetCatUpgradeItemQuantityForID(upgradeItemData.ID);
			long itemInventory1 = _inventoryManager.GetCatUpgradeItemQuantityForID(upgradeItemData1.ID);

			// Shortfall per item, floored at zero: needing 5 while holding 3 gives 2, and holding
			// 7 gives 0.
			long amountToBuy = upgradeRequirements[0].amount - itemInventory;
			long amountToBuy1 = upgradeRequirements[1].amount - itemInventory1;

			if (amountToBuy < 0)
				amountToBuy = 0;

			if (amountToBuy1 < 0)
				amountToBuy1 = 0;

            long total, total1;

			// Both items use SalePrice when the shop carries the first item, otherwise BasePrice;
			// for example, shortfalls of 2 and 1 at prices 50 and 80 total 180.
			if (_shopManager.CheckShopContainsItem(upgradeItemData.ID))
			{
				total = amountToBuy * upgradeItemData.SalePrice;
				total1 = amountToBuy1 * upgradeItemData1.SalePrice;
			}
			else
			{
				total = amountToBuy * upgradeItemData.BasePrice;
				total1 = amountToBuy1 * upgradeItemData1.BasePrice;
			}

            amountNeededToBuy = total + total1;

			// When nothing needs buying, the total is pinned at zero and the purchase is blocked.
			if(amountNeededToBuy <= 0)
			{
                amountNeededToBuy = 0;
                canAfford = false;
			}

			// With too little SC, the first tap shows the cannot-afford tooltip and a second tap
			// within PROMPT_TIMER opens the buy-more-currency dialogue.
			if (_inventoryManager.GetCurrency(Currency.SC) < amountNeededToBuy)
			{
				canAfford = false;

				if (IsDoubleTap())
				{
					_modalDialogueManager.CreatePurchaseMoreCurrencyPrompt(Currency.SC);
				}
				else
				{
					_floatyTextFactory.Create(TOOLTIP_CANNOT_AFFORD, transform.position, PROMPT_TIMER, transform);
				}
			}

			if (canAfford)
			{
				// A second tap within 2.5 seconds spends the total and grants exactly each item's
				// shortfall; a first tap only shows the confirm tooltip and records the time.
				if (IsDoubleTap())
				{
					_inventoryManager.ModifyCurrency(Currency.SC, -amountNeededToBuy);

					List<UpgradeItemProxy> upgradeRequirementsToAdd = new List<UpgradeItemProxy>() { new UpgradeItemProxy(upgradeItemData.ID, amountToBuy), new UpgradeItemProxy(upgradeItemData1.ID, amountToBuy1) };
					_inventoryManager.ModifyItems(upgradeRequirementsToAdd);

					_statsManager.SendEvent (TrackedEvent.TopupCatItems);
					
					// Redraws the panel with the new stock and broadcasts whether any cat can now
					// upgrade.
					_catInfoController.ResetContainer(catInstance);
					_catManager.OnCatUpgradeStatusChanged.Invoke(_catManager.CatsAreAvailableForUpgrade());
				}
				else 
				{
					_floatyTextFactory.Create(TOOLTIP_TAP_CONFIRM, transform.position, PROMPT_TIMER, transform);
				}
			}
		}

		/// <summary>
		/// Returns true when less than PROMPT_TIMER seconds have passed since the previous call,
		/// and stamps the current time either way, so a third quick tap also confirms.
		/// </summary>
		bool IsDoubleTap()
		{
			DateTime now = _timeManager.GetTime();
			if ((now - _tapTime).TotalSeconds < PROMPT_TIMER)
			{
				_tapTime = now;
				return true;
			}
			_tapTime = now;
			return false;
		}

		private void ResetDoubleTap()
		{
			_tapTime = DateTime.MinValue;
		}
	}
}
