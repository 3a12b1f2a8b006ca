namespace CatCafe
{
	/// <summary>
	/// Interface scenes loaded on top of the main scene; each name is the scene's name in the build.
	/// </summary>
	public enum UIScene
	{
		HubUI,
		SettingsUI,
		EventUI,
		SnapshotModeUI
	}
}
