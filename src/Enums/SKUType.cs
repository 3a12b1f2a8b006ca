namespace CatCafe.Enums
{
	/// <summary>
	/// How the store sells a pack: used up when bought, bought once, or renewed.
	/// </summary>
	public enum SKUType
	{
		Consumable,
		NonConsumable,
		Subscription
	}
}
