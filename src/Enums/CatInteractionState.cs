namespace CatCafe.Enums
{
	/// <summary>
	/// Stages of a cat and customer interaction. Initial comes first: an interaction starts there.
	/// </summary>
	public enum CatInteractionState
	{
		Initial,
		Default,
		Standing_Hold,
		Walking_Carry,
		Patting,
		Floor,
		Chair,
		Floor_Sleep,
		Standing_Sleep,
		Chair_Sleep
	}
}
