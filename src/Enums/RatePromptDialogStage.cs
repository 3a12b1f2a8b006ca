namespace CatCafe.Enums
{
	/// <summary>
	/// Stages of the rate prompt: the first question, then the like or dislike follow-up.
	/// </summary>
	public enum RatePromptDialogStage
	{
		Start,
		Like,
		Dislike
	}
}
