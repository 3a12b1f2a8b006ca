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
		UnlockReward,
		// The event scene shows its double-reward panel for these; that panel shows the double fish,
		// tokens and currency events.
		RewardBasket = DoubleFishEvent,
		RewardDoubleBasket = DoubleTokensEvent,
		RewardAllInOneBasket = DoubleCurrencyEvent
	}
}
