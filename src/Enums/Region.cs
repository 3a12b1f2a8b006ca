namespace CatCafe.Enums
{
	/// <summary>
	/// Regions a generated customer comes from.
	/// </summary>
	public enum Region
	{
		AmericaEurope,
		EastAsia,
		Africa,
		SouthAsia,
		SouthAmericaPolynesia
	}
}
