namespace CatCafe.Enums
{
	/// <summary>
	/// Sort orders of the cat inventory, cycled by the sort button in this order.
	/// </summary>
	public enum CatInventorySortType
	{
		Number,
		Level,
		Discovered,
		Trait
	}
}
