namespace CatCafe.Enums
{
	/// <summary>
	/// The minigames. Goals pick their minigame as a number from 0 to 2, so those three are the
	/// minigames a goal can ask for.
	/// </summary>
	public enum MinigameType
	{
		Brush = 0,
		Coffee = 1,
		CleanPawPrints = 2,
		MakeSalad,
		MakeSundae,
		MakeSmoothie,
		OpenCompartments,
		MakeWaffles,
		GiveCatTreat,
		CatToy,
		ThrowCatTreat,
		ScrubHairball,
		CatToss
	}
}
