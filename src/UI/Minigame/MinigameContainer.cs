/*
 * Hosts one minigame at a time inside a masked UI panel. The public ShowMenu overloads build a
 * minigame through an injected factory chosen by its type, parent it under the mask, and scale the
 * panel in with a DOTween sequence whose completion starts the minigame. While the panel is shown,
 * Update mirrors the minigame's progress into two circular fill images and toggles a hint label.
 * SuccessEffectAndGiveRewardAndHide plays a timed celebration, spawns a currency collectible and
 * then runs the hide animation, which destroys the minigame. For the compartment minigame, an
 * extra rewards panel offers further openings, paid for by watching a video or with HC currency,
 * and reports the result through the OnVideoButtonPressed and OnCloseButtonPressed delegates.
 */
using System;
using System.Linq;
using CatCafe.Enums;
using CatCafe.AI;
using CatCafe.Managers;
using DG.Tweening;
using Runaway.Extensions;
using UnityEngine;
using Zenject;
using UnityEngine.UI;
using CatCafe.Events;
using CatCafe.Instances;
using CatCafe.UI.Effects;
using CatCafe.Localization;
using CatCafe.Behaviours;

namespace CatCafe.UI.Minigame
{
    public class MinigameContainer : UIBehaviour
    {
        /// <summary>
        /// The hosted minigame. The InstantiateMinigame overloads build a new one only while this
        /// is null; Update, the show effect and the success sequence all read it.
        /// </summary>
        private MinigameBase _activeMinigame;

        private MinigameBrushCat.Factory _minigameBrushCatFactory;
        private MinigameMakeCoffee.Factory _minigameMakeCoffeeFactory;
        private MinigameCleanPawPrints.Factory _minigamePawPrints;
        private MinigameCleanCoffee.Factory _minigameCleanCoffee;
        private MinigameOpenCompartments.Factory _minigameOpenCompartments;
        private MinigameMakeSalad.Factory _minigameMakeSaladFactory;
        private MinigameMakeSundae.Factory _minigameMakeSundaeFactory;
        private MinigameMakeSmoothie.Factory _minigameMakeSmoothieFactory;
        private MinigameMakeWaffles.Factory _minigameMakeWaffleFactory;
        private MinigameGiveCatTreat.Factory _minigameGiveCatTreatFactory;
        private MinigameCatToy.Factory _minigameCatToyFactory;
        private MinigameThrowCatTreat.Factory _minigameThrowCatTreatFactory;
        private AudioManager _audioManager;
        private DataManager _dataManager;
        private CollectibleManager _collectibleManager;
        private InputBlockerManager _inputBlockerManager;
        private WorldManager _worldManager;
        private InventoryManager _inventoryManager;
        private MinigameManager _minigameManager;
        private ResourceManager _resourceManager;
        private ItemManager _itemManager;
        /// <summary>
        /// Assigned by injection in Initialise. It supplies video availability and playback, and
        /// signals completion through OnFinish.
        /// </summary>
        public VideoPlayer _videoPlayer;
        private CurrencyFeedbackManager _feedbackManager;
        private LocalizationManager _localizationManager;

        /// <summary>
        /// Recorded by the cat and customer BuildMinigame overloads only; the initiator overload
        /// builds from the instance's own type and leaves this unchanged.
        /// </summary>
        private MinigameType _minigameType;

        private GameObject _minigameMask;
        private GameObject _successLabel;
        private LocalizedText _localizedSuccess;
        private ParticleSystem _successParticleEffect1;
        private ParticleSystem _successParticleEffect2;
        /// <summary>
        /// Added to the main camera's position to place the reward collectible spawned by the
        /// success sequence.
        /// </summary>
        private Vector3 _collectibleOffset = new Vector3(0, -0.28f, 0);
        private Image _inputBlocker;
        private GameObject _softGuidanceLabel;
        private LocalizedText _localizedSoftGuidance;
        /// <summary>
        /// Seconds without progress after which Update treats an unfinished minigame as stalled and
        /// shows the soft guidance label.
        /// </summary>
        private double _timeUntilShowSoftGuidence = 5;

        private GameObject _titleTextLabel;
        private Image _floorImage;
        private Image _progressCircleFillBacking;
        private Image _progressCircleFill;
        private Image _progressCircleFillGlowEdges;
        private Image _progressCircleFillGlow;
        private Transform _videoMinigameExtraUI;
        private GameObject _watchVideoButton;
        private GameObject _closeMGButton;
        private Image[] _rewardIcons;
        private Image[] _rewardStars;
        private Text[] _rewardAmounts;
        private Text _videoButtonText;
        private Image _videoButtonIcon;
        /// <summary>
        /// When true, the extra-reward button plays a video. When false, it charges
        /// _costOfVideoButton in HC. ShowExtraUI sets it to true, a paid offer in ShowVideoButton
        /// clears it, and VideoButtonClicked clears it once a video starts.
        /// </summary>
        private bool _videoMode = true;
        /// <summary>
        /// Price stored by ShowVideoButton. VideoButtonClicked charges it, and an unrewarded video
        /// re-offers the same amount.
        /// </summary>
        private int _costOfVideoButton = 0;
        private Text _extraRewardText;
        private int _currentExtraRewardButtonCost;

        private FloatyTextBehaviour.Factory _floatyTextFactory;
        private FloatyTextBehaviour _hurryConfirmFloatyText;
        /// <summary>
        /// Counts ShowVideoButton calls since ShowExtraUI and selects the offer. At 0 the offer is
        /// a video if one is available, otherwise HC; at 1 and 2 it is HC. At 3 or more no switch
        /// case runs, so the button keeps its previous mode and label.
        /// </summary>
        private int _compartmentsOpened;

        /// <summary>
        /// Raised when an extra reward has been paid for, either by a rewarded video or by HC.
        /// Listeners attach to these public fields.
        /// </summary>
        public VideoButtonPressed OnVideoButtonPressed;
        public CloseButtonPressed OnCloseButtonPressed;

        public delegate void VideoButtonPressed();
        public delegate void CloseButtonPressed();

        [Inject]
        public void Initialise(MinigameBrushCat.Factory minigameBrushCatFactory,
                                MinigameMakeCoffee.Factory minigameMakeCoffee,
                                MinigameCleanPawPrints.Factory minigamePawPrints,
                                MinigameCleanCoffee.Factory minigameCleanCoffee,
                                AudioManager audioManager,
                                DataManager dataManager,
                                CollectibleManager collectibleManager,
                                InputBlockerManager inputBlockerManager,
                                WorldManager worldManager,
                                MinigameManager minigameManager,
                                MinigameOpenCompartments.Factory minigameOpenCompartments,
                                ResourceManager resourceManager,
                                ItemManager itemManager,
                                VideoPlayer videoPlayer,
                                CurrencyFeedbackManager feedbackManager,
                                InventoryManager inventoryManager,
                                MinigameMakeSalad.Factory minigameMakeSaladFactory,
                                MinigameMakeSundae.Factory minigameMakeSundaeFactory,
                                MinigameMakeSmoothie.Factory minigameMakeSmoothieFactory,
                                FloatyTextBehaviour.Factory floatyTextFactory,
                                LocalizationManager localizationManager,
                                MinigameMakeWaffles.Factory minigameMakeWafflesFactory,
                                MinigameGiveCatTreat.Factory minigameGiveCatTreatFactory,
                                MinigameCatToy.Factory minigameCatToyFactory,
                                MinigameThrowCatTreat.Factory minigameThrowCatTreatFactory)
        {
            _minigameBrushCatFactory = minigameBrushCatFactory;
            _minigameMakeCoffeeFactory = minigameMakeCoffee;
            _minigamePawPrints = minigamePawPrints;
            _minigameCleanCoffee = minigameCleanCoffee;
            _minigameOpenCompartments = minigameOpenCompartments;
            _minigameMakeSaladFactory = minigameMakeSaladFactory;
            _minigameMakeSundaeFactory = minigameMakeSundaeFactory;
            _minigameMakeSmoothieFactory = minigameMakeSmoothieFactory;
            _audioManager = audioManager;
            _dataManager = dataManager;
            _worldManager = worldManager;
            _collectibleManager = collectibleManager;
            _inputBlockerManager = inputBlockerManager;
            _minigameManager = minigameManager;
            _resourceManager = resourceManager;
            _itemManager = itemManager;
            _videoPlayer = videoPlayer;
            _feedbackManager = feedbackManager;
            _inventoryManager = inventoryManager;
            _floatyTextFactory = floatyTextFactory;
            _localizationManager = localizationManager;
            _minigameMakeWaffleFactory = minigameMakeWafflesFactory;
            _minigameGiveCatTreatFactory = minigameGiveCatTreatFactory;
            _minigameCatToyFactory = minigameCatToyFactory;
            _minigameThrowCatTreatFactory = minigameThrowCatTreatFactory;

            // Subscribing empty handlers keeps both delegates non-null, so they can be invoked
            // without a null check even before any listener registers.
            OnVideoButtonPressed += OnVideoButtonPressedEmpty;
            OnCloseButtonPressed += OnCloseButtonPressedEmpty;
        }

        /// <summary>
        /// Resolves all UI parts by child name, so the prefab hierarchy must contain every name
        /// searched for here. Initial visibility is set once: the guidance label, the title text
        /// and the extra panel all start hidden or blank.
        /// </summary>
        private void Awake()
        {
            _minigameMask = transform.SearchForNamedChild("Mask").gameObject;

            _successLabel = transform.SearchForNamedChild("SuccessText").gameObject;
            _localizedSuccess = _successLabel.GetComponent<LocalizedText>();

            _successParticleEffect1 = transform.SearchForNamedChild("ParticleEffect1").gameObject.GetComponent<ParticleSystem>();
            _successParticleEffect2 = transform.SearchForNamedChild("ParticleEffect2").gameObject.GetComponent<ParticleSystem>();
            _softGuidanceLabel = transform.SearchForNamedChild("SoftGuidanceText").gameObject;
            _localizedSoftGuidance = _softGuidanceLabel.GetComponent<LocalizedText>();
            _softGuidanceLabel.SetActive(false);
            _titleTextLabel = transform.SearchForNamedChild("TitleText").gameObject;
            _floorImage = transform.SearchForNamedChild<Image>("Mask/Image");
            _progressCircleFillBacking = transform.SearchForNamedChild<Image>("ProgressCircleFillBacking");
            _progressCircleFill = transform.SearchForNamedChild<Image>("ProgressCircleFill");
            _progressCircleFillGlowEdges = transform.SearchForNamedChild<Image>("ProgressCircleFillGlowEdges");
            _progressCircleFillGlow = transform.SearchForNamedChild<Image>("ProgressCircleFillGlow");
            _inputBlocker = transform.SearchForNamedChild<Image>("InputBlocker");
            _videoMinigameExtraUI = transform.SearchForNamedChild("VideoMinigameExtraUI");
            _watchVideoButton = _videoMinigameExtraUI.SearchForNamedChild("VideoButtonHolder").gameObject;
            _extraRewardText = _videoMinigameExtraUI.SearchForNamedChild<Text>("VideoButtonHolder/VideoButtonText");
            _videoButtonIcon = _videoMinigameExtraUI.SearchForNamedChild<Image>("VideoButtonHolder/VideoAndPlayImage/Image");
            _videoButtonText = _videoMinigameExtraUI.SearchForNamedChild<Text>("VideoButtonHolder/VideoAndPlayImage/Text");
            _closeMGButton = _videoMinigameExtraUI.SearchForNamedChild("ContinueButtonHolder").gameObject;
            var rewardsTransform = _videoMinigameExtraUI.SearchForNamedChild("Rewards");

            // The three arrays are sized by the number of children under Rewards, and each child
            // must be named Reward0 to RewardN-1. For example, with three children, i runs 0 to 2
            // and the last lookup is "Reward2/Icon".
            _rewardIcons = new UnityEngine.UI.Image[_videoMinigameExtraUI.SearchForNamedChild("Rewards").childCount];
            _rewardStars = new UnityEngine.UI.Image[_videoMinigameExtraUI.SearchForNamedChild("Rewards").childCount];
            _rewardAmounts = new UnityEngine.UI.Text[_videoMinigameExtraUI.SearchForNamedChild("Rewards").childCount];

            for (int i = 0; i < _rewardIcons.Length; i++)
            {
                _rewardIcons[i] = rewardsTransform.SearchForNamedChild<Image>("Reward" + i + "/Icon");
                _rewardStars[i] = rewardsTransform.SearchForNamedChild<Image>("Reward" + i + "/BG");
                _rewardAmounts[i] = rewardsTransform.SearchForNamedChild<Text>("Reward" + i + "/RewardAmount");
            }

            // The title stays empty until the show sequence completes and copies the minigame's
            // TitleText into it.
            _titleTextLabel.GetComponentInChildren<UnityEngine.UI.Text>().text = "";
            _videoMinigameExtraUI.gameObject.SetActive(false);
        }
        /// <summary>
        /// Registered by ShowVideoButton when a video is offered. It unsubscribes itself first, so
        /// one video completion produces at most one response. A rewarded view raises
        /// OnVideoButtonPressed, just as an HC purchase does. Otherwise the button is shown again,
        /// and because ShowVideoButton increments _compartmentsOpened, the re-offer switches to HC.
        /// For example, after the first offer the count is 1, so the repeat call takes case 1 and
        /// shows the stored price.
        /// </summary>
        void _videoPlayer_OnFinish(object sender, VideoEventArgs e)
        {
            _videoPlayer.OnFinish -= _videoPlayer_OnFinish;
            if (e.ShouldGiveReward)
            {
                OnVideoButtonPressed();
            }
            else
            {
                ShowVideoButton(_costOfVideoButton);
                ShowCloseButton();
            }
        }

        private void OnVideoButtonPressedEmpty()
        {

        }
        private void OnCloseButtonPressedEmpty()
        {
        }


        /// <summary>
        /// The minigame counts as blocked if no minigame has ever been completed, or if it has gone
        /// more than _timeUntilShowSoftGuidence seconds without progress and is not finished. For
        /// example, 6 seconds idle at progress 0.4 shows the label. The label is touched only when
        /// its state changes, so its key is set once per appearance.
        /// </summary>
        private void Update()
        {
            var minigameIsBlocked = _worldManager.GetNumMinigamesCompleted() == 0 || (_activeMinigame.GetSecondsSinceLastProgress() > _timeUntilShowSoftGuidence && _activeMinigame.CurrentProgress < 1);

            if (!_softGuidanceLabel.activeSelf && minigameIsBlocked)
            {
                _localizedSoftGuidance.SetKeyAndUpdate(_activeMinigame.SoftGuidenceText);
                _softGuidanceLabel.SetActive(true);
            }
            if (_softGuidanceLabel.activeSelf && !minigameIsBlocked)
            {
                _softGuidanceLabel.SetActive(false);
            }

            // The two fills are complementary. At progress 0.25 the fill is 0.25 and the backing
            // is 0.75, so together they always cover the whole circle.
            _progressCircleFill.fillAmount = _activeMinigame.CurrentProgress;
            _progressCircleFillBacking.fillAmount = 1 - _activeMinigame.CurrentProgress;
        }

        /// <summary>
        /// Resets the extra panel for a new round. A video is requested if none is ready, so one
        /// may have loaded by the time ShowVideoButton checks availability. Icon alphas dimmed by
        /// DimCollectedReward are restored, the button shows the rotated arrow and the watch label,
        /// and both buttons stay hidden until ShowVideoButton and ShowCloseButton are called.
        /// </summary>
        public void ShowExtraUI()
        {
            if (!_videoPlayer.IsVideoAvailable)
            {
                _videoPlayer.RequestVideo();
            }
            _videoMinigameExtraUI.gameObject.SetActive(true);

            _videoMode = true;
            _costOfVideoButton = 0;
            foreach (var reward in _rewardIcons)
            {
                // A zero duration applies full opacity at once instead of animating it.
                reward.DOFade(1, 0f);
            }
            _videoButtonIcon.sprite = _resourceManager.GetArrowSprite();
            _videoButtonIcon.color = ColourReference.GetColour(ColourEnum.BrownColourText);
            _videoButtonIcon.transform.localEulerAngles = new Vector3(0, 0, 90);
            _videoButtonText.text = _localizationManager.GetString("AD_WATCH");
            _closeMGButton.SetActive(false);
            _watchVideoButton.SetActive(false);
            _extraRewardText.text = _localizationManager.GetString("PLUS_ONE_REWARD");
            _compartmentsOpened = 0;
        }

        public void HideVideoMGExtraUI()
        {
            _videoMinigameExtraUI.gameObject.SetActive(false);
        }

        public void ShowCloseButton()
        {
            _closeMGButton.SetActive(true);

        }

        /// <summary>
        /// Shows the extra-reward button priced at cost and picks video or HC mode according to how
        /// many offers have been made. Every call increments _compartmentsOpened, including the
        /// repeat made after an unrewarded video.
        /// </summary>
        public void ShowVideoButton(int cost)
        {
            _watchVideoButton.SetActive(true);
            _costOfVideoButton = cost;

            switch (_compartmentsOpened)
            {
                case 0:
                    if (!_videoPlayer.IsVideoAvailable)
                    {
                        _videoMode = false;
                        _videoButtonText.text = cost.ToString();
                        // This only colours the label. The balance is checked again when the
                        // button is pressed, in VideoButtonClicked.
                        if (cost > _inventoryManager.GetCurrency(Currency.HC))
                        {
                            _videoButtonText.color = ColourReference.GetColour(ColourEnum.UnaffordableRed);
                        }
                        // Replaces the arrow shown in video mode with an unrotated, untinted HC
                        // icon.
                        _resourceManager.GetCurrencySpriteIntoImage(Currency.HC, _videoButtonIcon);
                        _videoButtonIcon.color = Color.white;
                        _videoButtonIcon.transform.localEulerAngles = new Vector3(0, 0, 0);
                    }
                    else
                    {
                        // Removing before adding leaves exactly one subscription, even if this
                        // branch runs again before the video finishes.
                        _videoPlayer.OnFinish -= _videoPlayer_OnFinish;
                        _videoPlayer.OnFinish += _videoPlayer_OnFinish;
                    }
                    break;
                case 1:
                    _videoMode = false;
                    _videoButtonText.text = cost.ToString();
                    if (cost > _inventoryManager.GetCurrency(Currency.HC))
                    {
                        _videoButtonText.color = ColourReference.GetColour(ColourEnum.UnaffordableRed);
                    }
                    _resourceManager.GetCurrencySpriteIntoImage(Currency.HC, _videoButtonIcon);
                    _videoButtonIcon.color = Color.white;
                    _videoButtonIcon.transform.localEulerAngles = new Vector3(0, 0, 0);
                    break;
                case 2:
                    _videoMode = false;
                    _videoButtonText.text = cost.ToString();
                    if (cost > _inventoryManager.GetCurrency(Currency.HC))
                    {
                        _videoButtonText.color = ColourReference.GetColour(ColourEnum.UnaffordableRed);
                    }
                    _resourceManager.GetCurrencySpriteIntoImage(Currency.HC, _videoButtonIcon);
                    _videoButtonIcon.color = Color.white;
                    _videoButtonIcon.transform.localEulerAngles = new Vector3(0, 0, 0);
                    break;
            }

            _compartmentsOpened++;
        }

        /// <summary>
        /// In video mode, both buttons are hidden and _videoMode is cleared before playback; the
        /// outcome then arrives through _videoPlayer_OnFinish. In paid mode, the HC balance is
        /// checked against _costOfVideoButton. If it is enough, the cost is deducted as a negative
        /// change, the receipt is passed to the feedback manager, the buttons are hidden and
        /// OnVideoButtonPressed is raised. If not, a NEED_HC floaty text appears above the button
        /// instead.
        /// </summary>
        public void VideoButtonClicked()
        {
            if (_videoMode)
            {
                _watchVideoButton.SetActive(false);
                _closeMGButton.SetActive(false);
                _videoMode = false;
                _videoPlayer.ShowVideo();
            }
            else
            {
                if (_inventoryManager.GetCurrency(Currency.HC) >= _costOfVideoButton)
                {
                    var transactionReceiptInstance = _inventoryManager.ModifyCurrency(Currency.HC, -_costOfVideoButton, true);
                    _feedbackManager.OnCurrencyFeedback(transactionReceiptInstance);

                    _watchVideoButton.SetActive(false);
                    _closeMGButton.SetActive(false);
                    OnVideoButtonPressed();

                }
                else
                {
                    // The floaty text is shown for 2.5 seconds, half a unit above the button.
                    float duration = 2.5f;

                    _hurryConfirmFloatyText =
                        _floatyTextFactory.Create("NEED_HC", _watchVideoButton.transform.position + new Vector3(0, .5f, 0), duration, null, true);

                }
            }
        }

        /// <summary>
        /// Unsubscribing first stops a video that finishes after closing from showing the buttons
        /// again.
        /// </summary>
        public void CloseButtonClicked()
        {
            _videoPlayer.OnFinish -= _videoPlayer_OnFinish;
            OnCloseButtonPressed();
        }

        /// <summary>
        /// Indices at or beyond the number of icons are ignored. A valid icon fades to 0.3 alpha
        /// over half a second and stays dim until ShowExtraUI restores it.
        /// </summary>
        public void DimCollectedReward(int index)
        {
            if (index < _rewardIcons.Length)
            {
                _rewardIcons[index].DOFade(0.3f, 0.5f);
            }
        }

        /// <summary>
        /// Fills one reward slot per compartment, chosen by its UIIndex rather than its position in
        /// the array. The quantity text and the star-background colour are set immediately, with
        /// Special compartments getting the highlight colour. The sprite arrives asynchronously.
        /// </summary>
        public void SetupExtraUIRewards(MGCompartment[] mgCompartment)
        {
            for (var i = 0; i < mgCompartment.Length; i++)
            {
                var rewardInstance = mgCompartment[i].RewardInstance;
                
                // The loop variable i is shared by all iterations of a for loop. The callback
                // therefore captures this per-iteration local image instead of reading
                // mgCompartment[i] later, so each sprite lands in its own slot.
                Image rewardImage = _rewardIcons[mgCompartment[i].UIIndex];
                
                _resourceManager.GetSpriteForInfoItemInstanceAsync(rewardInstance, (sprite) =>
                {
                    rewardImage.sprite = sprite;
                });
                _rewardAmounts[mgCompartment[i].UIIndex].text = rewardInstance.Quantity.ToString();
                if (mgCompartment[i].Special)
                {
                    _rewardStars[mgCompartment[i].UIIndex].color = ColourReference.GetColour(ColourEnum.ChestItemHighlight);
                }
                else
                {
                    _rewardStars[mgCompartment[i].UIIndex].color = ColourReference.GetColour(ColourEnum.SecondLightColourText);
                }
            }
        }

        /// <summary>
        /// The order matters: the minigame must exist before DoShowMenuEffect, whose completion
        /// callback starts it. The extra panel stays as it is only for OpenCompartments.
        /// </summary>
        public void ShowMenu(CustomerInstance customerInstance, MinigameType type)
        {
            base.ShowMenu();
            if (type != MinigameType.OpenCompartments) _videoMinigameExtraUI.gameObject.SetActive(false);
            InstantiateMinigame(customerInstance, type);
            DoShowMenuEffect();
        }

        public void ShowMenu(CatInstance catInstance, MinigameType type)
        {
            base.ShowMenu();
            InstantiateMinigame(catInstance, type);
            DoShowMenuEffect();
        }

        public void ShowMenu(MinigameInitiatorInstance minigameInitiatorInstance)
        {
            base.ShowMenu();
            InstantiateMinigame(minigameInitiatorInstance);
            DoShowMenuEffect();
        }

        /// <summary>
        /// Precondition: the active minigame must be a MinigameOpenCompartments. This stores this
        /// container on it.
        /// </summary>
        public void GiveMinigameAccessToContainer()
        {
            (_activeMinigame as MinigameOpenCompartments).MGContainer = this;
        }

        /// <summary>
        /// base.HideMenu is deferred to the end of the scale-out animation in DoHideMenuEffect.
        /// </summary>
        public override void HideMenu()
        {
            DoHideMenuEffect();
        }

        /// <summary>
        /// The input blocker stays on while the panel scales from 0.1 to 1 over 0.5 seconds with
        /// OutBack, so no touch reaches the minigame before BeginMinigame runs in the completion
        /// callback. The floor image is loaded from the world's current floor customisation. The
        /// title is faded out immediately and faded back in over 0.1 seconds once TitleText has
        /// been copied.
        /// </summary>
        private void DoShowMenuEffect()
        {
            _inputBlocker.gameObject.SetActive(true);
            _progressCircleFillGlowEdges.gameObject.SetActive(false);
            _progressCircleFillGlow.gameObject.SetActive(false);

            var titleText = _titleTextLabel.GetComponentInChildren<UnityEngine.UI.Text>();
            string customisation = _worldManager.GetCustomisationID(CatCafe.Enums.FurnitureType.WorldFloor);
            _resourceManager.GetFurnitureSpriteIntoImage(customisation, _floorImage);

            titleText.DOFade(0f, 0f);
            _successLabel.SetActive(false);
            gameObject.transform.localScale = new Vector3(0.1f, 0.1f);

            _audioManager.PlaySFX(AudioEvent.SwooshIn);

            Sequence menuSequence = DOTween.Sequence();
            menuSequence.Append(gameObject.transform.DOScale(1f, 0.5f).SetEase(Ease.OutBack));
            menuSequence.OnComplete(() =>
            {
                _activeMinigame.BeginMinigame();
                titleText.text = _activeMinigame.TitleText;
                titleText.DOFade(1f, 0.1f);
                _inputBlocker.gameObject.SetActive(false);
            });

            // This ease applies to the sequence's timeline as a whole, on top of the ease set on
            // the scale tween.
            menuSequence.SetEase(Ease.InOutSine);
        }

        /// <summary>
        /// Hides the guidance label at once, then scales the panel to zero over 0.5 seconds. Only
        /// after that does it hide the menu, remove the HUDandWorld blocking layer and destroy the
        /// minigame.
        /// </summary>
        private void DoHideMenuEffect()
        {
            _softGuidanceLabel.SetActive(false);
            _audioManager.PlaySFX(AudioEvent.SwooshOut);

            Sequence menuSequence = DOTween.Sequence();
            menuSequence.Append(gameObject.transform.DOScale(0f, 0.5f).SetEase(Ease.InBack));
            menuSequence.OnComplete(() =>
            {
                base.HideMenu();
                _inputBlockerManager.RemoveBlockingLayer(BlockerLayer.HUDandWorld, 0.2f);
                DestroyMinigame();
            });

            menuSequence.SetEase(Ease.InOutSine);
        }

        /// <summary>
        /// Destruction is delegated to MinigameManager with a false flag.
        /// </summary>
        public void KillMinigame()
        {
            _minigameManager.DestroyMinigame(false);
        }

        /// <summary>
        /// The blocking layer is removed here straight away, and again when the hide sequence
        /// completes.
        /// </summary>
        public void ExitMinigame()
        {
            DoHideMenuEffect();
            _inputBlockerManager.RemoveBlockingLayer(BlockerLayer.HUDandWorld, 0.2f);
        }

        /// <summary>
        /// The sequence timeline runs as follows. The glow edges fade in while the title fades out
        /// (0 to 0.5 seconds). The glow fades in (to 0.7) and particles fire at 0.7, then the glow
        /// fades out (to 1.1). The label appears at 1.1 and scales in (to 1.6). The collectible
        /// spawns at 1.6. After a 0.5-second wait, the label scales out (2.1 to 2.6). The edges
        /// fade out from 1.5 to 3.0, overlapping the later steps. A final wait ends at 3.1 seconds,
        /// and then the hide animation starts.
        /// </summary>
        public void SuccessEffectAndGiveRewardAndHide()
        {
            // Setting progress to 1 fills the ring in Update and ends the stalled condition; the
            // guidance label can still appear if no minigame has ever been completed.
            _activeMinigame.CurrentProgress = 1f;
            var successText = _successLabel.GetComponentInChildren<UnityEngine.UI.Text>();
            var colour = successText.color;
            colour.a = 0f;
            successText.color = colour;

            // The label starts transparent at 5x scale with a random tilt of up to 3 degrees
            // either way, then scales down to 1.
            _successLabel.transform.localScale = new Vector3(5, 5);
            _successLabel.transform.eulerAngles = new Vector3(0, 0, UnityEngine.Random.Range(-3f, 3f));
            // The integer overload of Random.Range excludes its maximum, so the index runs from 0
            // to Count - 1.
            var successStr = _activeMinigame.MinigameSuccessText[UnityEngine.Random.Range(0, _activeMinigame.MinigameSuccessText.Count())];
            _localizedSuccess.SetKeyAndUpdate(successStr);

            _progressCircleFillGlowEdges.gameObject.SetActive(true);
            _progressCircleFillGlow.gameObject.SetActive(true);
            _progressCircleFillGlowEdges.color = new Color(1f, 1f, 1f, 0f);
            _progressCircleFillGlow.color = new Color(1f, 1f, 1f, 0f);
            var titleText = _titleTextLabel.GetComponentInChildren<UnityEngine.UI.Text>();

            Sequence successSequence = DOTween.Sequence();
            successSequence.OnStart(() =>
            {
                _audioManager.PlaySFX(AudioEvent.MinigameSuccess);
            });
            successSequence.Append(_progressCircleFillGlowEdges.DOFade(1f, .5f));
            successSequence.Join(titleText.DOFade(0f, .5f));
            successSequence.Append(_progressCircleFillGlow.DOFade(1f, .2f).SetEase(Ease.InSine));
            successSequence.AppendCallback(() =>
            {
                _successParticleEffect1.Play();
                _successParticleEffect2.Play();
            });
            successSequence.Append(_progressCircleFillGlow.DOFade(0f, .4f).SetEase(Ease.OutSine));
            successSequence.AppendInterval(0f);
            successSequence.AppendCallback(() =>
            {
                _successLabel.SetActive(true);
                titleText.text = "";
            });
            successSequence.Append(_successLabel.transform.DOScale(1f, 0.5f).SetEase(Ease.OutBack, 1.05f));
            successSequence.Join(successText.DOFade(1f, 0.5f));
            successSequence.AppendInterval(0f);
            successSequence.AppendCallback(() =>
            {
                var camPosition = Camera.main.transform.position + _collectibleOffset;
                // The reward is paid in SHC when the first misc config item has KittenModeEnabled
                // equal to 1, and in HC otherwise. The amount is the minigame's MinigameReward.
                var currencyType = _dataManager.MiscConfigDB.Items[0].KittenModeEnabled == 1 ? Currency.SHC : Currency.HC;

                var collectible = _collectibleManager.CreateCollectible(currencyType, _activeMinigame.MinigameReward, camPosition, true);
                // Moving the collectible's sprite and particles to UIFrontEffects makes them draw
                // above the minigame panel.
                collectible.gameObject.GetComponentInChildren<SpriteRenderer>().sortingLayerName = "UIFrontEffects";
                collectible.gameObject.GetComponentInChildren<ParticleSystemRenderer>().sortingLayerName = "UIFrontEffects";
            });
            successSequence.AppendInterval(.5f);
            successSequence.Append(_successLabel.transform.DOScale(0, 0.5f).SetEase(Ease.InBack, 1.05f));
            successSequence.AppendInterval(.5f);
            successSequence.Insert(1.5f, _progressCircleFillGlowEdges.DOFade(0f, 1.5f));
            successSequence.OnComplete(() =>
            {
                DoHideMenuEffect();
            });
        }

        /// <summary>
        /// Builds only when no minigame is active. Otherwise the call does nothing, and ShowMenu
        /// animates in with the existing minigame.
        /// </summary>
        private void InstantiateMinigame(CustomerInstance customerInstance, MinigameType type)
        {
            if (_activeMinigame != null)
            {
                return;
            }

            BuildMinigame(customerInstance, type);
        }

        private void InstantiateMinigame(CatInstance catInstance, MinigameType type)
        {
            if (_activeMinigame != null)
            {
                return;
            }
            BuildMinigame(catInstance, type);
        }

        private void InstantiateMinigame(MinigameInitiatorInstance minigameInitiatorInstance)
        {
            if (_activeMinigame != null)
            {
                return;
            }

            BuildMinigame(minigameInitiatorInstance);
        }

        /// <summary>
        /// Only Brush, GiveCatTreat, CatToy and ThrowCatTreat are built from a cat. The result is
        /// placed under the mask with zero local position and unit scale, so it sits at the mask's
        /// origin at its authored size. It then receives the cat's AI.
        /// </summary>
        private void BuildMinigame(CatInstance catInstance, MinigameType minigameType)
        {
            _minigameType = minigameType;

            switch (_minigameType)
            {
                case MinigameType.Brush:
                    _activeMinigame = _minigameBrushCatFactory.Create(catInstance);
                    break;
                case MinigameType.GiveCatTreat:
                    _activeMinigame = _minigameGiveCatTreatFactory.Create(catInstance);
                    break;
                case MinigameType.CatToy:
                    _activeMinigame = _minigameCatToyFactory.Create(catInstance);
                    break;
                case MinigameType.ThrowCatTreat:
                    _activeMinigame = _minigameThrowCatTreatFactory.Create(catInstance);
                    break;
            }

            _activeMinigame.transform.SetParent(_minigameMask.transform);
            _activeMinigame.transform.localPosition = Vector3.zero;
            _activeMinigame.transform.localScale = new Vector3(1, 1, 1);
            _activeMinigame.Cat = catInstance.Behaviour.AI as CatAI;
           
        }

        /// <summary>
        /// Builds one of five food minigames. These factories take no argument; the customer's AI
        /// is attached after placement under the mask.
        /// </summary>
        private void BuildMinigame(CustomerInstance customerInstance, MinigameType minigameType)
        {
            _minigameType = minigameType;

            switch (_minigameType)
            {
                case MinigameType.Coffee:
                    _activeMinigame = _minigameMakeCoffeeFactory.Create();
                    break;
                case MinigameType.MakeSalad:
                    _activeMinigame = _minigameMakeSaladFactory.Create();
                    break;
                case MinigameType.MakeSundae:
                    _activeMinigame = _minigameMakeSundaeFactory.Create();
                    break;
                case MinigameType.MakeSmoothie:
                    _activeMinigame = _minigameMakeSmoothieFactory.Create();
                    break;
                case MinigameType.MakeWaffles:
                    _activeMinigame = _minigameMakeWaffleFactory.Create();
                    break;
            }

            _activeMinigame.transform.SetParent(_minigameMask.transform);
            _activeMinigame.transform.localPosition = Vector3.zero;
            _activeMinigame.transform.localScale = new Vector3(1, 1, 1);
            _activeMinigame.Customer = customerInstance.Behaviour.AI as CustomerAI;
        }

        /// <summary>
        /// The type comes from the initiator itself. CleanPawPrints splits on the initiator's
        /// cleaning type into paw prints or a coffee spill, and both receive the initiator's
        /// ReferenceInstance as a cat. Neither Cat nor Customer is assigned here.
        /// </summary>
        private void BuildMinigame(MinigameInitiatorInstance minigameInitiatorInstance)
        {
            switch (minigameInitiatorInstance.MinigameType)
            {
                case MinigameType.CleanPawPrints:
                    switch ((minigameInitiatorInstance.Behaviour as MinigameInitiator).CleaningMGType)
                    {
                        case CleaningMGType.Paws:
                            _activeMinigame =
                                _minigamePawPrints.Create((minigameInitiatorInstance.Behaviour as MinigameInitiator).ReferenceInstance as CatInstance);
                            break;
                        case CleaningMGType.CoffeeSpill:
                            _activeMinigame =
                                _minigameCleanCoffee.Create((minigameInitiatorInstance.Behaviour as MinigameInitiator).ReferenceInstance as CatInstance);
                            break;
                    }
                    break;
                case MinigameType.OpenCompartments:

                    _activeMinigame = _minigameOpenCompartments.Create();

                    break;
            }
            _activeMinigame.transform.SetParent(_minigameMask.transform);
            _activeMinigame.transform.localPosition = Vector3.zero;
            _activeMinigame.transform.localScale = new Vector3(1, 1, 1);
        }

        /// <summary>
        /// Runs from the hide sequence's completion. Unity's Destroy takes effect at the end of the
        /// current frame.
        /// </summary>
        private void DestroyMinigame()
        {
            Destroy(_activeMinigame.gameObject);
        }

        public void SetTitleTextActive(bool active)
        {
            _titleTextLabel.gameObject.SetActive(active);
        }

        /// <summary>
        /// Replaces the hint key shown while the label is visible. Update sets the key from
        /// SoftGuidenceText each time the label reappears, which overrides any text set here.
        /// </summary>
        public void UpdateSoftGuidanceText(string text)
        {
            _localizedSoftGuidance.SetKeyAndUpdate(text);
        }
    }
}
