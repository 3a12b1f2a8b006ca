/*
 * Shows one goal as a card: its description, a progress bar and count, the reward icon and
 * quantity, and a collect button once the goal is met. Zenject injects the managers. The goal is
 * set by SetCardGoal or by the nested Factory before Start runs. Start finds the named child
 * widgets with GetFields and then draws them with UpdateFields. GiveReward goes through
 * GoalManager and keeps the goal instance it returns, sends reward items either to
 * CollectibleManager as collectibles or to ItemManager, and then redraws the card.
 */
using UnityEngine;
using UnityEngine.UI;
using Runaway.Extensions;
using CatCafe.Managers;
using CatCafe.Instances;
using System;
using System.Linq;
using CatCafe.Data;
using Zenject;
using CatCafe.UI.UIButton;
using CatCafe.Enums;
using DG.Tweening;
using CatCafe;

namespace CatCafe.UI.Goal
{
    public class GoalCardBase : UIBehaviour
    {
        /// <summary>
        /// Goal this card draws; when it is null, UpdateFields hides the card. It is replaced by
        /// whatever GoalManager.GiveReward returns, so later redraws read the updated goal.
        /// </summary>
        protected GoalInstance _goalInstance;

        private Image _rewardIcon;
        private Text _description, _rewardText;

        private GoalCollectButton _goalCollectButton;
        private GameObject _goalCollectButtonHolder;
        private GameObject _goalBarHolder;

        private Text _goalAmountText;
        private Image _goalAmountBar;
        private Image _goalAmountBarFull;
        private Image _goalAmountBarGlow;
        private GoalHelpButton _goalHelpButton;

        public const string UpgradePrefix = "I_UP_";

        private CollectibleManager _collectableManager;
        private ResourceManager _resourceManager;
        private GoalManager _goalManager;
        private ItemManager _itemManager;

        #region Initialisers
        /// <summary>
        /// Zenject calls this with the managers before Start runs. FillFields needs ItemManager and
        /// ResourceManager, and GiveReward needs GoalManager and CollectibleManager.
        /// </summary>
        [Inject]
        public void Initialise(ResourceManager resourceManager, GoalManager goalManager, CollectibleManager collectableManager, ItemManager itemManager)
        {
            _resourceManager = resourceManager;
            _goalManager = goalManager;
            _collectableManager = collectableManager;
            _itemManager = itemManager;
        }
        #endregion

        /// <summary>
        /// The order matters: GetFields must fill the widget references before UpdateFields uses
        /// them. The goal must already be set by then, or the card hides itself and the help button
        /// never gets a goal type.
        /// </summary>
        protected virtual void Start() {
            GetFields();
            UpdateFields();
        }

        #region Updaters
        /// <summary>
        /// This only stores the goal and redraws nothing, so call UpdateFields afterwards unless
        /// Start has yet to run. The help button's goal type is set only in GetFields.
        /// </summary>
        public void SetCardGoal(GoalInstance goalInstance) {
            _goalInstance = goalInstance;
        }

        /// <summary>
        /// Looks up child widgets by name path under this transform, so the paths must match the
        /// prefab's hierarchy. The help button gets the goal type only if a goal is already set at
        /// this point.
        /// </summary>
        public void GetFields() {
            _rewardIcon = transform.SearchForNamedChild<Image>("RewardIcon");
            _rewardText = transform.SearchForNamedChild<Text>("RewardNumberText");
            _description = transform.SearchForNamedChild<Text>("DescriptionText");

            _goalCollectButtonHolder = transform.SearchForNamedChild<Transform>("GoalCollectButtonHolder").gameObject;
            _goalCollectButton = transform.SearchForNamedChild<GoalCollectButton>("GoalCollectButtonHolder/CollectButton");
            _goalBarHolder = transform.SearchForNamedChild<Transform>("GoalBarHolder").gameObject;
            _goalAmountText = transform.SearchForNamedChild<Text>("GoalBarHolder/AmountCompletedText");
            _goalAmountBar = transform.SearchForNamedChild<Image>("GoalBarHolder/BarFill");
            _goalAmountBarFull = transform.SearchForNamedChild<Image>("GoalBarHolder/BarFull");
            _goalAmountBarGlow = transform.SearchForNamedChild<Image>("GoalBarHolder/BarGlow");

            _goalHelpButton = transform.SearchForNamedChild<GoalHelpButton>("HelpIcon");
            if (_goalInstance != null)
                _goalHelpButton.SetGoalType(_goalInstance.Type);
        }

        /// <summary>
        /// Redraws the card in this order: visibility, the collect-button link, text and bar, then
        /// which holder is visible. Example: at 3 of 5 the bar holder shows and the collect button
        /// is hidden. At 5 of 5 with no reward given, the collect button holder is shown.
        /// </summary>
        public void UpdateFields()
        {
            if (_goalInstance == null)
            {
                gameObject.SetActive(false);
                return;
            }

            // A solo goal keeps the card inactive, but the fields below are still filled in.
            if (_goalInstance.SoloGoal)
            {
                gameObject.SetActive(false);
            }
            else
            {
                gameObject.SetActive(true);
            }

            // Gives the collect button a reference to this card on every redraw.
            _goalCollectButton.SetGoalCard(this);

            FillFields();

            // For a completed goal whose reward is marked as given, the collect button and glow
            // are hidden and the icon fades to 0.2 alpha instantly, since the duration is 0.
            // Otherwise the collect button is offered.
            if (_goalInstance.currentAmount >= _goalInstance.Amount)
            {
                if (_goalInstance.RewardGiven)
                {
                    _goalCollectButtonHolder.SetActive(false);
                    // FillFields turns the glow on for any full bar, so for a collected goal it
                    // has to be switched off again here.
                    _goalAmountBarGlow.gameObject.SetActive(false);
                    _rewardIcon.DOFade(0.2f, 0);
                }
                else
                {
                    _goalCollectButtonHolder.SetActive(true);
                }
            }
            else
            {
                _goalBarHolder.SetActive(true);
                _goalCollectButtonHolder.SetActive(false);
            }
        }
        #endregion

        /// <summary>
        /// The UI reward handout runs only when the previous instance reports RewardGiven after
        /// GoalManager has handled it. The card is then redrawn from the returned instance.
        /// </summary>
        public void GiveReward()
        {
            var previousGoalInstance = _goalInstance;
            _goalInstance = _goalManager.GiveReward(_goalInstance);

            if (previousGoalInstance.RewardGiven)
            {
                CheckRewardToGivePlayer(_goalInstance.RewardType); //we're pretending the reward is being given here in the UI, do it now
            }

            UpdateFields();
        }

        /// <summary>
        /// Expands the reward string into gift item instances. Generic currency, HR tokens, HRRP
        /// and collection points become collectibles that start at the reward icon's world
        /// position. Every other type is given directly through ItemManager. The icon then fades to
        /// 0.2 alpha at once.
        /// </summary>
        private void CheckRewardToGivePlayer(string content) {
            var rewardItemInstanceList = _itemManager.CreateGiftItemInstanceList(content);
            foreach (var rewardItemInstance in rewardItemInstanceList) {
                ItemType type = rewardItemInstance.ItemType;
                if (type == ItemType.GenericCurrency || type == ItemType.HRTokens || type == ItemType.HRRP || type == ItemType.CollectionPoints) {
                    _collectableManager.CreateCollectible(rewardItemInstance.Currency, rewardItemInstance.Quantity, _rewardIcon.transform.position);
                }
                else {
                    _itemManager.GiveItem(rewardItemInstance);
                }
            }
            _rewardIcon.DOFade(0.2f, 0);
        }

        private void FillFields()
        {
            if (_goalInstance != null)
            {
                _description.text = _goalInstance.Description;
                // The count is capped at the target, so 7 made toward a goal of 5 reads "5/5".
                _goalAmountText.text = Mathf.Min(_goalInstance.currentAmount, _goalInstance.Amount) + "/" + _goalInstance.Amount;

                _goalAmountBar.fillAmount = Mathf.Min(_goalInstance.currentAmount, _goalInstance.Amount) / _goalInstance.Amount;
                // When the ratio reaches 1, the full-bar art and the glow are shown; UpdateFields
                // may hide the glow again for a collected goal.
                if (_goalInstance.currentAmount / _goalInstance.Amount >= 1)
                {
                    _goalAmountBarFull.gameObject.SetActive(true);
                    _goalAmountBarGlow.gameObject.SetActive(true);
                }
                else
                {
                    _goalAmountBarFull.gameObject.SetActive(false);
                    _goalAmountBarGlow.gameObject.SetActive(false);
                }

                var rewardDataList = _itemManager.CreateGiftItemInstanceList(_goalInstance.RewardType);
                // Only the first reward item's quantity and sprite are displayed, so the reward
                // list is expected to hold at least one item.
                int quantity = rewardDataList[0].Quantity;

                // A quantity of 1 leaves the number blank so that only the icon shows; a quantity
                // of 3 shows "3".
                _rewardText.text = quantity == 1 ? "" : quantity.ToString();

                // Brings an uncollected reward's icon back to full alpha, undoing any earlier 0.2
                // fade.
                if (!_goalInstance.RewardGiven)
                {
                    _rewardIcon.DOFade(1, 0);
                }

                _resourceManager.GetSpriteForGiftItemInstanceIntoImage(rewardDataList[0], _rewardIcon);
            }
        }

        /// <summary>
        /// Creates the card through Zenject and writes the goal field directly, so the card's first
        /// Start already draws this goal.
        /// </summary>
        public class Factory : Factory<GoalCardBase>
        {
            public GoalCardBase Create(GoalInstance goalInstnace)
            {
                var goalCard = base.Create();
                
                goalCard._goalInstance = goalInstnace;

                return goalCard;
            }
        }
    }
}
