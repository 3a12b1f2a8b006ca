namespace CatCafe.Enums
{
	/// <summary>
	/// Whether a cat in the catalogue can appear in the game.
	/// </summary>
	public enum CatIsActiveStatus
	{
		Active,
		No
	}
}
