namespace CatCafe.Enums
{
	/// <summary>
	/// The games on the platform shelf, one per calendar in InnerPlatformSettings.
	/// </summary>
	public enum RunawayGame
	{
		CatCafe,
		Flutter,
		Splash,
		Starlight
	}
}
