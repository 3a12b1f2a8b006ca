namespace CatCafe.Enums
{
	/// <summary>
	/// Personality types, one picked at random for each generated customer.
	/// </summary>
	public enum PersonalityType
	{
		ISTJ,
		ISFJ,
		INFJ,
		INTJ,
		ISTP,
		ISFP,
		INFP,
		INTP,
		ESTP,
		ESFP,
		ENFP,
		ENTP,
		ESTJ,
		ESFJ,
		ENFJ,
		ENTJ
	}
}
