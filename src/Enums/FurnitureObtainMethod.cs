namespace CatCafe.Enums
{
	/// <summary>
	/// How a furniture item is obtained; only ShopRotation items enter the rotating shop.
	/// </summary>
	public enum FurnitureObtainMethod
	{
		Standard,
		ShopRotation
	}
}
