namespace CatCafe.Enums
{
	/// <summary>
	/// A cat's personality traits. Trait sprites are named by the numeric value ("Trait_3").
	/// </summary>
	public enum CatTrait
	{
		Friendly,
		Shy,
		Playful,
		Chill,
		Capricious,
		Curious,
		Gentle,
		Assertive,
		Goofy,
		Adventurous,
		Cuddly,
		Sleepy,
		Smart
	}
}
