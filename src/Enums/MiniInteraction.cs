namespace CatCafe.Enums
{
	/// <summary>
	/// Short idle acts a free cat can be asked to do; None when it is doing none.
	/// </summary>
	public enum MiniInteraction
	{
		None,
		CatKnead,
		CatStretch,
		PostScratch
	}
}
