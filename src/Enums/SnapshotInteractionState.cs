namespace CatCafe.Enums
{
	/// <summary>
	/// Interaction a photo goal asks for; None asks for nothing.
	/// </summary>
	public enum SnapshotInteractionState
	{
		None,
		Interacting,
		InInteraction,
		NotInInteraction
	}
}
