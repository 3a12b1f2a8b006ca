namespace CatCafe.Enums
{
	/// <summary>
	/// Kinds of in-game event.
	/// </summary>
	public enum IGEventType
	{
		RegularEvent,
		DoubleFishEvent,
		DoubleTokensEvent,
		DoubleCurrencyEvent,
		CurrencyCollecting,
		Challenge,
		RewardBasket,
		RewardDoubleBasket,
		RewardAllInOneBasket,
		UnlockReward
	}
}
