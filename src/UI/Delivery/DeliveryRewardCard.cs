using CatCafe.Data;
using CatCafe.Enums;
using CatCafe.Instances;
using CatCafe.Managers;
using Runaway.Extensions;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

namespace CatCafe.UI.Delivery
{
	/// <summary>
	/// Summary card for one reward of a delivery: its picture and amount. A cat is a single card
	/// with no counter. Multipliers are shown against the amount the card was made with, so
	/// showing 1.5 and then 3 gives 1.5 and 3 times that amount, not 4.5.
	/// </summary>
	public class DeliveryRewardCard : MonoBehaviour
	{
		public ItemType ItemType { get; private set; }
		public int Amount { get; private set; }

		private Image _icon;
		private Text _amountText;
		private Text _multiplierText;

		private void Awake()
		{
			_icon = transform.SearchForNamedChild<Image>("Icon");
			_amountText = transform.SearchForNamedChild<Text>("AmountText");
			_multiplierText = transform.SearchForNamedChild<Text>("MultiplierText");
			_multiplierText.gameObject.SetActive(false);
		}

		private void SetAmount(int amount, bool showCounter)
		{
			Amount = amount;
			_amountText.text = amount.ToString("n0");
			_amountText.gameObject.SetActive(showCounter);
		}

		/// <summary>
		/// Amounts are rounded up, as the delivery rounds the amounts it pays: 5 at 1.5 shows 8.
		/// </summary>
		public void ShowMultiple(float factor)
		{
			_amountText.text = Mathf.CeilToInt(Amount * factor).ToString("n0");
			_multiplierText.text = string.Format("x{0}", factor);
			_multiplierText.gameObject.SetActive(true);
		}

		/// <summary>
		/// The item type of a currency is the one its fever multiplier is kept under.
		/// </summary>
		private static ItemType GetItemTypeForCurrency(Currency currency)
		{
			switch (currency)
			{
				case Currency.SC:
					return ItemType.SC;
				case Currency.HC:
					return ItemType.HC;
				case Currency.Tokens:
					return ItemType.FC;
				case Currency.EventCurrency:
					return ItemType.EC;
				default:
					return ItemType.GenericCurrency;
			}
		}

		public class Factory : Factory<DeliveryRewardCard>
		{
			ResourceManager _resourceManager;

			[Inject]
			public void Initialise(ResourceManager resourceManager)
			{
				_resourceManager = resourceManager;
			}

			public DeliveryRewardCard Create(Currency currency, int amount)
			{
				var card = Create();
				card.ItemType = GetItemTypeForCurrency(currency);
				card.SetAmount(amount, true);
				_resourceManager.GetCurrencySpriteIntoImage(currency, card._icon);
				return card;
			}

			public DeliveryRewardCard Create(CatUpgradeItemData item, int amount)
			{
				var card = Create();
				card.ItemType = ItemType.CatUpgradeItem;
				card.SetAmount(amount, true);
				_resourceManager.GetSpriteFromUpgradeItemIntoImage(item.ID, card._icon);
				return card;
			}

			public DeliveryRewardCard Create(CatInstance cat, int amount)
			{
				var card = Create();
				card.ItemType = ItemType.Cats;
				card.SetAmount(amount, false);
				_resourceManager.GetCatPortraitIntoImage(((CatItemData)cat.Data).ResourceTag, card._icon);
				return card;
			}
		}
	}
}
