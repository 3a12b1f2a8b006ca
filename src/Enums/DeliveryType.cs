namespace CatCafe.Enums
{
	/// <summary>
	/// Kinds of delivery basket.
	/// </summary>
	public enum DeliveryType
	{
		Normal,
		Free,
		Burnt
	}
}
