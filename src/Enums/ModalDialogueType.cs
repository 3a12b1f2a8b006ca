namespace CatCafe.Enums
{
	/// <summary>
	/// Kinds of modal dialogue.
	/// </summary>
	public enum ModalDialogueType
	{
		Notification,
		FirstTimeNotification,
		Error,
		ErrorViewer,
		LevelUp,
		CustomerBio,
		VIPCustomerBio,
		GoalHelp,
		RatePrompt,
		SnapshotShare,
		PurchaseMoreCurrencyPrompt
	}
}
