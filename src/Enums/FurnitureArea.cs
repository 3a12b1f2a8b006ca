namespace CatCafe.Enums
{
	/// <summary>
	/// Which placement cells the grid overlay shows: none yet, floor cells, wall cells or all.
	/// </summary>
	public enum FurnitureArea
	{
		Undefined,
		Floor,
		Wall,
		All
	}
}
