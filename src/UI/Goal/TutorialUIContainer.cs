/*
 * Shows the current goal as a card with a description, a progress bar, a reward icon and a help
 * button, and slides that card on and off screen. A goal stored by SetGoalInstance is displayed
 * when FillAllSlots runs PopOutThenIn. PlayFeedback reacts to progress: it animates the bar
 * through RunUpdated, or, once the target is reached, runs RunComplete. RunComplete records an
 * unclaimed reward, spawns the reward collectibles and calls FillAllSlots again. A separate
 * 15-second timer pulses a hint on the help button when progress stalls. Progress updates and the
 * help window restart or stop that timer.
 */
using System.Collections;
using System.Collections.Generic;
using CatCafe.Behaviours;
using CatCafe.Data;
using CatCafe.Enums;
using CatCafe.Instances;
using CatCafe.Localization;
using CatCafe.Managers;
using CatCafe.UIControllers;
using DG.Tweening;
using Runaway.Extensions;
using UnityEngine;
using Zenject;

namespace CatCafe.UI.Goal
{
    public class TutorialUIContainer : UIBehaviour
    {
        private Transform _cardHolder;
        private UnityEngine.UI.Text _description;
        private LocalizedText _localizedDescription;
        private Transform _barHolder;
        private UnityEngine.UI.Image _fillBar;
        private UnityEngine.UI.Image _fullBar;
        private UnityEngine.UI.Text _barText;
        private UnityEngine.UI.Text _rewardText;
        private UnityEngine.UI.Image _rewardIcon;
        private GoalHelpButton _goalHelpButton;

        private CollectibleManager _collectableManager;
        private AudioManager _audioManager;
        private GoalManager _goalManager;
        private GoalInstance _goalInstance;
        private TutorialUIController _tutorialController;
        private ResourceManager _resourceManager;
        private MenuManager _menuManager;
        private ToDoButtonDisplay _toDoButton;
        private ItemManager _itemManager;
        private WorldManager _worldManager;

        /// <summary>
        /// Start and every coroutine below dereference these managers, so injection has to have
        /// happened before the object starts.
        /// </summary>
        [Inject]
        public void Initialise(CollectibleManager collectibleManager, AudioManager audioManager,
            GoalManager goalManager, TutorialUIController tutorialController, ResourceManager resourceManager,
            MenuManager menuManager, ToDoButtonDisplay toDoButton, ItemManager itemManager, WorldManager worldManager)
        {
            _collectableManager = collectibleManager;
            _audioManager = audioManager;
            _goalManager = goalManager;
            _tutorialController = tutorialController;
            _resourceManager = resourceManager;
            _menuManager = menuManager;
            _toDoButton = toDoButton;
            _itemManager = itemManager;
            _worldManager = worldManager;
        }

        public float AnimationSpeed = 5;

        public const string UpgradePrefix = "I_UP_";

        /// <summary>
        /// Target y positions handed to AnimateMovement: 115 for the visible card and -250 to push
        /// it below view.
        /// </summary>
        private float _onScreenPosition = 115f;
        private float _offScreenPosition = -250f;

        private List<GoalInstance> GoalsToUpdate = new List<GoalInstance>();

        /// <summary>
        /// Uniform scale reapplied to the card each time it slides in. It is computed once in Awake
        /// and is never above 1.
        /// </summary>
        private float _tutorialScale = 1f;

        private void Awake()
        {
            // Scale is the parent width divided by a 720 reference and capped at 1. A 540-wide
            // parent gives 0.75, while a 1080-wide parent gives 1.5, which is clamped to 1, so the
            // card only ever shrinks.
            var REF_WIDTH = 720;
            // If we use tablets, we want to scale back the menu so it still fits on the screen.
            _tutorialScale = (transform.parent as RectTransform).rect.width / REF_WIDTH;
            if (_tutorialScale > 1)
            {
                _tutorialScale = 1;
            }
        }

        /// <summary>
        /// Order matters here. References must be resolved before FillAllSlots starts PopOutThenIn,
        /// which writes into them.
        /// </summary>
        private void Start()
        {
            FindAllReferences();
            FillAllSlots();
            _tutorialController.OnTutorialHelpClosed += HandleTutorialHelpClosed;
            _tutorialController.OnTutorialHelpOpened += HandleTutorialHelpOpened;
            //Load in any remaining rewards not received
            foreach (var unclaimedGoal in _worldManager.GetUnclaimedRewards())
            {
                // TriggerReward drops the goal from the world manager's unclaimed list and spawns
                // its reward at the reward icon.
                TriggerReward(unclaimedGoal);
            }
        }

        /// <summary>
        /// Children are found by name path, so these paths must match the card prefab. This reads
        /// _goalInstance.Type, so a goal must already be set, and ShowMenu runs it again.
        /// </summary>
        public void FindAllReferences()
        {
            _cardHolder = transform.SearchForNamedChild("Card");
            _description = _cardHolder.SearchForNamedChild<UnityEngine.UI.Text>("Description");
            _localizedDescription = _description.GetComponent<LocalizedText>();
            _barHolder = _cardHolder.SearchForNamedChild("BarHolder");
            _fillBar = _barHolder.SearchForNamedChild<UnityEngine.UI.Image>("Fill");
            _fullBar = _barHolder.SearchForNamedChild<UnityEngine.UI.Image>("Full");
            _barText = _barHolder.SearchForNamedChild<UnityEngine.UI.Text>("BarText");
            _rewardText = _cardHolder.SearchForNamedChild<UnityEngine.UI.Text>("RewardHolder/RewardNumber");
            _rewardIcon = _cardHolder.SearchForNamedChild<UnityEngine.UI.Image>("RewardHolder/RewardIcon");
            _goalHelpButton = _cardHolder.SearchForNamedChild<GoalHelpButton>("HelpIcon");
            _goalHelpButton.SetGoalType(_goalInstance.Type);
            _tutorialCircleHint = _goalHelpButton.transform.SearchForNamedChild<SoftGuidanceHint>("TutorialHint");
        }

        /// <summary>
        /// True once a goal has been stored through SetGoalInstance.
        /// </summary>
        public bool CheckOnGoalInstance()
        {
            if (_goalInstance == null)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// With no goal, the whole tutorial menu is hidden through the controller. Otherwise the
        /// card is refreshed by PopOutThenIn, which can only be started while the object is active
        /// in the hierarchy.
        /// </summary>
        public void FillAllSlots()
        {
            if (_goalInstance == null)
            {
                _tutorialController.HideMenu();
                return;
            }

            if (gameObject.activeInHierarchy)
            {
                StartCoroutine(PopOutThenIn());
            }
        }
        
        /// <summary>
        /// Handle of the pending WaitToShowGuidance coroutine, kept so the stall timer can be
        /// stopped or restarted.
        /// </summary>
        private Coroutine _guidanceRoutine;
        /// <summary>
        /// Seconds without progress before the help-button hint starts pulsing.
        /// </summary>
        private const float SHOW_GUIDANCE_COOLDOWN = 15;
        private SoftGuidanceHint _tutorialCircleHint;

        /// <summary>
        /// Snapshots progress, waits the cooldown, then pulses the hint only if progress has not
        /// risen. Starting at 3 of 10, a value still at 3 after 15 seconds shows the hint, while 4
        /// does not. The null check covers a goal cleared during the wait.
        /// </summary>
        private IEnumerator WaitToShowGuidance()
        {
	        var currentGoalProgress = _goalInstance.currentAmount;
	        yield return new WaitForSeconds(SHOW_GUIDANCE_COOLDOWN);
	        if (_goalInstance != null && _goalInstance.currentAmount <= currentGoalProgress)
		        SetTutorialGuidanceActive(true);
        }

        /// <summary>
        /// Slides the card off, then waits 1.5 seconds so the 0.75-second slide has finished before
        /// the contents change. It then fills the card from the current goal and slides it back
        /// only when no menu is open.
        /// </summary>
        private IEnumerator PopOutThenIn()
        {
            if (_guidanceRoutine != null || _goalInstance == null)
            {
				StopCoroutine(_guidanceRoutine);
			}
            // When inactive it waits one frame before carrying on.
            if (!gameObject.activeInHierarchy)
            {
                yield return null;
            }

            AnimateMovement(new Vector2(0f, (_offScreenPosition)), .75f);
            yield return new WaitForSeconds(1.5f);
            if (_goalInstance != null)
            {
                _localizedDescription.SetKeyAndUpdate(_goalInstance.Description);
                // Progress fraction: 3 of 4 gives a fill of 0.75 and the text "3/4". The float
                // casts avoid integer division, which would give 0 for any unfinished goal.
                var amount = (float) _goalInstance.currentAmount / (float) _goalInstance.Amount;
                _fillBar.fillAmount = amount;
                _barText.text = _goalInstance.currentAmount + "/" + _goalInstance.Amount;

                // The second bar is drawn full only once the goal is met: 4/4 shows it, 3/4
                // empties it.
                if (amount >= 1)
                {
                    _fullBar.fillAmount = 1;
                }
                else
                {
                    _fullBar.fillAmount = 0;
                }

                // Restarts the stall timer from the progress just displayed.
                TriggerWaitToShowGuidance();

                // Only the first gift item of the reward is shown, so the reward must yield at
                // least one item.
                var item = _itemManager.CreateGiftItemInstanceList(_goalInstance.RewardType);
                var rewardAmount = item[0].Quantity;
                // A quantity of 1 shows no number, while 5 shows "5".
                _rewardText.text = rewardAmount == 1 ? "" : rewardAmount.ToString();
                _goalHelpButton.SetGoalType(_goalInstance.Type);
                // A zero-duration fade restores full opacity, undoing the 0.2 dimming left behind
                // after a reward is paid.
                _rewardIcon.DOFade(1f, 0f);
                _resourceManager.GetSpriteForGiftItemInstanceIntoImage(item[0], _rewardIcon);
                _goalHelpButton.SetGoalType(_goalInstance.Type);
                if (_menuManager.allMenusClosed)
                {
                    transform.localScale = Vector3.one * _tutorialScale;
                    AnimateMovement(new Vector2(0f, (_onScreenPosition)), .75f);
                }

                // Runs for the goal just laid out, whether or not the card slid back on screen.
                _goalManager.GiveReward(_goalInstance);
            }
        }

        /// <summary>
        /// Pays out a completed goal. It removes the goal from the unclaimed list, spawns
        /// collectibles for its gift items and leaves the reward icon dimmed to 0.2 opacity.
        /// </summary>
        public void TriggerReward(GoalInstance goal)
        {
            _worldManager.RemoveUnclaimedReward(goal);
            CheckRewardToGivePlayer(goal.RewardType);
            _rewardIcon.DOFade(.2f, 0f);
        }
        
        /// <summary>
        /// True slides the card on screen and false slides it off. Nothing happens while the object
        /// is inactive, because Unity cannot start coroutines on an inactive object.
        /// </summary>
        public void HideWhileMenuUp(bool show)
        {
            if (!gameObject.activeInHierarchy)
            {
                return;
            }

            if (show)
            {
                StartCoroutine(AnimateShow());
                return;
            }

            StartCoroutine(AnimateHide());
        }

        /// <summary>
        /// Only currency and furniture gift items are handled, and other item types are skipped.
        /// Currencies fly out as collectibles from the reward icon. Furniture loads its sprite
        /// asynchronously and builds an icon-locked reward collectible in the callback. The item
        /// itself is given right away, before that sprite arrives.
        /// </summary>
        private void CheckRewardToGivePlayer(string content)
        {
            var items = _itemManager.CreateGiftItemInstanceList(content);
            foreach (var giftInstance in items)
            {
                switch (giftInstance.ItemType)
                {
                    case ItemType.GenericCurrency:
                    case ItemType.HC:
                    case ItemType.SC:
                    case ItemType.FC:
                        _collectableManager.CreateCollectible(giftInstance.Currency, giftInstance.Quantity,
                            _rewardIcon.transform.position);
                        break;
                    case ItemType.Furniture:
                        _resourceManager.GetSpriteFromCustomisationID(giftInstance.ItemID,
                            sprite =>
                            {
                                var colleactibleBehaviour = _collectableManager.CreateRewardCollectible(
                                    giftInstance.ItemID,
                                    sprite, _rewardIcon.transform.position, giftInstance.Quantity);
                                colleactibleBehaviour.UpdateContents(sprite);
                                colleactibleBehaviour.IconLock = true;
                            });

                        _itemManager.GiveItem(giftInstance);
                        break;
                }
            }

            _rewardIcon.DOFade(.2f, 0f);
        }

        /// <summary>
        /// StopAllCoroutines cancels any pending slide, bar or guidance coroutine before AnimateIn
        /// starts.
        /// </summary>
        public override void ShowMenu()
        {
            base.ShowMenu();

            FindAllReferences();
            StopAllCoroutines();
            if (gameObject.activeInHierarchy)
            {
                StartCoroutine(AnimateIn());
            }
        }

        /// <summary>
        /// Only stores the goal. The card shows it once FillAllSlots runs.
        /// </summary>
        public void SetGoalInstance(GoalInstance goalInstance)
        {
            _goalInstance = goalInstance;
        }

        /// <summary>
        /// Completion is handled once per goal: RewardDoubleCheck is set on first entry, so a later
        /// call with the same finished goal skips RunComplete. If the object is inactive, the flag
        /// is still set and the goal queued, but no completion animation starts, and the second
        /// branch is skipped because the goal is met. Goals below their target, such as 2 of 5,
        /// animate through RunUpdated.
        /// </summary>
        public void PlayFeedback(GoalInstance goalInstance)
        {
            if (goalInstance.currentAmount >= goalInstance.Amount && goalInstance.RewardDoubleCheck == false)
            {
                goalInstance.RewardDoubleCheck = true;
                GoalsToUpdate.Add(goalInstance);
                if (gameObject.activeInHierarchy)
                {
                    StartCoroutine(RunComplete(goalInstance));
                    return;
                }
            }

            if (goalInstance.currentAmount < goalInstance.Amount)
            {
                if (gameObject.activeInHierarchy)
                {
                    StartCoroutine(RunUpdated(goalInstance));
                }
            }
        }

        /// <summary>
        /// Progress was made, so the hint is hidden and the stall timer restarted at once. The bar
        /// tween waits until no menu is open. The text changes only after the 0.5-second fill, so
        /// bar and text land together.
        /// </summary>
        private IEnumerator RunUpdated(GoalInstance goalInstance)
        {
			SetTutorialGuidanceActive(false);
			TriggerWaitToShowGuidance();

            yield return WaitForWindowsClose();

            _fillBar.DOFillAmount((float) goalInstance.currentAmount / (float) goalInstance.Amount, .5f);
            yield return new WaitForSeconds(.5f);

            _barText.text = string.Format("{0}{1}{2}", goalInstance.currentAmount, "/", goalInstance.Amount);
        }
                
        /// <summary>
        /// Checks once per frame until every menu is closed, then slides the card back on screen.
        /// </summary>
        private IEnumerator WaitForWindowsClose()
        {
            while (!_menuManager.allMenusClosed)
            {
                yield return null;
            }

            HideWhileMenuUp(true);
        }

        /// <summary>
        /// The reward is recorded as unclaimed before any waiting. If this routine stops before
        /// TriggerReward removes it, the list still holds it for the loop in Start. The bar fills
        /// to 1 even if progress overshot, the reward is paid, and after one more second
        /// FillAllSlots shows whatever goal is then assigned.
        /// </summary>
        public IEnumerator RunComplete(GoalInstance goalInstance)
        {
            _worldManager.AddUnclaimedReward(goalInstance);
            
            yield return WaitForWindowsClose();

            _fillBar.DOFillAmount((float) 1f, .5f);
            yield return new WaitForSeconds(.5f);

            _barText.text = string.Format("{0}{1}{2}", goalInstance.currentAmount, "/", goalInstance.Amount);
            _fullBar.fillAmount = (float) 1f;
            TriggerReward(goalInstance);
            yield return new WaitForSeconds(1f);
            FillAllSlots();
        }

        /// <summary>
        /// Points the help button at the current goal and pauses half a second; with no goal it
        /// just yields one frame.
        /// </summary>
        public IEnumerator AnimateIn()
        {
            if (_goalInstance != null)
            {
                _goalHelpButton.SetGoalType(_goalInstance.Type);
                yield return new WaitForSeconds(.5f);
            }

            yield return 0;
        }

        /// <summary>
        /// Plays the slide sound and moves the card off. After the 0.5-second tween it raises the
        /// to-do button's alert and hides the tutorial through the controller passed in.
        /// </summary>
        public IEnumerator AnimateOut(TutorialUIController tutorialController)
        {
            _audioManager.PlaySFX(AudioEvent.SlideOutLong);
            AnimateMovement(new Vector2(0f, (_offScreenPosition)), .5f);
            yield return new WaitForSeconds(.5f);
            _toDoButton.SetButtonAlertStatus(true, false);
            _toDoButton.FirstTimeClicked = true;
            tutorialController.Hide();
        }

        public IEnumerator AnimateHide()
        {
            AnimateMovement(new Vector2(0f, (_offScreenPosition)), .5f);
            yield return new WaitForSeconds(.5f);
        }

        public IEnumerator AnimateShow()
        {
            transform.localScale = Vector3.one * _tutorialScale;
            AnimateMovement(new Vector2(0f, (_onScreenPosition)), .5f);
            yield return new WaitForSeconds(.5f);
        }

        /// <summary>
        /// Opening help cancels the stall timer and hides the hint; closing help restarts the full
        /// 15-second wait.
        /// </summary>
        public void HandleTutorialHelpOpened()
        {
			if(_guidanceRoutine != null)
				StopCoroutine(_guidanceRoutine);
			SetTutorialGuidanceActive(false);
        }

        public void HandleTutorialHelpClosed()
        {
	        TriggerWaitToShowGuidance();
        }

        /// <summary>
        /// Stops any running timer first, so only one wait is ever pending. No new timer starts
        /// while the object is inactive.
        /// </summary>
        private void TriggerWaitToShowGuidance()
        {
	        if (_guidanceRoutine != null)
		        StopCoroutine(_guidanceRoutine);
	        
	        if(gameObject.activeInHierarchy)
		        _guidanceRoutine = StartCoroutine(WaitToShowGuidance());
        }
        
         /// <summary>
         /// Pulses only when asked to and active in the hierarchy. Every other case stops the hint,
         /// including a request to show it while inactive.
         /// </summary>
         public void SetTutorialGuidanceActive(bool active, float delay = 0)
        {
            if (active && gameObject.activeInHierarchy)
            {
                _tutorialCircleHint.StartPulse(delay);
                return;
            }

	        _tutorialCircleHint.Stop();
        }
    }
}
