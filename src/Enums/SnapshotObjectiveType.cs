namespace CatCafe.Enums
{
	/// <summary>
	/// What a photo must show; Free accepts any photo.
	/// </summary>
	public enum SnapshotObjectiveType
	{
		Free,
		Cat,
		Customer,
		FullCafe
	}
}
