/*
 * Hub scene UI controller whose only behaviour is setting SceneName to "HubUI" when Zenject
 * injects it; showing and hiding come from the UISceneController base.
 */
using CatCafe.Enums;
using CatCafe.Instances;
using CatCafe.Managers;
using CatCafe.UI.CatInventory;
using CatCafe.UIControllers;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

namespace CatCafe.Hub
{
	public class HubUIController : UISceneController
	{
		#region Constants

		private const string SCENE_NAME = "HubUI";

		#endregion

		#region Fields

		private UIControllers.RunawayGameShelfController _runawayGameShelfController;

		#endregion

		#region Unity Lifecycle Methods

		[Inject]
		void Initialize()
		{
			SceneName = SCENE_NAME;
		}

		#endregion

		#region UISceneController Methods
		#endregion
	}
}
