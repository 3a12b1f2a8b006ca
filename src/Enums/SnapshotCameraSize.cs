namespace CatCafe.Enums
{
	/// <summary>
	/// Photo sizes; Medium is the widget's starting size.
	/// </summary>
	public enum SnapshotCameraSize
	{
		Small,
		Medium,
		Large,
		Square,
		Portrait
	}
}
