/*
 * Carries the currency a purchase-more modal is about, alongside the usual title, description and
 * deny option passed to the base.
 */
using CatCafe.Enums;

namespace CatCafe.UI.ModalDialogue
{
	public class PurchaseMoreCurrencyBase : ModalDialogueBase
	{
		public Currency Currency;

		public PurchaseMoreCurrencyBase(
			string title, string description, bool canDeny,
			ModalDialogueType modalType,
			OnDialogueDismissedHandler onDialogueDismissed,
			Currency dialogueCurrency
		) : base(title, description, canDeny, modalType, onDialogueDismissed)
		{
			Currency = dialogueCurrency;
		}
	}
}
