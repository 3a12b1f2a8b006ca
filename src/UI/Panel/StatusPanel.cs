/*
 * Keeps the HUD readouts for hearts, tokens, HC, SC, XP and level in step with the inventory,
 * counting each shown number toward its new amount. Initialise, run by injection, subscribes to
 * events, finds the widgets by child name and registers for startup; GameStarted later fills the
 * per-currency tables and draws each field once. A transaction reaches ChangeCurrency either at
 * once or after its feedback plays; the tween there redraws on every step and runs a completion
 * handler at the end. Snapshot mode slides the panel's parent off screen and back.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using CatCafe.Managers;
using Zenject;
using CatCafe.UIControllers;
using DG.Tweening;
using Runaway.Extensions;
using CatCafe.Data;
using System.Linq;
using CatCafe.Enums;
using CatCafe.Behaviours;
using Runaway;
using System;
using CatCafe.Instances;
using CatCafe.UI.Effects;
using CatCafe.Interfaces;
using CatCafe.Managers.UnityTaskManager;

namespace CatCafe.UI.Panel
{
	public class StatusPanel : UIBehaviour,IGameStartable
	{
		private Text _hcText;
		private Text _scText;
		public Text HeartsText;
		public Text FurnitureText;
		private Text _levelText;
	    private Text _xpText;

        private AnimatedProgressBar _playerXPBar;
        
        /// <summary>
        /// Displayed value per currency; ChangeCurrency tweens it toward the inventory amount, so
        /// it lags the real total until the tween ends.
        /// </summary>
        private Dictionary<Currency, long> _currencyIncrementers;
        
        /// <summary>
        /// Initial handlers redraw from the inventory, update handlers redraw from the displayed
        /// value on each tween step, and complete handlers run once the tween ends; only Hearts and
        /// XP have complete handlers.
        /// </summary>
        private Dictionary<Currency, currencyInitialFunction> _currencyInitialFunctions;
		private Dictionary<Currency, currencyUpdateFunction> _currencyUpdateFunctions;
        private Dictionary<Currency, currencyCompleteFunction> _currencyCompleteFunctions;
        
        public Transform HC{get;private set;}
        public Transform SC{get;private set;}
        public Transform Hearts { get; private set; }
        public Transform Furniture{get;private set;}
        public Transform XP{get;private set;}

        public float timeToUpdate;
        
        public Vector2 OffscreenPosition;
        public Vector2 OnscreenPosition;

        const float ANIMATION_DURATION = .3f;
        private RectTransform _rootRect;

        private InventoryManager _inventoryManager;
        private WorldManager _worldManager;
        private DeliveryManager _deliveryManager;
        private CurrencyFeedbackManager _currencyFeedbackManager;
        private ModalDialogueManager _modalDialogueManager;
        private ResourceManager _resourceManager;
        private DeliveryFeedback _deliveryFeedback;
        private DataManager _dataManager;
        private LocalizationManager _localizationManager;
        private SnapshotModeUIController _snapshotModeUIController;
        private FCMManager _fcmManager;

        /// <summary>
        /// Resting colour of the currency backings, which the flashes in ChangeCurrency fade back
        /// to.
        /// </summary>
        private Color backingColor = new Color(0.3843f, 0.2235f, 0.1725f);

        [Inject]
		public void Initialise (InventoryManager inventoryManager, 
            WorldManager worldManager, 
            DeliveryManager deliveryManager,
            CurrencyFeedbackManager currencyFeedbackManager,
            ModalDialogueManager modalDialogueManager, 
            ResourceManager resourceManager,
            DeliveryFeedback deliveryFeedback,
            StartableManager startableManager,
            DataManager dataManager,
            LocalizationManager localizationManager,
            SnapshotModeUIController snapshotModeUIController,
            FCMManager fcmManager
            ) {
			
			_inventoryManager = inventoryManager;
			_worldManager = worldManager;
            _deliveryManager = deliveryManager;
            _currencyFeedbackManager = currencyFeedbackManager;
            _modalDialogueManager = modalDialogueManager;
            _resourceManager = resourceManager;
            _deliveryFeedback = deliveryFeedback;
            _dataManager = dataManager;
            _localizationManager = localizationManager;
            _snapshotModeUIController = snapshotModeUIController;
            _fcmManager = fcmManager;

            // Currency changes arrive on two events, and the handlers split receipts by whether
            // they wait for feedback, so each receipt is applied through only one of them.
            _inventoryManager.OnCurrencyModified += HandleCurrencyModified;
            _currencyFeedbackManager.OnCurrencyFeedback += HandleCurrencyFeedback;
            _currencyFeedbackManager.OnNewDeliveryFeedbackComplete += HandleNewDeliveryFeedback;
            _snapshotModeUIController.OnShown += ShiftDown;
            _snapshotModeUIController.OnHidden += ShiftUp;

            _deliveryManager.OnEarnedDeliveryOpened += _deliveryManager_OnEarnedDeliveryOpened;
            _fcmManager.OnFCMStatusChanged += _fcmManager_OnFCMStatusChanged;

            // Widgets are found by child name, so renaming a child in the hierarchy breaks these
            // lookups; the Furniture readout lives under the child named Tokens.
            HC = gameObject.transform.SearchForNamedChild("HC");
            SC = gameObject.transform.SearchForNamedChild("SC");
            Hearts = gameObject.transform.SearchForNamedChild("Hearts");
            Furniture = gameObject.transform.SearchForNamedChild("Tokens");
            XP = gameObject.transform.SearchForNamedChild("XP");
            
            _hcText = HC.SearchForNamedChild<Text>("HCText");
            _scText = SC.SearchForNamedChild<Text>("SCText");
            HeartsText = Hearts.SearchForNamedChild<Text>("HeartsText");
            FurnitureText = Furniture.SearchForNamedChild<Text>("TokensText");
            _levelText = transform.SearchForNamedChild<Text>("LevelIcon/LevelText");
            _playerXPBar = transform.SearchForNamedChild<AnimatedProgressBar>("XP");
            _xpText = _playerXPBar.transform.SearchForNamedChild<Text>("XPText");
            _xpText.gameObject.SetActive(false);
            
            // The slide animations move the parent's RectTransform rather than this object's, so
            // the whole parent container slides.
            _rootRect = transform.parent.GetComponent<RectTransform>();

            _currencyIncrementers = new Dictionary<Currency,long>();

			_currencyInitialFunctions = new Dictionary<Currency, currencyInitialFunction>();
			_currencyUpdateFunctions = new Dictionary<Currency, currencyUpdateFunction>();
            _currencyCompleteFunctions = new Dictionary<Currency, currencyCompleteFunction>();

            // The dictionaries stay empty until the startup manager calls GameStarted.
            startableManager.RegisterForStartup(this);
        }
        
		/// <summary>
		/// Must come after Initialise; fills the tables, then draws every field from the inventory
		/// with no animation.
		/// </summary>
		public void GameStarted() {
            InitaliseIncrementers();
            RefreshFields();
		}

        /// <summary>
        /// Uses Add, so a second call would throw on duplicate keys, and GameStarted must therefore
        /// run only once. Each displayed value starts at the inventory's current amount, so the
        /// first tween starts from the real total.
        /// </summary>
        private void InitaliseIncrementers()
        {
            _currencyIncrementers.Add(Currency.Hearts, _worldManager.GetInventory().Hearts);
            _currencyIncrementers.Add(Currency.Tokens, _worldManager.GetInventory().Tokens);
            _currencyIncrementers.Add(Currency.HC, _worldManager.GetInventory().HC);
            _currencyIncrementers.Add(Currency.SC, _worldManager.GetInventory().SC);
            _currencyIncrementers.Add(Currency.XP, _worldManager.GetInventory().XP);

            _currencyInitialFunctions.Add(Currency.Hearts, InitialHeartsSetup);
            _currencyInitialFunctions.Add(Currency.Tokens, InitialTokenSetup);
            _currencyInitialFunctions.Add(Currency.HC, InitialHCSetup);
            _currencyInitialFunctions.Add(Currency.SC, InitialSCSetup);
            _currencyInitialFunctions.Add(Currency.XP, intialXPBarSetup);
            
            _currencyUpdateFunctions.Add(Currency.Hearts, updateHUDHearts);
		    _currencyUpdateFunctions.Add(Currency.Tokens, updateHUDTokens);
		    _currencyUpdateFunctions.Add(Currency.HC, updateHUDHC);
		    _currencyUpdateFunctions.Add(Currency.SC, updateHUDSC);
		    _currencyUpdateFunctions.Add(Currency.XP, updateHUDXP);
            
		    _currencyCompleteFunctions.Add(Currency.Hearts, CompleteHeartsBar);
		    _currencyCompleteFunctions.Add(Currency.XP, completeXPBar);
        }

        /// <summary>
        /// Each call runs that currency's initial handler with delta 0 and no animation.
        /// </summary>
        void RefreshFields()
        {
            UpdateCurrency(Currency.HC);
            UpdateCurrency(Currency.SC);
		    UpdateCurrency(Currency.Tokens);
            UpdateCurrency(Currency.XP);
            UpdateCurrency(Currency.Hearts);
            
            _levelText.text = _worldManager.GetInventory().Level.ToString();
        }

		private void HandleCurrencyModified(TransactionReceiptInstance transactionReceipt) {
		    // Receipts with no feedback, or with feedback that does not wait, are applied
		    // immediately; waiting receipts are left for HandleCurrencyFeedback.
		    if (transactionReceipt.TransactionFeedbackInstance == null || !transactionReceipt.TransactionFeedbackInstance.WaitForFeedback) {
		        ChangeCurrency(transactionReceipt);
            }
        }

        private void HandleCurrencyFeedback(TransactionReceiptInstance transactionReceipt) {
		    // Applies only the receipts that HandleCurrencyModified skipped, once their feedback
		    // has played.
		    if (transactionReceipt.TransactionFeedbackInstance != null && transactionReceipt.TransactionFeedbackInstance.WaitForFeedback) {
		        ChangeCurrency(transactionReceipt);
            }
        }
        
        /// <summary>
        /// Redraws with no receipt, so the counter shows the displayed hearts over the hearts now
        /// needed.
        /// </summary>
        void HandleNewDeliveryFeedback() {
		    RecalculateHeartsCounter(null,true);
		}

        void updateHUDHearts(TransactionReceiptInstance receipt){
            RecalculateHeartsCounter(receipt, false);
        }
        
        /// <summary>
        /// This handler and the FCM status handler below both just redraw the hearts counter
        /// through UpdateHeartsCounter.
        /// </summary>
        private void _deliveryManager_OnEarnedDeliveryOpened(object sender, Events.DeliveryEventArgs e)
        {
            UpdateHeartsCounter();
        }

        private void _fcmManager_OnFCMStatusChanged(FCMState newState)
        {
            UpdateHeartsCounter();
        }

        public void UpdateHeartsCounter()
        {
            // if the earned delivery limit is reached, we're at max and don't show the progress bar/counter
            if (_deliveryManager.EarnedDeliveryLimitReached())
            {
                HeartsText.text = _localizationManager.GetString("MAX");
                return;
            }

            // The displayed values are filled in GameStarted; an event that arrives earlier would
            // otherwise index a missing key and throw.
            if (_currencyIncrementers.Count == 0) return;  //bugfix for initialization order being off

            // Displayed hearts over hearts needed, e.g. 4/10.
            HeartsText.text = _currencyIncrementers[Currency.Hearts].ToString() + "/" + _inventoryManager.GetHeartsNeeded().ToString();
        }

        /// <summary>
        /// Called with allowWrap false from the hearts update handler on every tween step. It is
        /// called with true and no receipt at startup and after new-delivery feedback, and in those
        /// calls earnedHeart stays false.
        /// </summary>
        void RecalculateHeartsCounter(TransactionReceiptInstance receipt, bool allowWrap){
            // if the earned delivery limit is reached, we're at max and don't show the progress bar/counter
            if (_deliveryManager.EarnedDeliveryLimitReached())
            {
                HeartsText.text = _localizationManager.GetString("MAX");
                return;
            }
            bool earnedHeart = false;
            if(receipt!=null){
                earnedHeart = receipt.BarFills>0;
            }
                                      
            // -1 means no overage; it is replaced only when the receipt filled the bar at least
            // once.
            var overageTotal = -1L;
            if(earnedHeart)
                overageTotal = _inventoryManager.GetHeartsNeeded(-1);

            var heartIncrementer = _currencyIncrementers[Currency.Hearts];//how much the number displays
            var maxHearts = (int)_inventoryManager.GetHeartsNeeded();//the actual hearts

            // While a receipt that filled the bar is tweening, the text is held at N/N from
            // GetHeartsNeeded(-1), e.g. 10/10, instead of the running count.
            if (!allowWrap)
            {
                if (earnedHeart)
                {
                    HeartsText.text = overageTotal + "/" + overageTotal;
                    return;
                }
            }

            // Otherwise shows the running displayed value over the hearts now needed, e.g. 3/10
            // partway through a tween.
            HeartsText.text = heartIncrementer + "/" + maxHearts;
        }

        void updateHUDTokens(TransactionReceiptInstance receipt) {
			// n0 formats with group separators and no decimals, e.g. 12345 shows as 12,345 under
			// an English culture.
			FurnitureText.text = _currencyIncrementers[Currency.Tokens].ToString("n0");
		}

		void updateHUDHC(TransactionReceiptInstance receipt) {
			_hcText.text = _currencyIncrementers[Currency.HC].ToString("n0");
		}

		void updateHUDSC(TransactionReceiptInstance receipt) {
			_scText.text = _currencyIncrementers[Currency.SC].ToString("n0");
		}
		
	    /// <summary>
	    /// Reads XP straight from the inventory rather than from the displayed value; delta is the
	    /// amount just gained and sets where the bar starts.
	    /// </summary>
	    void intialXPBarSetup(long delta, bool animate){
	        long xp = _worldManager.GetInventory().XP;
	        long XPtoLevel = _inventoryManager.GetXPRequiredForNextLevel();
            // A negative XP requirement is treated as the end of levelling: the label shows MAX
            // and the bar is set full without animation.
            if (XPtoLevel < 0) {
                // this probably means we're at max level, so we'll go all the way up and give the text label a "MAX" for on current level
                _xpText.text = _localizationManager.GetString("MAX");
                _playerXPBar.SkipAnimation(1f);
            }
            else {
                _xpText.text = xp.ToString() + "/" + XPtoLevel.ToString();
                // Bar fractions, e.g. xp 30 of 120 with delta 20 animate from 10/120 ≈ 0.083 to
                // 0.25 over one second.
                var toLevel = (float) xp / (float) XPtoLevel;
                if (animate) {
                    var fromLevel = (float) (xp - delta) / (float) XPtoLevel;
                    StartCoroutine(_playerXPBar.AnimateProgressBarOverTime(fromLevel, toLevel, 1f));
                }
                else {
                    _playerXPBar.SkipAnimation(toLevel);
                }
            }
            // Level text is refreshed here as well, because XP changes reach this handler through
            // ChangeCurrency.
            _levelText.text = _worldManager.GetInventory().Level.ToString();
        }

		private void InitialSCSetup(long delta, bool animate) {
			// These initial handlers read the inventory directly and ignore delta and animate;
			// only the XP one uses them.
			_scText.text = _inventoryManager.GetCurrency(Currency.SC).ToString("n0");
		}

		private void InitialHCSetup(long delta, bool animate) {
			_hcText.text = _inventoryManager.GetCurrency(Currency.HC).ToString("n0");
		}

		private void InitialHeartsSetup(long delta, bool animate) {
		    RecalculateHeartsCounter(null, true);
		}

		private void InitialTokenSetup(long delta, bool animate) {
		    FurnitureText.text = _inventoryManager.GetCurrency(Currency.Tokens).ToString("n0");
		}

        private void updateHUDXP(TransactionReceiptInstance receipt)
        {
            //we do these in ChangeCurrency now. 
        }

        /// <summary>
        /// When the hearts bar filled, delivery feedback is queued; otherwise the running-feedback
        /// flag is cleared.
        /// </summary>
        void CompleteHeartsBar(TransactionReceiptInstance transactionReceipt){
            if(transactionReceipt.BarFills>0){
                    _deliveryFeedback.WaitToPlayDeliveryFeedback();
            }else{
                    _deliveryFeedback.RunningFeedback = false;
            }

        }

		/// <summary>
		/// Shows one dialogue per level gained, e.g. level 7 after BarFills 2 gives currentLevel 5,
		/// so levels 6 and then 7 are shown.
		/// </summary>
		void completeXPBar(TransactionReceiptInstance transactionReceipt){
            if (transactionReceipt.BarFills > 0)
            {
                int currentLevel = (int)_inventoryManager.GetPlayerLevel() - transactionReceipt.BarFills;
                for (int i = 1; i <= transactionReceipt.BarFills; i++)
                {
                    ShowLevelUpDialogue(currentLevel + i);
                }
            }
		}

		/// <summary>
		/// Tokens, HC and SC have no complete handler, so the lookup is guarded.
		/// </summary>
		void fireOnComplete(TransactionReceiptInstance transactionReceipt) {
		    if (_currencyCompleteFunctions.ContainsKey(transactionReceipt.TransactionInstance.Currency)) {
		        _currencyCompleteFunctions[transactionReceipt.TransactionInstance.Currency](transactionReceipt);
            }
		}
		
		/// <summary>
		/// Requires InitaliseIncrementers to have run first, or the lookup throws.
		/// </summary>
		private void UpdateCurrency(Currency currency){
			_currencyInitialFunctions[currency](0,false);
		}

	    private delegate void currencyInitialFunction(long delta, bool animate);
		private delegate void currencyUpdateFunction(TransactionReceiptInstance receipt);
        private delegate void currencyCompleteFunction(TransactionReceiptInstance transactionReceipt);

		/// <summary>
		/// The local backingColor is the flash colour; this.backingColor is the resting colour that
		/// the flash fades back to.
		/// </summary>
		private void ChangeCurrency(TransactionReceiptInstance receipt) {
			Color backingColor = new Color(0.702f, 0.4235f, 0.3255f);
			// Used as the log base for the tween duration, so a larger base makes large changes
			// count faster; Hearts and XP keep 10.
			float animDur = 10f;
			string icon = null;
			string backing = null;

			switch (receipt.TransactionInstance.Currency) {
				case Currency.Hearts:
					icon = "HeartsImage";
					backing = "HeartsCurrencyBacking";
					backingColor = new Color(0.6364f, 0.3435f, 0.2579f);
					break;
				case Currency.Tokens:
					animDur = 50f;
					icon = "TokensImage";
					backing = "TokensBacking";
					backingColor = new Color(0.3255f, 0.5922f, 0.702f);
					break;
				case Currency.HC:
					animDur = 25f;
					icon = "HCImage";
					backing = "HCCurrencyBacking";
					backingColor = new Color(0.6039f, 0.702f, 0.3255f);
					break;
				case Currency.SC:
					animDur = 50f;
					icon = "SCImage";
					backing = "SCCurrencyBacking";
					backingColor = new Color(0.702f, 0.5765f, 0.3255f);
					break;
                case Currency.XP:
					icon = "LevelIcon";
                    // XP draws its bar and text here with animation, because its update handler
                    // does nothing.
                    _currencyInitialFunctions[receipt.TransactionInstance.Currency](receipt.TransactionInstance.Delta,true);
					break;
			}

			float animvar = .1f;
			// Duration is log base animDur of |delta|, with a floor of 0.1 s. For example, 2500
			// tokens gives log50(2500) = 2 s, and a delta of 1 gives 0, so 0.1 s is used.
			if(receipt.TransactionInstance.Delta != 0) {
				animvar = (float) Math.Max((Math.Log(Math.Abs(receipt.TransactionInstance.Delta), animDur)), .1f);
			}

			// Tweens the displayed value to the inventory's current amount rather than adding
			// delta. Each step redraws through the update handler, and the end runs the complete
			// handler.
			DOTween.To(() => _currencyIncrementers[receipt.TransactionInstance.Currency], x => _currencyIncrementers[receipt.TransactionInstance.Currency] = x, _inventoryManager.GetCurrency(receipt.TransactionInstance.Currency), animvar)
				.OnUpdate(() => _currencyUpdateFunctions[receipt.TransactionInstance.Currency](receipt))
				.OnComplete(() => fireOnComplete(receipt));

			// Only gains pulse the icon and flash the backing; GameObject.Find looks each object
			// up by name in the scene every time.
			if(receipt.TransactionInstance.Delta > 0) {
				if(icon != null){
					Transform IconTransform = GameObject.Find(icon).transform;
					Sequence iconSeq = DOTween.Sequence();
					// The icon grows to 1.5x over 0.25 s, then returns to 1x over 0.25 s.
					iconSeq.Append(IconTransform.DOScale(1.5f, .25f).SetEase(Ease.InSine));
					iconSeq.Append(IconTransform.DOScale(1f, .25f).SetEase(Ease.OutSine));
				}
				
				if(backing != null) {
					var img = GameObject.Find(backing).GetComponentInChildren<Image>();
					Sequence backingSeq = DOTween.Sequence();
					// The backing jumps to the flash colour in 0.1 s, then eases back over 0.7 s.
					backingSeq.Append(img.DOColor(backingColor, .1f));
					backingSeq.Append(img.DOColor(this.backingColor, .7f).SetEase(Ease.OutQuad)); //fade out
				}
			}
		}

	    /// <summary>
	    /// Builds the level-up dialogue from the rewards row whose Level string equals newLevel,
	    /// filling three reward slots indexed 0 to 2.
	    /// </summary>
	    private void ShowLevelUpDialogue(int newLevel) {
			string levelString = newLevel.ToString();
			string description = "You've leveled up!";

			//get specific level reward to display
			PlayerLevelUpRewardsData data = _dataManager.PlayerLevelUpRewardsDB.Items.Where(i => i.Level == newLevel.ToString()).FirstOrDefault();

			//format that reward data
			PlayerLevelUpRewardDisplayable rewardSpace1 = new PlayerLevelUpRewardDisplayable(0,_resourceManager,_dataManager);
			rewardSpace1.SetRewardString(data.Reward1);

			PlayerLevelUpRewardDisplayable rewardSpace2 = new PlayerLevelUpRewardDisplayable(1,_resourceManager,_dataManager);
			rewardSpace2.SetRewardString(data.Reward2);

			PlayerLevelUpRewardDisplayable rewardSpace3 = new PlayerLevelUpRewardDisplayable(2,_resourceManager,_dataManager);
			rewardSpace3.SetRewardString(data.Reward3);

			List<PlayerLevelUpRewardDisplayable> rdList = new List<PlayerLevelUpRewardDisplayable>() { rewardSpace1, rewardSpace2, rewardSpace3 };

			//Localize and acconut for quantity
			List<string> rewardItemDescriptions = new List<string>(){
				_localizationManager.GetString(rewardSpace1.itemDescription), 
				_localizationManager.GetString(rewardSpace2.itemDescription), 
				_localizationManager.GetString(rewardSpace3.itemDescription) };
			// Quantities above 1 are prefixed, e.g. quantity 3 gives "3 " followed by the
			// localised description.
			for (int i = 0; i < rewardItemDescriptions.Count; i++ ){
				if (rdList[i].itemQuantity > 1) {
					rewardItemDescriptions[i] = rdList[i].itemQuantity.ToString() + " " + rewardItemDescriptions[i];
				}
			}

			_modalDialogueManager.CreateLevelUpDialogue(levelString, description,
				rewardSpace1.itemSprite, rewardItemDescriptions[0],
				rewardSpace2.itemSprite, rewardItemDescriptions[1],
				rewardSpace3.itemSprite, rewardItemDescriptions[2],
				ModalDialogueType.LevelUp);
		}

        /// <summary>
        /// Showing snapshot mode slides the panel off screen, and hiding it slides the panel back.
        /// </summary>
        void ShiftDown(object sender, EventArgs e) {
            Task.Create(AnimateOut(), true);
        }

        void ShiftUp(object sender, EventArgs e) {
            Task.Create(AnimateIn(), true);
        }
        
        /// <summary>
        /// Moves the parent's anchored position to OnscreenPosition over 0.3 s and yields until the
        /// tween completes; AnimateOut does the same with OffscreenPosition.
        /// </summary>
        public override IEnumerator AnimateIn(UIMenuController controller = null)
        {
            var tween = _rootRect.DOAnchorPos(OnscreenPosition, ANIMATION_DURATION);
            yield return tween.WaitForCompletion();

        }

        public override IEnumerator AnimateOut(UIMenuController controller = null)
        {
            var tween = _rootRect.DOAnchorPos(OffscreenPosition, ANIMATION_DURATION);
            yield return tween.WaitForCompletion();
        }
	}
}
