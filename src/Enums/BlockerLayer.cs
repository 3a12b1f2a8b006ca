namespace CatCafe.Enums
{
	/// <summary>
	/// Which input a blocking layer covers.
	/// </summary>
	public enum BlockerLayer
	{
		World,
		HUD,
		HUDandWorld,
		All
	}
}
