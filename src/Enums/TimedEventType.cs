namespace CatCafe.Enums
{
	/// <summary>
	/// Kinds of timed world event.
	/// </summary>
	public enum TimedEventType
	{
		KittenEvent
	}
}
