namespace CatCafe.Enums
{
	/// <summary>
	/// Shop sections a pack belongs to.
	/// </summary>
	public enum ShopPackType
	{
		Undefined,
		StarterPack,
		TieredIAP,
		Random_Pick_One,
		Disc,
		Customisation,
		Item,
		Delivery,
		Fish,
		Tokens,
		KittyKash,
		FCM,
		Event,
		Other
	}
}
