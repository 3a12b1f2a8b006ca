/*
 * Shows one row in the event reward list: a localised label for a tier reward, drawn as
 * unclaimable, claimable or claimed. Awake finds the child objects and sets the default colours,
 * and the injected managers supply the reward data. Start hooks the claim button to ClaimClick.
 * ClaimClick passes the row and a successive-playthrough flag to whatever handler was assigned to
 * OnClaimButtonClicked. The nested factory creates a row, parents it, and hands the input-blocking
 * and audio managers to its button.
 */
using CatCafe.Managers;
using CatCafe.UI.InputBlocking;
using CatCafe.UI.UIButton;
using Zenject;
using Runaway.Extensions;
using UnityEngine;
using UnityEngine.UI;

namespace CatCafe.UI.InGameEvent
{
    public class RewardItem : MonoBehaviour
    {
        private Text _rewardLabel;
        private Image _bg;
        private Transform _claimButtonRoot;
        private CustomButton _claimButton;
        private Text _claimButtonText;
        private LayoutElement _layoutElement;

        [EditorReadOnly] private IGEventManager _igEventManager;
        [EditorReadOnly] private LocalizationManager _localizationManager;
        [EditorReadOnly] private DataManager _dataManager;
        [EditorReadOnly] private ResourceManager _resourceManager;

        /// <summary>
        /// The panel adds its claim handler here and reads RewardIndex from the row it is given to
        /// know which tier was clicked.
        /// </summary>
        public ClaimButtonClickedHandler OnClaimButtonClicked;
        public delegate void ClaimButtonClickedHandler(RewardItem reward, bool isSuccessivePlaythrough);

        /// <summary>
        /// Set in a field initializer; the label uses this colour in the unclaimable and claimable
        /// states.
        /// </summary>
        private Color _defaultTextColor = ColourReference.GetColour(ColourEnum.BrownColourText);
        public Color ClaimedTextColor;
        
        /// <summary>
        /// Index into the active event's TierRewards, set by the panel when it creates the row.
        /// </summary>
        public int RewardIndex;

        private void Awake()
        {
            GetReferences();
            SetInitialColors();
        }

        [Inject]
        private void Initialize(
            IGEventManager iGEventManager,
            LocalizationManager localizationManager,
            DataManager dataManager,
            ResourceManager resourceManager)
        {

            _igEventManager = iGEventManager;
            _localizationManager = localizationManager;
            _dataManager = dataManager;
            _resourceManager = resourceManager;
        }

        private void Start()
        {
            // Registered in Start, after Awake has found the button.
            _claimButton.RegisterEvent(ClaimClick);
        }

        private void SetInitialColors()
        {
            // set all the stuff to a default color
            _rewardLabel.color = _claimButtonText.color = _defaultTextColor;

        }


        private void GetReferences()
        {
            _rewardLabel = this.transform.SearchForNamedChild<Text>("RewardDescription");
            _bg = this.transform.SearchForNamedChild<Image>("BG");
            _claimButtonRoot = this.transform.SearchForNamedChild("ClaimButton");
            _claimButton = _claimButtonRoot.SearchForNamedChild<CustomButton>("ButtonBacking");
            _claimButtonText = _claimButtonRoot.SearchForNamedChild<Text>("ButtonText");
            _layoutElement = this.GetComponent<LayoutElement>();
        }

        public void ClaimClick()
        {
            // True on any playthrough after the first; for example, a NumCompletions of 2 gives
            // true.
            bool isSuccessivePlaythrough = _igEventManager.NumCompletions > 0;
            OnClaimButtonClicked(this, isSuccessivePlaythrough);
        }

        // ---------------------------------------------------------------------
        // Setting reward item content
        // ---------------------------------------------------------------------

        public void SetupWithReward(Instances.DeliveryInstance deliveryInstance)
        {
            // Fallback label, replaced by whichever branch below runs.
            _rewardLabel.text = "Good Basket";

            string deliverID = deliveryInstance.DeliveryID;

            // The delivery ID is checked by substring. FURN looks up the furniture name, CAT looks
            // up the cat name, and anything else is treated as a standard basket labelled by its
            // rarity.
            if (deliverID.Contains("FURN"))
            {
                string furnitureName = _dataManager.FurnitureDB.GetByID(deliverID).Name;
                _rewardLabel.text = _localizationManager.GetString(furnitureName);
            }
            else if (deliverID.Contains("CAT"))
            {
                _rewardLabel.text = _localizationManager.GetString(_dataManager.CatsDB.GetByID(deliverID).Name);
            }
            // standard Baskets with rarities
            else
            {
                // The rarity is turned into a localisation key by the resource manager.
                int rarity = deliveryInstance.DeliveryItemData.Rarity;

                string localizationKey = _resourceManager.GetLocalizationKeyFromBasketRarity(rarity);

                _rewardLabel.text = _localizationManager.GetString(localizationKey);
            }
        }

        public void MarkClaimed()
        {
            // Claimed hides the background and the button, and shows the label in
            // ClaimedTextColor.
            _bg.gameObject.SetActive(false);
            _rewardLabel.color = ClaimedTextColor;
            _claimButtonRoot.gameObject.SetActive(false);
        }

        public void MarkUnclaimable()
        {
            _bg.gameObject.SetActive(false);
            _rewardLabel.color = _defaultTextColor;
            _claimButtonRoot.gameObject.SetActive(false);
        }

        public void MarkClaimable()
        {
            // Claimable is the only state that shows the background and the claim button.
            _bg.gameObject.SetActive(true);
            _rewardLabel.color = _defaultTextColor;
            _claimButtonRoot.gameObject.SetActive(true);
        }

        public void SetAsLastReward()
        {
            // A taller minimum height in the layout makes the last reward stand out.
            _layoutElement.minHeight = 115;
        }



        // ---------------------------------------------------------------------
        // Zenject factory
        // ---------------------------------------------------------------------

        public class Factory : Factory<RewardItem>
        {
            private InputBlockerManager _inputBlockerManager;
            private AudioManager _audioManager;

            [Inject]
            public void Initialize(InputBlockerManager inputBlockerManager, AudioManager audioManager) {
                _inputBlockerManager = inputBlockerManager;
                _audioManager = audioManager;
            }
            
            
            public RewardItem Create(Transform parentTransform)
            {
                var item = base.Create();
                // Passing false keeps the row's local layout values under the new parent.
                item.transform.SetParent(parentTransform, false);

                // Only the first CustomButton found in the row's children receives the managers.
                var button = item.GetComponentInChildren<CustomButton>();
                button.Initialise(_inputBlockerManager, _audioManager);

                return item;
            }
        }
    }
}
