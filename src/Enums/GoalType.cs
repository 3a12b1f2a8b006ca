namespace CatCafe.Enums
{
	/// <summary>
	/// Kinds of goal; AllComplete is the bonus goal given once the others are done.
	/// </summary>
	public enum GoalType
	{
		Assign,
		AssignCat,
		AssignTrait,
		Minigame,
		Earn,
		LevelUpCats,
		OpenBaskets,
		CheckBio,
		EarnBasket,
		StartBasket,
		TapCollectable,
		Photo,
		AdoptCat,
		CheckHeartsPanel,
		LevelUpPlayer,
		BuyFurniture,
		PlaceFurniture,
		AllComplete
	}
}
