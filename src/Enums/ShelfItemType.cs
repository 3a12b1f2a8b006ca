namespace CatCafe.Enums
{
	/// <summary>
	/// Games and social networks shown on the shelf.
	/// </summary>
	public enum ShelfItemType
	{
		Flutter,
		Splash,
		Starlight,
		Email
	}
}
