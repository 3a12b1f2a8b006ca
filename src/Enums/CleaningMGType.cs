namespace CatCafe.Enums
{
	/// <summary>
	/// Variants of the cleaning minigame.
	/// </summary>
	public enum CleaningMGType
	{
		Paws,
		CoffeeSpill
	}
}
