namespace CatCafe.Enums
{
	/// <summary>
	/// The currencies a transaction, price or collectible is counted in.
	/// </summary>
	public enum Currency
	{
		SC,
		HC,
		Tokens,
		Hearts,
		XP,
		EventCurrency,
		KittenCurrency,
		RealCurrency,
		SHC,
		Catnip,
		GBP
	}
}
