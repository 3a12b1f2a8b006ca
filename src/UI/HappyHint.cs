/*
 * Shows or hides a hint panel by player level and earned deliveries, and sets its localized
 * description from a hint type. Zenject calls Initialize, which subscribes to XP gains, and
 * OnDestroy unsubscribes. Start and every XP gain re-run the visibility check. Awake finds the
 * "Description" child text and its LocalizedText, and on iPhone X resizes and moves the panel, so
 * it depends on _deviceManager already being injected. SetHintType maps each enum value to a tip
 * key, but while no delivery has been earned it always shows one fixed tip.
 */
using System.Linq;
using CatCafe.Enums;
using CatCafe.Instances;
using CatCafe.Localization;
using CatCafe.Managers;
using Runaway.Extensions;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

namespace CatCafe.UI
{
    public class HappyHint : MonoBehaviour
    {
        private Text _descriptionText;
        private LocalizedText _localizedDescription;

        [HideInInspector] public HappyHintEnum CurrentHintType;

        /// <summary>
        /// Lower bound is inclusive and upper bound exclusive, both compared against the float
        /// player level.
        /// </summary>
        public const float HAPPY_HINT_LEVEL_MIN = 3;
        public const float HAPPY_HINT_LEVEL_MAX = 9;

        private InventoryManager _inventoryManager;
        private DeviceManager _deviceManager;
        private DeliveryManager _deliveryManager;

        public float IPhoneXPostitionYOffset;
        public Vector2 IPhoneXSize = new Vector2(0.0f, 0.0f);

        [Inject]
        private void Initialize(InventoryManager inventoryManager, DeviceManager deviceManager, DeliveryManager deliveryManager)
        {
            _inventoryManager = inventoryManager;
            _deviceManager = deviceManager;
            _deliveryManager = deliveryManager;
            _inventoryManager.OnPlayerGainedXP += HandlePlayerGainedXP;
        }

        private void HandlePlayerGainedXP(float level)
        {
            updateIfShouldShowHappyHints();
        }

        private void HandleDeliveriesModified(DeliveryInstance[] deliveryInstanceModified, bool animate)
        {
            updateIfShouldShowHappyHints();
        }

        /// <summary>
        /// The handler stays subscribed while the panel is inactive, so a later XP gain can switch
        /// it back on.
        /// </summary>
        private void updateIfShouldShowHappyHints()
        {
            var level = _inventoryManager.GetPlayerLevel();
            // For example, level 3 or 8.5 shows the panel, while level 9 or 2 hides it.
            var shouldShow = level >= HAPPY_HINT_LEVEL_MIN && level < HAPPY_HINT_LEVEL_MAX;
            // This overrides the level range: at level 12 with zero earned deliveries the panel is
            // still shown.
            shouldShow |= !_deliveryManager.EarnedDeliveries.Any(); // When Alice tutorial is running, always show hint

            transform.gameObject.SetActive(shouldShow);
        }

        private void Start()
        {
            updateIfShouldShowHappyHints();
        }

        private void OnDestroy()
        {
            _inventoryManager.OnPlayerGainedXP -= HandlePlayerGainedXP;
        }

        private void Awake()
        {
            _descriptionText = gameObject.transform.SearchForNamedChild<Text>("Description");
            _localizedDescription = _descriptionText.GetComponent<LocalizedText>();

            if (_deviceManager.IsiPhoneX)
            {
                var rect = GetComponent<RectTransform>();
                rect.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, IPhoneXSize.y);

                transform.localPosition = new Vector3(transform.localPosition.x, IPhoneXPostitionYOffset, transform.localPosition.z);
            }
        }

        public void SetHintType(HappyHintEnum hintType)
        {
            // If Awake found no LocalizedText, nothing is updated and CurrentHintType keeps its
            // old value.
            if (_localizedDescription == null)
                return;

            // While no deliveries are earned, CurrentHintType is not changed by this call.
            if (!_deliveryManager.EarnedDeliveries.Any())
            {
                _localizedDescription.SetKeyAndUpdate("HOT_TIP_11");
                return;
            }

            CurrentHintType = hintType;

            // An enum value with no case below still sets CurrentHintType but leaves the text as
            // it was.
            switch (hintType)
            {
                case HappyHintEnum.Currencies:
                    _localizedDescription.SetKeyAndUpdate("HOT_TIP_1");
                    break;
                case HappyHintEnum.CatDetail:
                    _localizedDescription.SetKeyAndUpdate("HOT_TIP_2");
                    break;
                case HappyHintEnum.Pairing:
                    _localizedDescription.SetKeyAndUpdate("HOT_TIP_3");
                    break;
                case HappyHintEnum.XP:
                    _localizedDescription.SetKeyAndUpdate("HOT_TIP_4");
                    break;
                case HappyHintEnum.Hint5:
                    _localizedDescription.SetKeyAndUpdate("HOT_TIP_5");
                    break;
                case HappyHintEnum.Hint6:
                    _localizedDescription.SetKeyAndUpdate("HOT_TIP_6");
                    break;
                case HappyHintEnum.Hint7:
                    _localizedDescription.SetKeyAndUpdate("HOT_TIP_7");
                    break;
                case HappyHintEnum.Hint8:
                    _localizedDescription.SetKeyAndUpdate("HOT_TIP_8");
                    break;
                case HappyHintEnum.Hint9:
                    _localizedDescription.SetKeyAndUpdate("HOT_TIP_9");
                    break;
                case HappyHintEnum.Hint10:
                    _localizedDescription.SetKeyAndUpdate("HOT_TIP_10");
                    break;
            }
        }
    }
}
