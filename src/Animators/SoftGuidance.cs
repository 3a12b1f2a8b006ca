/*
 * Shows guidance hints: two wall arrows that point towards tracked targets sitting too far
 * sideways from the main camera, plus pulsing circle hints for the cat inventory, delivery and
 * closing. Update rescans the target list every frame to place and enable the arrows. The
 * Set*GuidanceActive methods start or stop the circle pulses and store whether each circle should
 * be on. SetDisplayWidget and HandleGameResumed read those stored flags to bring the circles back
 * after they were hidden or the game was paused.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using CatCafe.Managers;
using DG.Tweening;
using Runaway.Extensions;
using Zenject;

namespace CatCafe.Animators
{
    public class SoftGuidance : HintBase
    {
        private WorldManager _worldManager;

        private Image _wallHintLeft;
        private Image _wallHintRight;
        private Canvas _catCircleHintCanvas;
        private Canvas _deliveryCircleHintCanvas;
        private SoftGuidanceHint _catInventoryCircleHint;
        private SoftGuidanceHint _deliveryCircleHint;
        private SoftGuidanceHint _closeGuidance;
        private Camera _mainCam;
        /// <summary>
        /// These flags record the requested state even while the circle is stopped, so it can be
        /// restarted later.
        /// </summary>
        private bool _catInventoryCircleIsActive = false;
        private bool _deliveryCircleIsActive = false;

        /// <summary>
        /// Targets are kept in the order they were added, so the first qualifying target on each
        /// side decides where that side's arrow goes.
        /// </summary>
        private List<Transform> _targetTransforms = new List<Transform>();
        public float DistanceToCancel = 1.0f;

        private const float CAT_HINT_LEVEL_CUTOFF = 3.0f;
        private const float DELIVERY_HINT_LEVEL_CUTOFF = 8.0f;

        private void Awake()
        {
            // The canvases and CloseGuidance are found by scene name, so they must exist when
            // Awake runs or the following GetComponent calls fail.
            _wallHintLeft = transform.SearchForNamedChild<Image>("WallHintLeft", false);
            _wallHintRight = transform.SearchForNamedChild<Image>("WallHintRight", false);
            _catCircleHintCanvas = GameObject.Find("CatCircleHintCanvas").GetComponent<Canvas>();
            _deliveryCircleHintCanvas = GameObject.Find("DeliveryCircleHintCanvas").GetComponent<Canvas>();
            _catInventoryCircleHint = _catCircleHintCanvas.GetComponentInChildren<SoftGuidanceHint>();
            _deliveryCircleHint = _deliveryCircleHintCanvas.GetComponentInChildren<SoftGuidanceHint>();
            _closeGuidance = GameObject.Find("CloseGuidance").GetComponent<SoftGuidanceHint>();
            _mainCam = Camera.main;
        }

        [Inject]
        public void Initialise(WorldManager worldManager, GamePauseManager gamePauseManager)
        {
            _worldManager = worldManager;
            // Subscribing here lets a resumed game reapply the stored circle states.
            gamePauseManager.OnGameResumed += HandleGameResumed;
        }

        public void SetTargetToGuideTowards(Transform target)
        {
            _targetTransforms.Add(target);
        }

        public void RemoveTargetToGuideTowards(Transform target)
        {
            _targetTransforms.Remove(target);
        }

        protected override void SetDisplayWidget(bool active)
        {
            if (active)
            {
                // Restart the circles if they were already on
                if (_catInventoryCircleIsActive)
                {
                    // A delay of zero restarts the pulse at once, and only for circles whose flag
                    // is still set.
                    _catInventoryCircleHint.StartPulse(0.0f);
                }
                if (_deliveryCircleIsActive)
                {
                    _deliveryCircleHint.StartPulse(0.0f);
                }
            }
            else
            {
                // Stopping the pulses leaves both flags as they were, so reactivating brings them
                // back.
                _catInventoryCircleHint.Stop();
                _deliveryCircleHint.Stop();
            }

            // This toggles the arrow GameObjects, while Update only flips each Image's enabled
            // flag.
            _wallHintLeft.gameObject.SetActive(active);
            _wallHintRight.gameObject.SetActive(active);
        }

        public override void HandleFurnitureModeSet(bool furnitureModeSet)
        {
            // Furniture mode hides the guidance, and leaving it shows the guidance again.
            SetDisplayWidget(!furnitureModeSet);
        }

        private void Update()
        {
            bool leftTurnedOn = false;
            bool rightTurnedOn = false;

            // Determine if any targets are outside of view
            List<int> removeIndices = new List<int>();
            for (int i = 0; i < _targetTransforms.Count; i++)
            {
                if (_targetTransforms[i] == null)
                {
                    removeIndices.Add(i);
                }
                else if (Mathf.Abs(_targetTransforms[i].position.x - _mainCam.transform.position.x) > DistanceToCancel)
                {
                    // Once a side is lit, later targets cannot move that arrow.
                    if (!leftTurnedOn)
                    {
                        leftTurnedOn = TurnOnAndPositionLeftArrow(_targetTransforms[i]);
                    }
                    if (!rightTurnedOn)
                    {
                        rightTurnedOn = TurnOnAndPositionRightArrow(_targetTransforms[i]);
                    }
                }
            }
            
            // Clean up any null references from the notify list
            for (int i = removeIndices.Count - 1; i >= 0; i--)
            {
                _targetTransforms.RemoveAt(removeIndices[i]);
            }

            if (leftTurnedOn)
            {
                _wallHintLeft.enabled = true;
            }
            else
            {
                _wallHintLeft.enabled = false;
            }

            if (rightTurnedOn)
            {
                _wallHintRight.enabled = true;
            }
            else
            {
                _wallHintRight.enabled = false;
            }
        }

        private bool TurnOnAndPositionLeftArrow(Transform targetTransform)
        {
            // Turn on if the target is outside on the left
            if (targetTransform.position.x < _mainCam.transform.position.x)
            {
                // Only y follows the target, so the arrow stays against its wall.
                _wallHintLeft.transform.position = new Vector3(_wallHintLeft.transform.position.x, targetTransform.position.y);
                return true;
            }
            return false;
        }

        private bool TurnOnAndPositionRightArrow(Transform targetTransform)
        {
            // Turn on if the target is outside on the right
            if (targetTransform.position.x > _mainCam.transform.position.x)
            {
                _wallHintRight.transform.position = new Vector3(_wallHintRight.transform.position.x, targetTransform.position.y);
                return true;
            }
            return false;
        }

        public void SetDeliveryGuidanceActive(bool active, float delay = 0.0f)
        {
            // At inventory level 8 or above, a request to show the circle is ignored and the
            // stored flag is not changed. Hiding is always allowed.
            if (active && (_worldManager.GetInventory().Level >= DELIVERY_HINT_LEVEL_CUTOFF))
            {
                return;
            }

            _deliveryCircleIsActive = active;
            // An inactive object stops the pulse but keeps the flag as true.
            if (active && gameObject.activeSelf)
            {
                _deliveryCircleHint.StartPulse(delay);
                return;
            }
            _deliveryCircleHint.Stop();
        }

        public void SetCatHintGuidanceActive(bool active, float delay = 0.0f)
        {
            // The cat hint stops appearing from level 3, earlier than the delivery hint.
            if (active && (_worldManager.GetInventory().Level >= CAT_HINT_LEVEL_CUTOFF))
            {
                return;
            }

            _catInventoryCircleIsActive = active;
            if (active && gameObject.activeSelf)
            {
                _catInventoryCircleHint.StartPulse(delay);
                return;
            }
            _catInventoryCircleHint.Stop();
        }

        /// <summary>
        /// This hint has no level cutoff and no stored flag, so nothing restores it after pausing
        /// or furniture mode.
        /// </summary>
        public void SetCloseGuidanceActive(bool active, float delay = 0.0f)
        {
            if (active && gameObject.activeSelf)
            {
                _closeGuidance.StartPulse(delay);
                return;
            }
            _closeGuidance.Stop();
        }

        public void HideWhileMenuUp(bool show)
        {
            // A true argument moves both circle canvases to the "UI" sorting layer, and false
            // returns them to "Default".
            if (show)
            {
                _catCircleHintCanvas.sortingLayerName = "UI";
                _deliveryCircleHintCanvas.sortingLayerName = "UI";
                return;
            }
            _catCircleHintCanvas.sortingLayerName = "Default";
            _deliveryCircleHintCanvas.sortingLayerName = "Default";
        }

        public void HandleGameResumed()
        {
            // The stored flags are replayed with no delay, and only when furniture mode is not
            // active.
            if (!_furnitureManager.IsFurnitureModeActive())
            {
                SetCatHintGuidanceActive(_catInventoryCircleIsActive);
                SetDeliveryGuidanceActive(_deliveryCircleIsActive);
            }
        }
    }
}
