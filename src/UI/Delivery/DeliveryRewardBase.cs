using CatCafe.Data;
using CatCafe.Enums;
using CatCafe.Instances;

namespace CatCafe.UI.Delivery
{
	/// <summary>
	/// One reward of an opened delivery: a cat, an upgrade item or an amount of a currency, with
	/// the gift that pays it out. A currency keeps its raw amount, with the fever modifier beside
	/// it.
	/// </summary>
	public class DeliveryRewardBase
	{
		public CatInstance CatInstance;
		public CatUpgradeItemData CatUpgradeItem;
		public Currency Currency;
		public int Amount;
		public float AmountModifier = 1f;
		public ItemInfoInstance GiftItemInstance;

		public DeliveryRewardBase(CatInstance catInstance, int amount)
		{
			CatInstance = catInstance;
			Amount = amount;
		}

		public DeliveryRewardBase(CatUpgradeItemData catUpgradeItem, int amount)
		{
			CatUpgradeItem = catUpgradeItem;
			Amount = amount;
		}

		public DeliveryRewardBase(Currency currency, int amount, float amountModifier)
		{
			Currency = currency;
			Amount = amount;
			AmountModifier = amountModifier;
		}
	}
}
