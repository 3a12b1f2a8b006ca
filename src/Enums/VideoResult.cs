namespace CatCafe.Enums
{
	/// <summary>
	/// How a rewarded video ended.
	/// </summary>
	public enum VideoResult
	{
		Completed,
		Interrupted,
		Error
	}
}
