namespace CatCafe.Enums
{
	/// <summary>
	/// What a customer's AI is currently doing.
	/// </summary>
	public enum CustomerAction
	{
		Unsure,
		Enter,
		MoveToPoint,
		MoveToWaitingArea,
		Wait,
		WaitForService,
		InteractWithCat,
		InteractWithKitten,
		ReactToPlayfulCat,
		Excited,
		WaitForReward,
		Leave
	}
}
