using CatCafe.Enums;
using CatCafe.Instances;
using CatCafe.Managers;
using UnityEngine;

namespace CatCafe.Data
{
	/// <summary>
	/// One reward slot of a level-up, read from its reward string ("ID:amount", the amount 1 when
	/// left out): its sprite, the localisation key of its name, its quantity and, for currencies,
	/// which one. An empty string leaves the slot empty.
	/// </summary>
	public class PlayerLevelUpRewardDisplayable
	{
		public Sprite itemSprite;
		public string itemDescription = string.Empty;
		public int itemQuantity;
		public bool CurrencyReward;
		public Currency Currency;

		private readonly ResourceManager _resourceManager;

		/// <summary>
		/// The slot and the data manager are not needed to read a reward: the resource manager
		/// looks up the item rows itself.
		/// </summary>
		public PlayerLevelUpRewardDisplayable(int slot, ResourceManager resourceManager, DataManager dataManager)
		{
			_resourceManager = resourceManager;
		}

		public void SetRewardString(string reward)
		{
			if (string.IsNullOrEmpty(reward))
				return;

			string[] rewardParts = reward.Split(':');
			string itemID = rewardParts[0];
			itemQuantity = (rewardParts.Length > 1) ? int.Parse(rewardParts[1]) : 1;

			CurrencyReward = ItemManager._currencyPrefixLookup.TryGetValue(itemID, out Currency);
			if (CurrencyReward)
			{
				itemSprite = _resourceManager.GetSpriteFromCurrency(Currency);
				itemDescription = _resourceManager.GetLocalizationKeyForItemOrCurrency(null, ItemType.GenericCurrency, Currency);
			}
			else
			{
				ItemInfoInstance item = new ItemInfoInstance(ItemManager.GetItemTypeForID(itemID), itemID, itemQuantity);
				itemSprite = _resourceManager.GetSpriteForInfoItem(item);
				itemDescription = _resourceManager.GetLocalizationKeyForItemOrCurrency(itemID, item.ItemType, Currency);
			}
		}
	}
}
