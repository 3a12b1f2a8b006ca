/*
 * Shows the snapshot-mode button's parent object only once the player's level is 3 or more, and
 * opens the snapshot menu on click. Injection subscribes to inventory level-ups. Start hides the
 * badge and applies the current level from the world inventory, so the button is right before any
 * level-up fires.
 */
using Runaway.Extensions;
using UnityEngine;
using UnityEngine.UI;
using CatCafe.Managers;
using Zenject;

namespace CatCafe.SnapshotSharing
{
    public class SnapshotModeButtonDisplay : MonoBehaviour
    {
        public Sprite DefaultSprite;
        public Sprite ActiveSprite;

        SnapshotModeUIController _snapshotModeUIController;
        InventoryManager _inventoryManager;
        WorldManager _worldManager;
        RectTransform _badge;

        Image _snapshotImage;

        [Inject]
        private void Initialize(SnapshotModeUIController snapshotModeManager, InventoryManager inventoryManager,WorldManager worldManager)
        {
            _snapshotModeUIController = snapshotModeManager;
            _inventoryManager = inventoryManager;
            _worldManager = worldManager;
            // Every level-up from now on re-runs the level check, so the button appears the moment
            // the player reaches level 3.
            _inventoryManager.OnPlayerLevelUp += HandlePlayerLevelUp;
        }

        private void Awake()
        {
            GetReferences();
        }

        private void GetReferences()
        {

            _badge = this.transform.SearchForNamedChild<RectTransform>("Badge");
            _snapshotImage = this.transform.SearchForNamedChild<Image>("SnapshotIcon");
        }

        private void Start()
        {
            _badge.gameObject.SetActive(false);
            HandlePlayerLevelUp(_worldManager.GetInventory().Level);
        }

        public void OnClick()
        {
            _snapshotModeUIController.ShowMenu(null);
        }

        /// <summary>
        /// The parent is first deactivated and then reactivated only at 3.0 or more. For example,
        /// level 2 leaves it hidden and level 3 shows it.
        /// </summary>
        public void HandlePlayerLevelUp(float playerLevel)
        {
            GameObject snapshotIcon = this.transform.parent.gameObject;
            snapshotIcon.SetActive(false);
            if (playerLevel >= 3.0f)
            snapshotIcon.SetActive(true);
        }
    }
}
