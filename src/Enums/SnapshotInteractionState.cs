namespace CatCafe.Enums
{
	/// <summary>
	/// Interaction a photo goal asks for; None asks for nothing.
	/// </summary>
	public enum SnapshotInteractionState
	{
		None,
		Interacting,
		// The snapshot finds a cat serving a customer under this name; photo goals read it as Interacting.
		InInteraction = Interacting,
		NotInInteraction
	}
}
