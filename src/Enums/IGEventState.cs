namespace CatCafe.Enums
{
	/// <summary>
	/// The in-game event state that decides the bonus goal's rewards.
	/// </summary>
	public enum IGEventState
	{
		NoEvent,
		DefaultEvent,
		DoubleFishEvent,
		DoubleTokenEvent
	}
}
