namespace CatCafe.Enums
{
	/// <summary>
	/// Item rarities from lowest to highest. ItemRarityHelper steps up and down by the numeric
	/// value, so the values run from 0 without gaps.
	/// </summary>
	public enum ItemRarity
	{
		Common = 0,
		Uncommon = 1,
		Rare = 2,
		Epic = 3,
		Legendary = 4
	}
}
