namespace CatCafe.Enums
{
	/// <summary>
	/// Kinds of furniture and of the world's customisable parts.
	/// </summary>
	public enum FurnitureType
	{
		Default,
		Normal,
		Rug,
		Wall,
		FloorObject,
		InteractiveFurniture,
		WorldFloor,
		WorldWall,
		WorldWindow,
		WorldEntranceFloor,
		WorldDivider,
		WorldDoor
	}
}
