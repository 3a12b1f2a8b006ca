namespace CatCafe.Enums
{
	/// <summary>
	/// Colours of customer parts that regions weight: skin, eyes and hair.
	/// </summary>
	public enum PartColor
	{
		Fair,
		Medium,
		Yellow,
		Dark,
		Blue,
		Brown,
		Green,
		Black,
		Grey,
		Blond,
		Red,
		Pink
	}
}
