using UnityEngine;
using UnityEngine.Events;

namespace CatCafe.UI
{
	//Used on UI button: Allows for the snapshot camera to be resized.
	public class SnapshotCameraSizeButton : MonoBehaviour {
		public delegate void OnSnapshotCameraSizeHandler();
		public OnSnapshotCameraSizeHandler OnSnapshotCameraSizeButtonPressed;

		/// <summary>
		/// Invokes only when a listener is attached, so a press with no subscriber does nothing.
		/// </summary>
		public void ButtonClickedHandler() {
			if(this.OnSnapshotCameraSizeButtonPressed != null) {
				this.OnSnapshotCameraSizeButtonPressed();
			}
		}
	}
}
