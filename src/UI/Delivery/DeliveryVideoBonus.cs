/*
 * Logs a watch-button tap and invokes WatchButtonCallbackHandler if one is assigned.
 */
using CatCafe.Enums;
using CatCafe.Instances;
using CatCafe.Managers;
using CatCafe.UI;
using CatCafe.UIControllers;
using UnityEngine;

namespace CatCafe.UI.Delivery
{
	public class DeliveryVideoBonus : MonoBehaviour
	{
		public DeliveryVideoBonus.WatchButtonCallback WatchButtonCallbackHandler;

		public void OnWatchButton()
		{
			Debug.Log("Watch button tap!");
			// With no handler assigned, a tap only logs.
			if (this.WatchButtonCallbackHandler != null)
			{
				this.WatchButtonCallbackHandler();
			}
		}

		public delegate void WatchButtonCallback();
	}
}
