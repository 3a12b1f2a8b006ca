/*
 * Carries a snapshot's save location and camera size to a share modal, with the modal type always
 * fixed to SnapshotShare.
 */
using CatCafe.Enums;

namespace CatCafe.UI.ModalDialogue
{
	public class SnapshotShareBase : ModalDialogueBase
	{
		public SnapshotCameraSize CameraSize;
		public string SnapshotSaveLocation;

		public SnapshotShareBase(string snapshotSaveLocation, SnapshotCameraSize cameraSize)
		{
			ModalType = ModalDialogueType.SnapshotShare;
			SnapshotSaveLocation = snapshotSaveLocation;
			CameraSize = cameraSize;
		}
	}
}
