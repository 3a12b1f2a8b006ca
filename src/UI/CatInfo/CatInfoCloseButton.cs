/*
 * Button handler that hides the cat info view through the injected CatInfoController, then resets
 * the cat inventory menu through the injected CatInventoryController.
 */
using CatCafe.UIControllers;
using Zenject;
using UnityEngine;

namespace CatCafe.UI.CatInfo
{
	public class CatInfoCloseButton : MonoBehaviour
	{
		private CatInfoController _catInfoController;
		private CatInventoryController _catInventoryController;

		[Inject]
		private void Initialise(CatInfoController catInfoController, CatInventoryController catInventoryController)
		{
			_catInfoController = catInfoController;
			_catInventoryController = catInventoryController;
		}

		public void CloseCatInfo()
		{
			_catInfoController.HideCatInfo ();
			_catInventoryController.ResetMenu ();
		}
	}
}
