/*
 * Forwards a tap to the CollectableUIBehaviour on the same object, cached in Awake, which starts
 * its move to the UI position.
 */
using UnityEngine;

namespace CatCafe.UI.CollectableUI
{
	public class CollectableUIButton : MonoBehaviour 
	{
		private CollectableUIBehaviour _collectableUIBehaviour;

		private void Awake()
		{
			_collectableUIBehaviour = GetComponent<CollectableUIBehaviour> ();
		}

		public void CollectableUITapped()
		{
			_collectableUIBehaviour.StartMovingToUIPosition ();
		}
	}
}
