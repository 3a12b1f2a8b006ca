namespace CatCafe.Enums
{
	/// <summary>
	/// State of a navigation cell. Blocked comes first: cells stay blocked until the world bounds mark
	/// them Walkable.
	/// </summary>
	public enum NavigationState
	{
		Blocked,
		Walkable,
		Reserved,
		Obstacle,
		ObstaclePath
	}
}
