/*
 * Closes the delivery reward window through ItemSelectionScrollViewManager. Below player level 3
 * it first deselects all menu-bar buttons, passing true; at level 3 or above it only hides the
 * rewards. Level 3 is also the threshold SnapshotModeButtonDisplay uses to show its button.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using Zenject;
using CatCafe.UI;
using CatCafe.UIControllers;
using CatCafe.Managers;

namespace CatCafe.UI
{
	public class RewardCloseButton : MonoBehaviour
	{
		ItemSelectionScrollViewManager _itemSelectionScrollViewManager;
		MenuManager _menuManager;
		InventoryManager _inventoryManager;

		[Inject]
		void Initialise(ItemSelectionScrollViewManager itemSelectionScrollViewManager, MenuManager menuManager, InventoryManager inventoryManager)
		{
			_itemSelectionScrollViewManager = itemSelectionScrollViewManager;
			_menuManager = menuManager;
			_inventoryManager = inventoryManager;
		}

		public void CloseDeliveryRewardWindow()
		{
			//Cafe is not ready yet, so don't show new menu items
			if(_inventoryManager.GetPlayerLevel() < 3 )
			{
				_menuManager.DeselectAllButtons(true);
			}
			_itemSelectionScrollViewManager.HideRewards();
		}
	}
}
