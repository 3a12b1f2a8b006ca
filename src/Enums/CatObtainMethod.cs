namespace CatCafe.Enums
{
	/// <summary>
	/// How a cat is obtained; Default cats unlock with the player's level.
	/// </summary>
	public enum CatObtainMethod
	{
		Default,
		Event,
		IAP
	}
}
