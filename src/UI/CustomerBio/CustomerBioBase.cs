/*
 * Carries one customer's bio data to the customer bio panel as a modal dialogue payload. The first
 * two constructors build a plain or a VIP payload. The third builds a titled text dialogue and
 * leaves every customer field null.
 */
namespace CatCafe.UI.CustomerBio
{
	public class CustomerBioBase : ModalDialogueBase
	{
		public CatCafe.Instances.CustomerInstance CustomerInstance;

		public string Name;
		public string Ethnicity;
		/// <summary>
		/// Stored as text, but the bio panel parses it with int.Parse, so it must hold an integer.
		/// A value of zero or less keeps the age out of the shown name.
		/// </summary>
		public string Age;
		public string Occupation;
		/// <summary>
		/// Only the second constructor sets this. The VIP panel reads one entry per unlocked
		/// paragraph, so it needs at least that many entries.
		/// </summary>
		public string[] VIPDescriptions;

		public CustomerBioBase(
			CatCafe.Instances.CustomerInstance customer,
			string name, string ethnicity, string age, string occupation,
			Enums.ModalDialogueType modalType,
			OnDialogueDismissedHandler onDialogueDismissed,
			float animationDuration = 0.2f
		) : base(false, modalType, onDialogueDismissed, animationDuration)
		{
			CustomerInstance = customer;
			Name = name;
			Ethnicity = ethnicity;
			Age = age;
			Occupation = occupation;

			// ModalType and the dismiss handler are assigned here as well as being passed to the
			// base constructor.
			ModalType = modalType;
			OnDialogueDismissed = onDialogueDismissed;
		}

		public CustomerBioBase(
			CatCafe.Instances.CustomerInstance customer,
			string name, string ethnicity, string age, string occupation, string[] descriptions,
			Enums.ModalDialogueType modalType,
			OnDialogueDismissedHandler onDialogueDismissed,
			float animationDuration = 0.2f
		) : base(false, modalType, onDialogueDismissed, animationDuration)
		{
			CustomerInstance = customer;
			Name = name;
			Ethnicity = ethnicity;
			Age = age;
			Occupation = occupation;
			VIPDescriptions = descriptions;

			ModalType = modalType;
			OnDialogueDismissed = onDialogueDismissed;

		}

		public CustomerBioBase(
			string title, string description, bool canDeny,
			Enums.ModalDialogueType modalType,
			OnDialogueDismissedHandler onDialogueDismissed,
			float animationDuration = 0.2f
		) : base(title, description, canDeny, modalType, onDialogueDismissed, animationDuration)
		{

        }
	}
}
