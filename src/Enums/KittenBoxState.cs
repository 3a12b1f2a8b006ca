namespace CatCafe.Enums
{
	/// <summary>
	/// Steps of the kitten box sequence, in the order the box goes through them.
	/// </summary>
	public enum KittenBoxState
	{
		TransitionIn,
		KittenModeInProgress,
		WaitingForKittens,
		TransitionOut
	}
}
