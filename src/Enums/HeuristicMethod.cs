namespace CatCafe.Enums
{
	/// <summary>
	/// Distance estimates for path finding.
	/// </summary>
	public enum HeuristicMethod
	{
		Manhattan,
		Diagonal
	}
}
