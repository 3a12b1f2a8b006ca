namespace CatCafe.Enums
{
	/// <summary>
	/// The tips the delivery panel picks from at random; each shows "HOT_TIP_" and its position.
	/// </summary>
	public enum HappyHintEnum
	{
		Currencies,
		CatDetail,
		Pairing,
		XP,
		Hint5,
		Hint6,
		Hint7,
		Hint8,
		Hint9,
		Hint10
	}
}
