/*
 * Makes the kitten event button rock back and forth with sparkles whenever the player holds enough
 * kitten currency for the configured target. Otherwise it resets the button to upright with no
 * sparkles. The check runs on every tick, registered at injection and unregistered on destroy.
 * Tapping the button hides all item selection windows, but only while the target is affordable.
 */
using CatCafe.Enums;
using CatCafe.Interfaces;
using CatCafe.Managers;
using Runaway.Extensions;
using UnityEngine;
using Zenject;

namespace CatCafe.UI.KittenEvent
{
    public class KittenEventActivateButton : MonoBehaviour, IGameTickable
    {
        private ItemSelectionScrollViewManager _itemSelectionScrollViewManager;
        private InventoryManager _inventoryManager;
        private DataManager _dataManager;
        /// <summary>
        /// Sets the direction of the next swing. Tick flips it each time the angle passes
        /// RotationalCap on either side.
        /// </summary>
        private bool RotateClockwise = true;
        /// <summary>
        /// Largest tilt in degrees each way from upright, and RotationalSpeed is degrees per
        /// second.
        /// </summary>
        public float RotationalCap = 45;
        public float RotationalSpeed = 10;

        private GameObject _sparkle;
        private StartableManager _startableManager;

        private void Awake()
        {
            _sparkle = transform.SearchForNamedChild("SparkleStars").gameObject;
        }

        [Inject]
        private void Initialise(ItemSelectionScrollViewManager itemSelectionScrollViewManager,
            InventoryManager inventoryManager, DataManager dataManager, StartableManager startableManager)
        {
            _itemSelectionScrollViewManager = itemSelectionScrollViewManager;
            _inventoryManager = inventoryManager;
            _dataManager = dataManager;
            _startableManager = startableManager;
            _startableManager.RegisterForTickUpdates(this);
        }

        public void ActivateKittenEvent()
        {
            // The target is read from the first entry of the misc config database.
            if (_inventoryManager.CanAfford(Currency.KittenCurrency,
                _dataManager.MiscConfigDB.Items[0].KittenModeTarget))
            {
                _itemSelectionScrollViewManager.HideAllWindows();
            }
        }

        public void Tick()
        {
            if(_inventoryManager.CanAfford(Currency.KittenCurrency,_dataManager.MiscConfigDB.Items[0].KittenModeTarget))
            {
                _sparkle.SetActive(true);
                if (RotateClockwise)
                {
                    transform.Rotate(Vector3.forward, RotationalSpeed * Time.deltaTime);
                    // Euler z lies in [0, 360), so a tilt on the other side reads near 360. With a
                    // cap of 45, the forward swing flips when z is in [45, 314), past +45. The
                    // reverse swing flips when z is in (46, 315), past -45.
                    if (transform.rotation.eulerAngles.z >= RotationalCap &&
                        transform.rotation.eulerAngles.z < (360 - (RotationalCap + 1)))
                    {
                        RotateClockwise = false;
                        return;
                    }
                }
                else
                {
                    transform.Rotate(Vector3.forward, -RotationalSpeed * Time.deltaTime);
                    if (transform.rotation.eulerAngles.z < (360 - RotationalCap) &&
                        transform.rotation.eulerAngles.z > (RotationalCap + 1))
                    {
                        RotateClockwise = true;
                        return;
                    }
                }
            }
            else
            {
                _sparkle.SetActive(false);
                // Resetting to zero makes the rocking restart from upright the next time the
                // target becomes affordable.
                transform.eulerAngles = Vector3.zero;
            }
        }

        /// <summary>
        /// Matches the registration made in Initialise, so ticks stop once the object is gone.
        /// </summary>
        private void OnDestroy()
        {
            _startableManager.UnregisterForTickUpdates(this);
        }
    }
}
