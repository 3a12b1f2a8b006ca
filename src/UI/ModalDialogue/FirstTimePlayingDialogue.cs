/*
 * Modal panel showing two localized description texts, both tinted with the brown text colour at
 * Start. GetReferences finds the two Text objects and their LocalizedText components after the
 * base panel's references. SetModalDialogueFields fills both keys from a
 * FirstTimePlayingDialogueBase.
 */
using UnityEngine.UI;
using Runaway.Extensions;

namespace CatCafe.UI.ModalDialogue
{
	public class FirstTimePlayingDialogue : ModalDialoguePanel
	{
		Text _topDescription;
		Text _bottomDescription;

		private CatCafe.Localization.LocalizedText _localizedTopDescription;
		private CatCafe.Localization.LocalizedText _localizedBottomDescription;

		private void Start()
		{
			SetColours ();
		}

		private void SetColours()
		{
			UnityEngine.Color brown = CatCafe.Managers.ColourReference.GetColour (ColourEnum.BrownColourText);
			_topDescription.color = _bottomDescription.color = brown;
		}

		protected override void GetReferences()
		{
			base.GetReferences ();

			_topDescription = transform.SearchForNamedChild<Text>("Container/TopDescription");
			_localizedTopDescription = _topDescription.GetComponent<CatCafe.Localization.LocalizedText>();

			_bottomDescription = transform.SearchForNamedChild<Text>("Container/BottomDescription");
			_localizedBottomDescription = _bottomDescription.GetComponent<CatCafe.Localization.LocalizedText>();
		}

		public override void SetModalDialogueFields(ModalDialogueBase modalDialogue)
		{
			base.SetModalDialogueFields(modalDialogue);

			// The direct cast throws InvalidCastException if the dialogue is not a
			// FirstTimePlayingDialogueBase.
			_localizedTopDescription.SetKeyAndUpdate((((FirstTimePlayingDialogueBase)modalDialogue).TopDescription));
			_localizedBottomDescription.SetKeyAndUpdate((((FirstTimePlayingDialogueBase)modalDialogue).BottomDescription));
		}
	}
}
