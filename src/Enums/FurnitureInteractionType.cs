namespace CatCafe.Enums
{
	/// <summary>
	/// What a furniture interaction point is for. None comes first: furniture without an interaction tag.
	/// </summary>
	public enum FurnitureInteractionType
	{
		None,
		CustomerSit,
		CustomerSit_Tall,
		CustomerSit_Short,
		Sleeping,
		CatSleep_Backing,
		CatScratch,
		CatInteract
	}
}
