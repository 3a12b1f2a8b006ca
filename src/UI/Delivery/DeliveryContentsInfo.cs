/*
 * Fills in a delivery's contents summary from its data entry: fish amount, event currency bonus,
 * total item count and the highest-rarity card. The Factory creates an instance and fills it for
 * one delivery ID. Each row is built by setting a localization key and then prepending a number to
 * the localized text. Once the event currency and rarity rows have been shown or hidden, a padding
 * element appears when any of the four reward rows is inactive.
 */
using CatCafe.Enums;
using CatCafe.Managers;
using CatCafe.Localization;
using Runaway.Extensions;
using UnityEngine;
using UnityEngine.UI;
using Zenject;
using System.Collections.Generic;

namespace CatCafe.UI.Delivery
{
	public class DeliveryContentsInfo : MonoBehaviour
	{
		#region - - - - - - Member Variables - - - - - -

		private Text _contains;
		private Transform _padding;
		private Transform _scReward;
		private Transform _eventCurrencyReward;
		private Transform _itemsReward;
		private Transform _rarityReward;
		private Text _scRewardText;
		private LocalizedText _localizedSCText;
		private Text _eventCurrencyText;
		private LocalizedText _localizedEventCurrencyText;
		private Text _itemsText;
		private LocalizedText _localizedItemsText;
		private Text _rarityText;
		private LocalizedText _localisedRarityText;
		#endregion
		#region - - - - - - Dependency Injection - - - - - -

		ResourceManager _resourceManager;
		DataManager _dataManager;
		DeliveryManager _deliveryManager;
		LocalizationManager _localizationManager;
		IGEventManager _igEventManager;

		[Inject]
		void Initialise(ResourceManager resourceManager, DataManager dataManager, DeliveryManager deliveryManager, LocalizationManager localizationManager, IGEventManager igEventManager)
		{
			_resourceManager = resourceManager;
			_dataManager = dataManager;
			_deliveryManager = deliveryManager;
			_localizationManager = localizationManager;
			_igEventManager = igEventManager;
		}
		#endregion
		#region - - - - - - Unity Methods - - - - - -

		private void Awake()
		{
			GetReferences();
		}
		
		#endregion
		#region - - - - - - Private Methods - - - - - -

		private void GetReferences()
		{
			_contains = transform.SearchForNamedChild<Text>("ContainsText");
			_padding = transform.SearchForNamedChild("Padding");
			_scReward = transform.SearchForNamedChild("SCReward");
			_eventCurrencyReward = transform.SearchForNamedChild("EventCurrencyReward");
			_itemsReward = transform.SearchForNamedChild("ItemsReward");
			_rarityReward = transform.SearchForNamedChild("RarityReward");
			// The child rows are searched under their own reward containers, so each row's Text
			// must sit beneath its container.
			_scRewardText = _scReward.SearchForNamedChild<Text>("SCText");
			_localizedSCText = _scRewardText.GetComponent<LocalizedText>();
			_eventCurrencyText = _eventCurrencyReward.SearchForNamedChild<Text>("EventCurrencyText");
			_localizedEventCurrencyText = _eventCurrencyText.GetComponent<LocalizedText>();
			_itemsText = _itemsReward.SearchForNamedChild<Text>("ItemsText");
			_localizedItemsText = _itemsText.GetComponent<LocalizedText>();
			_rarityText = _rarityReward.SearchForNamedChild<Text>("RarityText");
			_localisedRarityText = _rarityText.GetComponent<LocalizedText>();
		}

		/// <summary>
		/// Applies one colour to all five texts with a chained assignment.
		/// </summary>
		public void SetTextColor(Color color)
		{
			_rarityText.color = _itemsText.color = _eventCurrencyText.color = _scRewardText.color = _contains.color =  color;
		}

		/// <summary>
		/// Resizes the fish text and shifts it by half the width change, which keeps its left edge
		/// in place when the pivot is centred. For example, growing from 150 to 200 moves
		/// anchoredPosition.x by +25.
		/// </summary>
		public void SetSCTextMaxWidth(float width)
		{
			var currentWidth = _scRewardText.rectTransform.sizeDelta.x;
			var difference = width - currentWidth;
			_scRewardText.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, width);
			var newAnchoredPosition = _scRewardText.rectTransform.anchoredPosition;
			newAnchoredPosition.x += difference * 0.5f;
			_scRewardText.rectTransform.anchoredPosition = newAnchoredPosition;
		}

		public void SetDeliverySlotFieldsForDeliveryID(string deliveryID)
		{
			var deliveryItemData = _dataManager.DeliveryItemsDB.GetByID(deliveryID);
			// Resetting the key refreshes the text to the bare localized word, so the number
			// prepended next is not added on top of an earlier prefix.
			_localizedSCText.SetKeyAndUpdate("FISH");
			// There is just one data entry for contents - the number of fish
			_scRewardText.text = deliveryItemData.Contents[0].Remove(0,3) + " " + _scRewardText.text;

			_localizedSCText.SetKeyAndUpdate("FISH");
	
			// Remove SC_ from the string
			string scRewardText = deliveryItemData.Contents[0].Remove(0, 3);
			_scRewardText.text = scRewardText + " " + _scRewardText.text;

			// Event Currency Reward
			EnableEventCurrencyField(false);
			if (_igEventManager.EventIsActive && _igEventManager.ActiveIGEvent.EventCurrencyName != null )
			{
				EnableEventCurrencyField(true);
				int amt = System.Convert.ToInt32(scRewardText);
				// The event currency gain is derived from the fish amount, so it is shown as a
				// minimum value.
				int eventCurrencyGain = _igEventManager.GetMinimumEventCurrencyGainForSC(amt);
				string eventCurrency = _localizationManager.GetString(_igEventManager.ActiveIGEvent.EventCurrencyName);

				_eventCurrencyText.text = eventCurrencyGain + " " + eventCurrency;
			}

			// Number of Items
			_localizedItemsText.SetKeyAndUpdate("ITEM_PLURAL");
			// The total is formatted with "n0", which adds group separators for the current
			// culture, for example "1,200".
			_itemsText.text = _deliveryManager.GetTotalItemsInDelivery(deliveryItemData).ToString("n0") + " " + _itemsText.text;

			// Rarity Reward
			var highestRarityCards = _deliveryManager.GetStringOfHighestRarityCards(deliveryItemData);
			var rarity = _deliveryManager.GetRarityOfCard(highestRarityCards);
			// Common cards produce an empty string, and the check below uses that empty string to
			// hide the rarity row.
			if (rarity != ItemRarity.Common)
			{

				var amountOfCard = _deliveryManager.GetAmountOfCard(highestRarityCards);
				_rarityText.text = amountOfCard + " " + _localizationManager.GetString(_resourceManager.GetLocalizationKeyFromRarity(rarity));
			}
			else
			{
				_rarityText.text = "";
			} 

			if (_rarityText.text == "")
			{
				_rarityReward.gameObject.SetActive(false);
			}
			else
			{
				_rarityReward.gameObject.SetActive(true);
			}

			CheckPadding();
		}

		private void CheckPadding()
		{
			// Padding shows whenever any of the four rows is inactive. This method only toggles
			// the event currency and rarity rows.
			var shouldPadd = !(_scReward.gameObject.activeSelf && _eventCurrencyReward.gameObject.activeSelf && _itemsReward.gameObject.activeSelf && _rarityReward.gameObject.activeSelf);

			_padding.gameObject.SetActive(shouldPadd);

		}

		void EnableEventCurrencyField(bool fieldEnabled)
		{
			_eventCurrencyReward.gameObject.SetActive(fieldEnabled);
		}

		#endregion

		#region - - - - - - Factory - - - - - -

		public class Factory : Factory<DeliveryContentsInfo>
        {
			/// <summary>
			/// Fields are filled right after creation. Awake has already found the child references
			/// by then, because Zenject instantiates the prefab first.
			/// </summary>
			public DeliveryContentsInfo Create(string deliveryID)
			{
				DeliveryContentsInfo instance = base.Create();

				instance.SetDeliverySlotFieldsForDeliveryID(deliveryID);

				return instance;
			}
        }
        #endregion
    }
}
