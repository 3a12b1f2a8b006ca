/*
 * Declares the tracked game events. Each value is implicit and counts up from 0 in the listed
 * order, so inserting or moving a name renumbers every name after it.
 */
namespace CatCafe.Enums
{
	/// <summary>
	/// Game events sent to analytics, statistics and goals.
	/// </summary>
	public enum TrackedEvent
	{
		NewGameCreated,
		SessionStarted,
		LoadGameScene,
		PostLoadGameScene,
		PreGDPR,
		PostGDPR,
		CustomerInteraction,
		Minigame,
		OpenAdCompartment,
		TapCollectable,
		EarnSC,
		EarnHC,
		EarnHeart,
		EarnFurnitureToken,
		AdoptCat,
		CatLevelUp,
		TopupCatItems,
		PlayerLevelUp,
		BioOpened,
		CheckHeartsPanel,
		GoalHelpOpened,
		GoalComplete,
		EventGoalReached,
		BasketEarned,
		StartBasket,
		BasketOpened,
		ShopPurchase,
		TieredIAPCreated,
		AcquireFurniture,
		PlaceFurniture,
		TakeSnapshot,
		SnapshotSharedTwitter
	}
}
