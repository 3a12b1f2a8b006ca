namespace CatCafe.UI.ModalDialogue
{
	/// <summary>
	/// Payload of the first-time dialogue: the localisation keys of its top and bottom
	/// descriptions.
	/// </summary>
	public class FirstTimePlayingDialogueBase : ModalDialogueBase
	{
		public string TopDescription;
		public string BottomDescription;
	}
}
