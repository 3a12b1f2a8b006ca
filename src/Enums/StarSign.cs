namespace CatCafe.Enums
{
	/// <summary>
	/// Star signs, one picked at random for each generated customer.
	/// </summary>
	public enum StarSign
	{
		Aries,
		Taurus,
		Gemini,
		Cancer,
		Leo,
		Virgo,
		Libra,
		Scorpio,
		Sagittarius,
		Capricorn,
		Aquarius,
		Pisces
	}
}
