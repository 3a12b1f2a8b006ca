namespace CatCafe.Enums
{
	/// <summary>
	/// Ids of the reward prefab factories injected into the event panel.
	/// </summary>
	public enum PrefabTypeEnum
	{
		EventRewardItem,
		HighlightedReward
	}
}
