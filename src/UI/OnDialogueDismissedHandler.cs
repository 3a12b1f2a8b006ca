namespace CatCafe.UI
{
	/// <summary>
	/// Called when a modal dialogue closes, with whether it was accepted.
	/// </summary>
	public delegate void OnDialogueDismissedHandler(bool accepted);
}
