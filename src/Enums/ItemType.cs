namespace CatCafe.Enums
{
	/// <summary>
	/// Kinds of item an ID or reward can stand for.
	/// </summary>
	public enum ItemType
	{
		Cats,
		Furniture,
		CatUpgradeItem,
		FCMSubscription,
		Delivery,
		EventBooster,
		HC,
		SC,
		FC,
		EC,
		GenericCurrency,
		SCurrency,
		FCurrency,
		HCurrency,
		HRTokens,
		HRRP,
		CollectionPoints,
		Token,
		FurnitureStorage,
		WorldFloor,
		WorldAccent
	}
}
