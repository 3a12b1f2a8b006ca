/*
 * Drives the in-game event panel: title, description, highlighted special-reward previews, one row
 * per tier reward, currency counter, goal target, progress bar, booster panel and a live
 * countdown. The injected Initialize stores the managers and finds every child reference, and
 * Awake, Start and RefreshPanel depend on this. RefreshPanel rebuilds the rows and previews from
 * the active event. It runs again whenever the event currency changes or a reward is claimed.
 * Requests to close come from the input blocker, the event handlers and the shop button, and are
 * raised as OnRequestClosePanel for a listener to act on.
 */
using CatCafe.Data;
using CatCafe.Enums;
using CatCafe.Managers;
using CatCafe.UIControllers;
using CatCafe.UI.InputBlocking;
using CatCafe.UI.ToolTip;
using CatCafe.UI.UIButton;
using DG.Tweening;
using Runaway.Extensions;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Zenject;


namespace CatCafe.UI.InGameEvent
{

    public class RegularEventUIBehaviour : MonoBehaviour
    {
        /// <summary>
        /// Pairs a highlighted reward ID with whether its preview gets the earned overlay.
        /// </summary>
        public class HighlightedRewardInfo
        {
            public string Reward; // the gameitem ID
            public bool ShowEarned; // this determines wheher or not to include an check overlay on the highlighted reward item

            public HighlightedRewardInfo(string reward, bool showEarned)
            {
                Reward = reward;
                ShowEarned = showEarned;
            }
        }
        /// <summary>
        /// Raised by RequestCloseUI with a null check, so having no subscriber is allowed.
        /// </summary>
        public event OnRequestClosePanelHandler OnRequestClosePanel;
        public delegate void OnRequestClosePanelHandler();

        // Dynamic Variables
        private Text _eventTitle;
        private Text _eventSubtitle;
        private Transform _descriptionRoot;
        private Text _descriptionSample;
        private Transform _highlightedRewardsRoot;
        private Transform _scoreSection;
        private Text _rewardsLabel;
        private Text _totalLabel;
        private Text _nextLabel;
        private Text _timeLeftLabel;
        private Text _timeLeftNumber;
        private Image _timerIcon;
        private Transform _rewardsSection;
        private EventProgressBar _progressBar;
        private Text _currencyCounterValue;
        private Text _goalValue;
        private Transform _rewardListRoot;
        private CustomButton _fakeCloseButton;
        private EventRewardsTooltip _eventRewardsTooltip;
        private EventBoosterPanel _eventBoosterPanel;

        // Local
        List<Text> _descriptions = new List<Text>();

        // highlighted rewards
        List<HighlightedReward> _highlightedRewards = new List<HighlightedReward>();
        /// <summary>
        /// Substrings searched for in each tier reward string; a match adds that reward to the
        /// highlighted previews. The list is static, so all instances share it.
        /// </summary>
        private static List<string> _rewardTypesToHighlight = new List<string>()
        {
            "FURN",
            "CAT",
        };

        // Other
        private List<RewardItem> _rewardItems = new List<RewardItem>();

        private const float PROGRESS_BAR_BOTTOM_MARGIN = 65f;
        private const int _maxHighlightedRewards = 3;

        // Manual references
        [EditorReadOnly]
        private IGEventManager _igEventManager;

        [EditorReadOnly]
        private DeliveryManager _deliveryManager;

        [EditorReadOnly]
        private TooltipController _tooltipController;

        [EditorReadOnly]
        private RewardItem.Factory _rewardItemFactory;

        [EditorReadOnly]
        private HighlightedReward.Factory _highlightedRewardFactory;

        [EditorReadOnly]
        private ResourceManager _resourceManager;

        [EditorReadOnly]
        private DeliveryController _deliveryController;

        [EditorReadOnly]
        private AudioManager _audioManager;

        [EditorReadOnly]
        private LocalizationManager _localizationManager;

        [EditorReadOnly]
        private WorldManager _worldManager;

        [EditorReadOnly]
        private ItemManager _itemManager;

        [EditorReadOnly]
        private MenuManager _menuManager;

        [EditorReadOnly]
        private InputBlockerManager _inputBlockerManager;
        /// <summary>
        /// Uniform scale used while the panel is hidden. Start applies it, and AnimateOut tweens
        /// back to it.
        /// </summary>
        public float OffScreenScale;

        // Variables
        [Header("Animation Variables")]
        public float OnScreenScale = 1.0f;
        public float AnimationSpeed = 5.0f;
        /// <summary>
        /// Added to a milestone's world position to place the rewards tooltip. It is built from a
        /// Vector2, so Z is 0.
        /// </summary>
        Vector3 _tooltipOffset = new Vector2(-1.52f, 0.5f);

        [Inject]
        void Initialize(
            IGEventManager IGEventManager,
            DeliveryManager deliveryManager,
            TooltipController tooltipController,
            [Inject(Id = PrefabTypeEnum.EventRewardItem)] RewardItem.Factory rewardItemFactory,
            [Inject(Id = PrefabTypeEnum.HighlightedReward)] HighlightedReward.Factory highlightedRewardFactory,
            ResourceManager resourceManager,
            DeliveryController deliveryController,
            AudioManager audioManager,
            LocalizationManager localizationManager,
            WorldManager worldManager,
            ItemManager itemManager,
            MenuManager menuManager,
            InputBlockerManager inputBlockerManager)
        {

            _igEventManager = IGEventManager;
            _deliveryManager = deliveryManager;
            _tooltipController = tooltipController;
            _rewardItemFactory = rewardItemFactory;
            _highlightedRewardFactory = highlightedRewardFactory;
            _resourceManager = resourceManager;
            _deliveryController = deliveryController;
            _audioManager = audioManager;
            _localizationManager = localizationManager;
            _worldManager = worldManager;
            _itemManager = itemManager;
            _menuManager = menuManager;
            _inputBlockerManager = inputBlockerManager;

            // References are found at injection time, so the event subscription in Awake and the
            // refresh in Start can use them.
            GetReferences();
        }

        
        void Awake()
        {
            // Rebuilds the panel whenever the event currency changes, and OnDestroy removes this
            // handler. This needs _igEventManager to be injected before Awake runs.
            _igEventManager.OnEventCurrencyModified += RefreshPanel;
     
        }
        void Start()
        {
            RefreshPanel();
            SetColors();

            // The blocker covers the HUD and the world. When the blocker is dismissed,
            // InputBlockerHideHandler asks for the panel to close.
            _inputBlockerManager.CreateBlockingLayer(BlockerLayer.HUDandWorld, true, true, InputBlockerHideHandler, true);
            // RefreshPanel has just set the scale to one, so the panel is shrunk back to its
            // hidden scale here, ready for AnimateIn.
            transform.localScale = new Vector3(OffScreenScale, OffScreenScale, OffScreenScale);
          
        }

        void OnDestroy()
        {
            _igEventManager.OnEventCurrencyModified -= RefreshPanel;
        }

        public void CleanUpBeforeCloseUI()
        {
            // Removes the HUD-and-world blocker layer that Start created.
            _inputBlockerManager.RemoveBlockingLayer(BlockerLayer.HUDandWorld, 0.2f);
        }

        // ---------------------------------------------------------------------
        // Called when we Instantiate
        // ---------------------------------------------------------------------

        void GetReferences()
        {
            // Top of the Panel
            Transform content = this.transform.SearchForNamedChild("Content");
            _eventTitle = content.SearchForNamedChild<Text>("Title");
            _eventSubtitle = content.SearchForNamedChild<Text>("Subtitle");

            _descriptionRoot = content.SearchForNamedChild("DescriptionRoot");
            _descriptionSample = _descriptionRoot.SearchForNamedChild<Text>("DescriptionText");
            // The sample is hidden and used only as a template; RefreshPanel shows clones of it.
            _descriptionSample.gameObject.SetActive(false);

            _highlightedRewardsRoot = content.SearchForNamedChild("HighlightedRewards");

            // middle half
            _scoreSection = content.SearchForNamedChild("ScoreSection");
            _rewardsLabel = _scoreSection.SearchForNamedChild<Text>("Rewards/RewardsTitle");

            _timeLeftLabel = _scoreSection.SearchForNamedChild<Text>("Rewards/TimeLeftLabel/TimeLeftValue");
            _timeLeftNumber = _scoreSection.SearchForNamedChild<Text>("Rewards/TimeLeft/TimeLeftValue");
            _timerIcon = _scoreSection.SearchForNamedChild<Image>("Rewards/TimeLeft/TimerIcon");

            _totalLabel = _scoreSection.SearchForNamedChild<Text>("CurrencyCounter/TotalText");
            _currencyCounterValue = _scoreSection.SearchForNamedChild<Text>("CurrencyCounter/CurrencyValue");
            _nextLabel = _scoreSection.SearchForNamedChild<Text>("GoalProgress/GoalText");
            _goalValue = _scoreSection.SearchForNamedChild<Text>("GoalProgress/CurrencyValue");

            _rewardsSection = content.SearchForNamedChild("RewardsSection");
            _rewardListRoot = _rewardsSection.SearchForNamedChild("RewardList");
            _progressBar = _rewardsSection.SearchForNamedChild<EventProgressBar>("ProgressBar");
            // Clicking a milestone on the progress bar opens the rewards tooltip through
            // HandleProgressBarMilestoneClicked.
            _progressBar.OnChildMilestoneClicked += HandleProgressBarMilestoneClicked;


            // Booster panel
            _eventBoosterPanel = content.SearchForNamedChild<EventBoosterPanel>("EventBooster");

            _fakeCloseButton = this.transform.SearchForNamedChild<CustomButton>("FakeCloseButton");

            // Event tooltip
            _eventRewardsTooltip = content.SearchForNamedChild<EventRewardsTooltip>("EventRewardsTooltip");
            // Called directly here, so the tooltip is set up during injection, before any
            // milestone click can show it.
            _eventRewardsTooltip.Start();
        }

        void SetColors()
        {
            // set all the junk
            Color standardTextColor = ColourReference.GetColour(ColourEnum.BrownColourText);
            // The colours come from the active event, so this needs one to exist; Start calls this
            // only after RefreshPanel.
            Color primaryColor = _igEventManager.ActiveIGEvent.PrimaryColour;
            Color secondaryColor = _igEventManager.ActiveIGEvent.SecondaryColour;

            _timeLeftLabel.color = _timeLeftNumber.color = primaryColor;
            _timerIcon.color = _currencyCounterValue.color = _goalValue.color = secondaryColor;

            _eventSubtitle.color = _rewardsLabel.color = _totalLabel.color = _nextLabel.color = standardTextColor;

            // Covers every Text under the description root, including the hidden sample and the
            // clones that RefreshPanel adds.
            foreach (var text in _descriptionRoot.GetComponentsInChildren<Text>())
                text.color = standardTextColor;

        }




        // ---------------------------------------------------------------------
        // Primary UI Refresh
        // ---------------------------------------------------------------------

        public void RefreshPanel()
        {
            // dont Refresh if not Enabled
            if (gameObject.activeSelf == false)
                return;

            // With no active event, the panel keeps its current contents and scale.
            if (!_igEventManager.EventIsActive)
                return;

            // A refresh restores full scale, which is why Start shrinks the panel again
            // afterwards.
            transform.localScale = Vector3.one;

            var igEvent = _igEventManager.ActiveIGEvent;

            if (igEvent == null)
            {
                return;
            }

            // The booster panel appears only when the manager allows it. It is in active mode if
            // the world status says a booster is running, and in available mode otherwise.
            if (_igEventManager.ShouldShowEventBoosterPanel())
            {
                _eventBoosterPanel.gameObject.SetActive(true);
                if (_worldManager.GetIGEventStatus().EventBoosterActive)
                {
                    _eventBoosterPanel.SetToActiveMode();
                }
                else
                {
                    _eventBoosterPanel.SetToAvailableMode();
                }
            }
            else
            {
                _eventBoosterPanel.gameObject.SetActive(false);
            }

            int currentEventTier = _igEventManager.GetCurrentRewardTier();
            int currentEventCurrency = _igEventManager.CurrentEventCurrencyQuantity;
            // Target shown in the goal text, computed by SumOfTargets from the current tier and
            // the completion count.
            int nextTierTarget = _igEventManager.SumOfTargets(currentEventTier, _igEventManager.NumCompletions);


            // instantiate the description from the localization value
            foreach (var description in _descriptions)
            {
                // Descriptions are destroyed and recreated on each refresh, so repeated refreshes
                // do not stack copies.
                Destroy(description.gameObject);
            }
            _descriptions.Clear();

            int maxDescrLines = 1;
            // Only one description line is created. Each clone holds the localised
            // EventDescription and is parented with its world position kept.
            for (int i = 0; i < maxDescrLines; i++)
            {
                string descrText = _localizationManager.GetString(igEvent.EventDescription);
                Text item = Instantiate(_descriptionSample, _descriptionRoot, true);
                item.text = descrText;
                item.gameObject.SetActive(true);
                item.enabled = true;
                _descriptions.Add(item);
            }

            // Remove any old highlighted reward previews
            foreach (HighlightedReward reward in _highlightedRewards)
            {
                // Old previews are deactivated and dropped from the list rather than destroyed;
                // new ones are created further down.
                reward.gameObject.SetActive(false);
            }
            _highlightedRewards.Clear();

            // remove old reward items
            foreach (RewardItem item in _rewardItems)
            {
                // Reward rows are destroyed and rebuilt, so each row's position in _rewardItems
                // matches its index in TierRewards.
                Destroy(item.gameObject);
            }
            _rewardItems.Clear();

            // Calculate the rewards we want to preview at the top of the page.
            // These highlighted rewards should just be a preview of 'the next few special rewards you're going to get'
            List<HighlightedRewardInfo> highlights = new List<HighlightedRewardInfo>();


            for (int i = 0; i < igEvent.TierRewards.Count; ++i)
            {

                string reward = igEvent.TierRewards[i];
                // The row is built from this display string, while the highlight check below uses
                // the raw reward string.
                string rewardStringForUIDisplay = _igEventManager.DetermineProperRewardString(reward);

                // check to see if it's a 'special reward
                string highlightReward = _igEventManager.GetHighlightedReward(reward);

                // Set up each individual reward
                RewardItem item = _rewardItemFactory.Create(_rewardListRoot);
                // RewardIndex ties the row to tier i. HandleClaimButtonClicked and
                // RefreshRewardItems both rely on it.
                item.RewardIndex = i;
                item.gameObject.SetActive(true);
                item.SetupWithReward(_deliveryManager.GetInstantBasket(rewardStringForUIDisplay));
                // Every row starts as unclaimable; RefreshRewardItems sets its real state once all
                // rows exist.
                item.MarkUnclaimable();

                // We will visually style the last reward differently than the others
                if (i == igEvent.TierRewards.Count - 1)
                {
                    item.SetAsLastReward();
                }
                // Rows are recreated on every refresh, so each new row gets its own subscription.
                item.OnClaimButtonClicked += HandleClaimButtonClicked;
                _rewardItems.Add(item);

                // add the reward to the highlight tracker
                foreach (string highlightType in _rewardTypesToHighlight)
                {
                    // This is a substring match, so a reward string containing both FURN and CAT
                    // adds two entries.
                    if (reward.Contains(highlightType))
                    {
                        // A highlight counts as earned if its tier is unlocked, or on any
                        // playthrough after the first. For example, a NumCompletions of 1 marks
                        // every preview earned.
                        bool showEarned = (_igEventManager.HasPlayerUnlockedReward(i) || _igEventManager.NumCompletions > 0);
                        highlights.Add(new HighlightedRewardInfo(highlightReward, showEarned));
                    }
                }

            }

            // Create the reward previews based on what we found in the code above
            int rewardListOffset = highlights.Count - 3; // max 3 special rewards shown at the top of the screen. It's a tight squeeze
            // Keeps only the last three highlights. With 5 found, the offset is 2 and indices 2, 3
            // and 4 are shown. With 2 found, the offset is -1, so the loop starts at 0 and both
            // are shown.
            for (int i = rewardListOffset > 0 ? rewardListOffset : 0; i < highlights.Count; ++i)
            {
                HighlightedReward reward = _highlightedRewardFactory.Create(_highlightedRewardsRoot);
                string reward_id = highlights[i].Reward;
                // Highlight IDs are split on underscores, and the first part decides how the
                // sprite is looked up. CAT uses the second part as the portrait key. FURN and any
                // other prefix pass the whole ID to the furniture preview lookup.
                string[] parts = reward_id.Split('_');
                string reward_id_part_0 = parts[0];
                string reward_id_part_1 = parts[1];

                switch (reward_id_part_0)
                {
                    case "FURN":
                        reward.SetRewardImage(_resourceManager.GetPreviewOrDefaultSpriteFromFurnitureID(reward_id));
                        break;
                    case "CAT":
                        reward.SetRewardImage(_resourceManager.GetSpriteFromCatPortrait(reward_id_part_1));
                        break;
                    default:
                        reward.SetRewardImage(_resourceManager.GetPreviewOrDefaultSpriteFromFurnitureID(reward_id));
                        break;
                }

                reward.SetRewardEarned(highlights[i].ShowEarned);

                reward.gameObject.SetActive(true);


                _highlightedRewards.Add(reward);
            }

            // Runs after all rows exist, so each list index lines up with its tier position.
            RefreshRewardItems();
            _eventTitle.text = _localizationManager.GetString(igEvent.EventTitle);
            _eventSubtitle.text = _localizationManager.GetString(igEvent.EventSubtitle);
            _goalValue.text = nextTierTarget.ToString();
            _currencyCounterValue.text = currentEventCurrency.ToString();

            _progressBar.Refresh();

            // Colours are applied again so the newly cloned description text gets the standard
            // colour.
            SetColors();
        }

        void RefreshRewardItems()
        {
            // Each row takes one of three states. Not yet receivable means unclaimable. Receivable
            // and already unlocked means claimed. Receivable but not unlocked shows the claim
            // button.
            for (int i = 0; i < _rewardItems.Count; i++)
            {
                if (_igEventManager.CanPlayerReceiveReward(i))
                {
                    if (_igEventManager.HasPlayerUnlockedReward(i))
                    {
                        _rewardItems[i].MarkClaimed();
                    }
                    else
                    {
                        _rewardItems[i].MarkClaimable();
                    }
                }
                else
                {
                    _rewardItems[i].MarkUnclaimable();
                }
            }
        }

        // So it's too complicated to do triggered events for this. just use a countdown timer instead
        void Update()
        {
            // Rewritten every frame from the manager's remaining time, so the countdown needs no
            // timer events.
            _timeLeftNumber.text = TimeManager.GetFriendlyTimeString(_igEventManager.GetTimeLeftForCurrentEvent(), true);
        }


        #region Event Handlers
        public void HandleProgressBarMilestoneClicked(Milestone milestone)
        {
            // The tooltip is shown in the UIFrontEffects layer at order 1200, offset from the
            // clicked milestone.
            _tooltipController.ShowMenu(_eventRewardsTooltip, milestone.transform.position + _tooltipOffset,
                blockerLayer: "UIFrontEffects", orderInLayer: 1200);

            string reward = milestone.RewardString;

            // Furniture and cat rewards use the item view, and basket rewards use the basket view.
            // Any other string leaves the tooltip content unchanged.
            if (reward.Contains("FURN") || reward.Contains("CAT"))
            {
                _eventRewardsTooltip.SetToItemView(reward);
            }

            else if (reward.Contains("BASK"))
            {
                _eventRewardsTooltip.SetToBasketView(reward);
            }
        }

        public void HandleClaimButtonClicked(RewardItem unlockItem, bool isSuccessivePlaythrough)
        {
            int rewardIndex = unlockItem.RewardIndex;

            // The reward is given only when it is receivable and not yet unlocked, so clicking a
            // claimed row again does nothing.
            if (_igEventManager.CanPlayerReceiveReward(rewardIndex))
            {
                if (!_igEventManager.HasPlayerUnlockedReward(rewardIndex))
                {
                    // isSuccessivePlaythrough comes from the row, and is true when the event has
                    // been completed before.
                    _itemManager.GiveEventReward(rewardIndex, isSuccessivePlaythrough, true);
                    // A full refresh destroys and recreates every row, including the one that was
                    // clicked.
                    RefreshPanel();
                }
            }
        }

        public void HandleEventFinished(IGEventData igEvent)
        {
            // The finished event's data is not read here; any finished event leads to a close
            // request.
            RequestCloseUI();
        }

        void HandleOnCloseEventPanel()
        {
            RequestCloseUI();
        }
        #endregion

        #region CustomMethodsNStuff
        private void InputBlockerHideHandler()
        {
            RequestCloseUI();
        }
        private void RequestCloseUI()
        {
            OnRequestClosePanel?.Invoke();
        }

        public IEnumerator AnimateIn(UIMenuController controller = null)
        {
            _audioManager.PlaySFX(AudioEvent.SwooshIn);
            // Scales to OnScreenScale over 0.3 seconds; the coroutine ends when the tween
            // completes.
            Tween tween = transform.DOScale(new Vector3(OnScreenScale, OnScreenScale, OnScreenScale), 0.3f).SetEase(Ease.OutQuad);

            yield return tween.WaitForCompletion();
        }

        public IEnumerator AnimateOut(UIMenuController controller = null)
        {
            _audioManager.PlaySFX(AudioEvent.SwooshOut);
            Tween tween = transform.DOScale(new Vector3(OffScreenScale, OffScreenScale, OffScreenScale), 0.3f).SetEase(Ease.InQuad);

            yield return tween.WaitForCompletion();
        }

        public void BoosterShopButton()
        {
            // The close request is raised before the delivery shop opens.
            RequestCloseUI();
            _menuManager.OpenShop(ShopPackType.Delivery);
        }
        #endregion

    }
}
