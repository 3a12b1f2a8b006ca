namespace CatCafe.Enums
{
	/// <summary>
	/// What a platform calendar entry says about a game on the shelf; None when no entry is running.
	/// </summary>
	public enum CalendarEventType
	{
		None,
		New,
		Event,
		Bonus
	}
}
