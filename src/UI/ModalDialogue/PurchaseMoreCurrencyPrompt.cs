/*
 * Prompts the player to buy more of one currency: the title and description are localized format
 * strings into which the currency's localized name is inserted, and accepting opens the shop at
 * that currency's pack type. Awake finds references and raises the animation speed to 7.
 */
using CatCafe.Enums;
using CatCafe.Managers;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

namespace CatCafe.UI.ModalDialogue
{
	public class PurchaseMoreCurrencyPrompt : ModalDialoguePanel
	{
		private LocalizationManager _localizationManager;
		private ResourceManager _resourceManager;
		private MenuManager _menuManager;

		[Inject]
		private void Initialize(LocalizationManager localizationManager, ResourceManager resourceManager, MenuManager menuManager)
		{
			_localizationManager = localizationManager;
			_resourceManager = resourceManager;
			_menuManager = menuManager;
		}

		private void Awake()
		{
			GetReferences();

			AnimationSpeed = 7f;
		}

		protected override void GetReferences()
		{
			base.GetReferences();
		}
		private PurchaseMoreCurrencyBase _purchaseMoreCurrencyBase;
		public override void SetModalDialogueFields(ModalDialogueBase modalDialogue)
		{
			base.SetModalDialogueFields(modalDialogue);

			modalDialogue.OnDialogueDismissed += HandleDialogueDismissed;

			// The dialogue must be a PurchaseMoreCurrencyBase; it is kept so the dismissal handler
			// can read Currency later.
			_purchaseMoreCurrencyBase = modalDialogue as PurchaseMoreCurrencyBase;

			string localizedTitle = _localizationManager.GetString(_purchaseMoreCurrencyBase.Title);
			string localizedDescription = _localizationManager.GetString(_purchaseMoreCurrencyBase.Description);

			string currencyLocKey = _resourceManager.GetLocalizationKeyForItemOrCurrency(null, ItemType.Cats, _purchaseMoreCurrencyBase.Currency);
			string currencyLocalizedName = _localizationManager.GetString(currencyLocKey);

			// These overwrite the text the base method set; for example a localized title "More
			// {0}" with the name "Gems" becomes "More Gems".
			_titleText.text = string.Format(localizedTitle, currencyLocalizedName);
			_genericDescriptionText.text = string.Format(localizedDescription, currencyLocalizedName);
		}

		private void HandleDialogueDismissed(bool accepted)
		{
			if (accepted)
			{
				_menuManager.OpenShop(_resourceManager.GetShopPackTypeFromCurrency(_purchaseMoreCurrencyBase.Currency));
			}

			// Each subscription answers a single dismissal, so a later dismissal of the same
			// dialogue does not reopen the shop.
			_purchaseMoreCurrencyBase.OnDialogueDismissed -= HandleDialogueDismissed;
		}
	}
}
