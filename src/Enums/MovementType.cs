namespace CatCafe.Enums
{
	/// <summary>
	/// Ways of moving, each with its own speed.
	/// </summary>
	public enum MovementType
	{
		Walk,
		Run,
		Crawl
	}
}
