/*
 * Toggles this object in step with the snapshot-mode controller's events. It becomes active when
 * the mode is shown, goes inactive when a snapshot is ready, comes back when the snapshot
 * completes, and goes inactive when the mode is hidden. All four subscriptions are made in the
 * injection method, so the object reacts only after injection.
 */
using System;
using CatCafe.Managers;
using Zenject;
using UnityEngine;

namespace CatCafe.SnapshotSharing
{
    public class SnapshotTint : MonoBehaviour
    {
        private SnapshotModeUIController _snapshotModeUIController;

        [Inject]
        private void Initialize(SnapshotModeUIController snapshotModeUIController)
        {
            _snapshotModeUIController = snapshotModeUIController;

            _snapshotModeUIController.OnShown += HandleSnapshotModeEntered;
            _snapshotModeUIController.OnHidden += HandleSnapshotModeExited;
            _snapshotModeUIController.OnSnapshotReady += HandleSnapshotReady;
            _snapshotModeUIController.OnSnapshotComplete += HandleShapshotCompleted;
        }

        public void HandleSnapshotModeEntered(object sender, EventArgs e)
        {
            gameObject.SetActive(true);
        }

        public void HandleSnapshotModeExited(object sender, EventArgs e)
        {
            gameObject.SetActive(false);
        }

        public void HandleSnapshotReady()
        {
            gameObject.SetActive(false);
        }

        public void HandleShapshotCompleted(bool fullCafe)
        {
            gameObject.SetActive(true);
        }
    }
}
