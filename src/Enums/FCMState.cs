namespace CatCafe.Enums
{
	/// <summary>
	/// Club membership states.
	/// </summary>
	public enum FCMState
	{
		NonMember,
		Member,
		AwaitingRenewal,
		Active,
		Inactive
	}
}
