/*
 * Shows a localized error dialog when an in-app purchase fails. Zenject calls Initialize, which
 * subscribes to ShopManager's failure event. The handler looks up the error code in a static table
 * of localization keys, and only codes listed there produce a dialog. The dialog's title is always
 * the same shop error key, while its description depends on the code.
 */
using System.Collections.Generic;
using CatCafe.Enums;
using CatCafe.Events;
using CatCafe.Managers;
using UPlatform;
using Zenject;

namespace CatCafe.UI
{
	public class FailedPurchaseUI : UnityEngine.MonoBehaviour
	{
		private const string ERROR_TITLE = "SHOP_ERROR_TITLE";
		/// <summary>
		/// Maps each purchase error code to the localization key of its message; the table is
		/// shared by all instances.
		/// </summary>
		private static readonly Dictionary<IAPErrors, string> ERROR_MESSAGES = new Dictionary<IAPErrors, string>
		{
			{ IAPErrors.InvalidReceipt, "PURCHASE_ERROR_INVALID_RECEIPT" },
			{ IAPErrors.ProductUnavailable, "PURCHASE_ERROR_PRODUCT_UNAVAILABLE" },
			{ IAPErrors.PurchasePending, "PURCHASE_ERROR_PURCHASE_PENDING" },
			{ IAPErrors.PurchasingUnavailable, "PURCHASE_ERROR_PURCHASING_UNAVAILABLE" },
			{ IAPErrors.StoreNotInitialised, "PURCHASE_ERROR_STORE_NOT_INITIALISED" },
			{ IAPErrors.UnknownError, "PURCHASE_ERROR_UNKNOWN_ERROR" },
			{ IAPErrors.TransportError, "PURCHASE_ERROR_TRANSPORT_ERROR"}
		};

		private ShopManager _shopManager;
		private ModalDialogueManager _modalDialogueManager;
		private LocalizationManager _localizationManager;

		[Inject]
		private void Initialize(ShopManager shopManager, ModalDialogueManager modalDialogueManager, LocalizationManager localizationManager)
		{
			_shopManager = shopManager;
			_modalDialogueManager = modalDialogueManager;
			_localizationManager = localizationManager;

			_shopManager.OnIAPPurchaseFailed += _shopManager_OnIAPPurchaseFailed;
		}

		private void _shopManager_OnIAPPurchaseFailed(object sender, IAPFailedEventArgs e)
		{
			// Error codes without an entry are ignored, so no dialog appears for them.
			if (ERROR_MESSAGES.ContainsKey(e.IAPError))
			{
				// Both strings are resolved when the failure arrives, so the dialog uses the
				// language active at that moment.
				var title = _localizationManager.GetString(ERROR_TITLE);
				var description = _localizationManager.GetString(ERROR_MESSAGES[e.IAPError]);

				_modalDialogueManager.CreateModalDialogueWithTitleAndDescriptionAndDeniability(title, description, false, ModalDialogueType.Error, null, "", 0.2f);
			}
		}
	}
}
