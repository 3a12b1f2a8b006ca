/*
 * Adds 50 Hearts through the InventoryManager that Zenject injects, each time GiveHearts is
 * called.
 */
using UnityEngine;
using CatCafe.Managers;
using CatCafe.Enums;
using Zenject;

namespace CatCafe
{
	public class DeliveryDevButton : MonoBehaviour
	{
		private InventoryManager _inventoryManager;

		[Inject]
		private void Initialise(InventoryManager inventoryManager)
		{
			_inventoryManager = inventoryManager;
		}
		
		public void GiveHearts()
		{
			_inventoryManager.ModifyCurrency(Currency.Hearts, 50);
		}
	}
}
