namespace CatCafe.Enums
{
	/// <summary>
	/// What a cat's AI is currently doing.
	/// </summary>
	public enum CatAction
	{
		Unsure,
		Disabled,
		Wait,
		MoveToPoint,
		MoveToCustomer,
		InteractWithCustomer,
		InteractWithFurniture,
		SleepOnFurniture,
		Sleep,
		ScratchPost,
		UpOnSurface,
		ActPlayful,
		ActGoofy,
		WaitForMinigame,
		WaitForMiniInteraction,
		Retreat,
		Pay,
		Leave
	}
}
