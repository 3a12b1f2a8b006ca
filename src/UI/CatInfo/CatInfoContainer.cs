/*
 * Drives a Unity panel that shows one cat: a portrait rendered by a camera into a render texture,
 * its name, breed, coat and rarity, its level-up item requirements, and top-up and level-up
 * buttons. Zenject calls Initialise, which stores the managers and then runs Setup to find every
 * child widget by path, so Setup must run before any other method here. OpenPanel and RefreshPanel
 * fill the panel for a cat: level 0 gives the adoption view and higher levels the owned view. The
 * upgrade-feedback coroutines play curtain and Spine animations and switch to the post-upgrade
 * view. ChangeCat steps through the sorted cat list and wraps at both ends.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using CatCafe.Animators;
using CatCafe.Behaviours;
using CatCafe.Data;
using CatCafe.Enums;
using CatCafe.Instances;
using CatCafe.Localization;
using CatCafe.Managers;
using CatCafe.UI.ToolTip;
using CatCafe.UIControllers;
using DG.Tweening;
using Runaway.Extensions;
using Spine;
using Spine.Unity;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

namespace CatCafe.UI.CatInfo
{
	public class CatInfoContainer : UIBehaviour
	{
		/// <summary>
		/// Player-level threshold with the same value as the literal 3.5f that RefreshPanel uses to
		/// decide whether to show close guidance.
		/// </summary>
		public const float CloseGuidanceLevel = 3.5f;

		/// <summary>
		/// Same value as the 0f player-level checks in RefreshPanel and RunCatUpgradeFeedback.
		/// </summary>
		public const float AutoCloseLevel = 0.0f;

		/// <summary>
		/// Requirement widgets made by CreateLevelUpRequirements; RemoveLevelUpRequirements clears
		/// the list and destroys the widgets it finds under this object.
		/// </summary>
		private List<CatLevelUpRequirement> _reqList = new List<CatLevelUpRequirement>();

		private Transform _window;

		private Transform _reqRoot;

		private Transform _reqContentsRoot;

		private Transform _portraitRoot;

		private Transform _traitAndLevelRoot;

		private Transform _namePanel;

		private Transform _topUpButtonRoot;

		private Transform _levelUpButtonRoot;

		private GameObject _traitHolder;

		private Transform _infoArea;

		/// <summary>
		/// Used as a tween duration in seconds by AnimateScrollViewIn and AnimateScrollViewOut, not
		/// as a rate.
		/// </summary>
		public float AnimationSpeed = 5f;

		/// <summary>
		/// Local Y target for the slide-in tweens; OffScreenPosition is where they start and where
		/// the slide-out tweens end.
		/// </summary>
		public float OnScreenPosition = 175f;

		public float OffScreenPosition = -250f;

		private Transform _catLevelStarRoot;

		private Transform _scrollableContent;

		private Transform _infoBG;

		private Transform _levelUpBenefitsRoot;

		/// <summary>
		/// Cat currently shown. Level 0 is the not-yet-adopted case, levels 1 to 9 can still be
		/// upgraded, and level 10 or above counts as maxed in the button and requirement checks.
		/// </summary>
		public CatInstance _catInstance;

		protected SkeletonAnimation _skeletonAnimation;

		protected Spine.AnimationState _animationState;

		private ScrollRect _infoScrollRect;

		private Text _nameText;

		private LocalizedText _localizedName;

		private Text _levelText;

		private Image _trait;

		private Text _breed;

		private LocalizedText _localizedBreed;

		private Text _coat;

		private LocalizedText _localizedCoat;

		private Text _rarity;

		private LocalizedText _localizedRarity;

		private Text _adoptDescription;

		private Text _longDescription;

		private LocalizedText _localizedDescription;

		private Text _catPromotionText;

		private LocalizedText _localizedCatPromotion;

		private Text _materialsReqText;

		private Camera _camera;

		private RawImage _rawImage;

		private SkeletonGraphic _curtains;

		private Transform _xpRewardRoot;

		private Transform _heartIncreaseRoot;

		private Text _xpRewardForLevelUp;

		private Text _heartIncreaseForLevelUp;

		private Text _topUpCostValue;

		private Image _topUpButtonCover;

		private Text _topUpButtonText;

		private Text _levelUpCostValue;

		private Image _levelUpButtonCover;

		private Text _levelUpButtonText;

		private LocalizedText _localizedLevelUpButtonText;

		private Image _portraitBGOutline;

		private HeartMeter _heartMeter;

		private string _animationName;

		private PersonalityTooltip _personalityTooltip;

		private RequirementTooltip _requirementTooltip;

		private GameObject _levelUpSectionRoot;

		private GameObject _badgeHolder;

		private ParticleSystem _levelUpParticles1;

		private Transform _upgradeConfirmationRoot;

		private Text _upgradeConfirmationText;

		private WorldManager _worldManager;

		private DataManager _dataManager;

		private CatManager _catManager;

		private ResourceManager _resourceManager;

		private AudioManager _audioManager;

		private LocalizationManager _localizationManager;

		private CatLevelUpRequirement.Factory _reqFactory;

		private MenuManager _menuManager;

		private InventoryManager _inventoryManager;

		private SoftGuidance _softGuidance;

		private InputBlockerManager _inputBlockerManager;

		private ShopManager _shopManager;

		/// <summary>
		/// Target for the portrait camera; replaced on every refresh by SetCameraAndRenderTexture.
		/// </summary>
		private RenderTexture _rt;

		/// <summary>
		/// True only while the level-up button is shown and its cover is off.
		/// DisplayLevelUpButtonIfShouldDisplayLevelUpButton turns the cover on when the cat lacks
		/// its upgrade items.
		/// </summary>
		public bool CanLevelUp
		{
			get
			{
				return _levelUpButtonRoot.gameObject.activeSelf && !_levelUpButtonCover.enabled;
			}
		}

		[Inject]
		public void Initialise(WorldManager worldManager, DataManager dataManager, CatManager catManager, ResourceManager resourceManager, AudioManager audioManager, LocalizationManager localizationManager, CatLevelUpRequirement.Factory reqFactory, MenuManager menuManager, InventoryManager inventoryManager, SoftGuidance softGuidance, InputBlockerManager inputBlockerManager, ShopManager shopManager)
		{
			_worldManager = worldManager;
			_dataManager = dataManager;
			_catManager = catManager;
			_resourceManager = resourceManager;
			_audioManager = audioManager;
			_localizationManager = localizationManager;
			_reqFactory = reqFactory;
			_menuManager = menuManager;
			_inventoryManager = inventoryManager;
			_softGuidance = softGuidance;
			_inputBlockerManager = inputBlockerManager;
			_shopManager = shopManager;
			Setup();
		}

		/// <summary>
		/// Relies on Setup having already assigned _levelUpButtonText through injection.
		/// </summary>
		private void Start()
		{
			SetTextColours();
		}

		private void SetTextColours()
		{
			_levelUpButtonText.color = ColourReference.GetColour(ColourEnum.BrownColourText);
		}

		/// <summary>
		/// Each path is relative to the transform searched, so later lookups depend on earlier ones
		/// (for example _reqContentsRoot is found under _reqRoot, and _reqRoot under
		/// _scrollableContent).
		/// </summary>
		private void Setup()
		{
			_window = base.transform.SearchForNamedChild("Window");
			_infoBG = _window.SearchForNamedChild("InfoBG");
			_scrollableContent = _window.SearchForNamedChild("InfoBG/Mask/Container/Content");
			_reqRoot = _scrollableContent.SearchForNamedChild("LevelUpReqs");
			_reqContentsRoot = _reqRoot.SearchForNamedChild("Content");
			_portraitRoot = _window.SearchForNamedChild("Portrait");
			_traitAndLevelRoot = _window.SearchForNamedChild("TraitAndLevelPanel");
			_traitHolder = _traitAndLevelRoot.SearchForNamedChild("Traits").gameObject;
			_catLevelStarRoot = _traitAndLevelRoot.SearchForNamedChild("LevelStar");
			_namePanel = _window.SearchForNamedChild("NamePanel");
			_infoArea = _scrollableContent.SearchForNamedChild("CatInfoArea");
			_levelUpSectionRoot = _scrollableContent.SearchForNamedChild("LevelUpSection").gameObject;
			_topUpButtonRoot = _scrollableContent.SearchForNamedChild("LevelUpSection/TopUpItemsButton");
			_levelUpButtonRoot = _scrollableContent.SearchForNamedChild("LevelUpSection/LevelUpButton");
			_levelUpBenefitsRoot = _levelUpButtonRoot.SearchForNamedChild("LevelUpBenefits");
			_badgeHolder = _traitAndLevelRoot.SearchForNamedChild("BadgeHolder").gameObject;
			_infoScrollRect = _infoBG.GetComponent<ScrollRect>();
			_skeletonAnimation = base.transform.SearchForNamedChild<SkeletonAnimation>("Spine GameObject (Cat)");
			_camera = base.transform.SearchForNamedChild<Camera>("Camera");
			_rawImage = _portraitRoot.SearchForNamedChild<RawImage>("RawImage");
			_nameText = _namePanel.SearchForNamedChild<Text>("Name");
			_localizedName = _nameText.GetComponent<LocalizedText>();
			_levelText = _catLevelStarRoot.SearchForNamedChild<Text>("Text");
			_trait = _traitHolder.transform.SearchForNamedChild<Image>("Trait1");
			_topUpCostValue = _topUpButtonRoot.transform.SearchForNamedChild<Text>("Cost/CostValue");
			_topUpButtonCover = _topUpButtonRoot.SearchForNamedChild<Image>("Cover");
			_topUpButtonText = _topUpButtonRoot.SearchForNamedChild<Text>("TopUpText");
			_levelUpCostValue = _levelUpButtonRoot.transform.SearchForNamedChild<Text>("Cost/CostValue");
			_levelUpButtonCover = _levelUpButtonRoot.SearchForNamedChild<Image>("Cover");
			_levelUpButtonText = _levelUpButtonRoot.SearchForNamedChild<Text>("LevelUpText");
			_localizedLevelUpButtonText = _levelUpButtonText.GetComponent<LocalizedText>();
			_curtains = _window.SearchForNamedChild<SkeletonGraphic>("Curtains");
			_breed = _infoArea.SearchForNamedChild<Text>("Breed/ColourText");
			_localizedBreed = _breed.GetComponent<LocalizedText>();
			_coat = _infoArea.SearchForNamedChild<Text>("Coat/CoatText");
			_localizedCoat = _coat.GetComponent<LocalizedText>();
			_rarity = _infoArea.SearchForNamedChild<Text>("RarityHolder/RarityText");
			_localizedRarity = _rarity.GetComponent<LocalizedText>();
			_longDescription = _scrollableContent.SearchForNamedChild<Text>("LargeDescription");
			_localizedDescription = _longDescription.GetComponent<LocalizedText>();
			_adoptDescription = _scrollableContent.SearchForNamedChild<Text>("AdoptDescription");
			_portraitBGOutline = _portraitRoot.SearchForNamedChild<Image>("PortraitBGOutline");
			_heartMeter = _reqContentsRoot.SearchForNamedChild<HeartMeter>("HeartMeter");
			_catPromotionText = _scrollableContent.SearchForNamedChild<Text>("CatPromotion");
			_localizedCatPromotion = _catPromotionText.GetComponent<LocalizedText>();
			_materialsReqText = _scrollableContent.SearchForNamedChild<Text>("MaterialsRequired");
			_personalityTooltip = base.transform.SearchForNamedChild<PersonalityTooltip>("PersonalityTooltip");
			_requirementTooltip = base.transform.SearchForNamedChild<RequirementTooltip>("RequirementTooltip");
			_levelUpParticles1 = _infoBG.SearchForNamedChild<ParticleSystem>("LevelUpParticles1");
			_upgradeConfirmationRoot = _scrollableContent.SearchForNamedChild("UpgradeConfirmationText");
			_upgradeConfirmationText = _upgradeConfirmationRoot.SearchForNamedChild<Text>("Text");
			_xpRewardRoot = _levelUpBenefitsRoot.SearchForNamedChild("XPReward");
			_heartIncreaseRoot = _levelUpBenefitsRoot.SearchForNamedChild("HeartIncrease");
			_xpRewardForLevelUp = _xpRewardRoot.SearchForNamedChild<Text>("Text");
			_heartIncreaseForLevelUp = _heartIncreaseRoot.SearchForNamedChild<Text>("Text");
		}

		/// <summary>
		/// Rebuilds the requirement widgets for the current cat, then refreshes both buttons so
		/// their state matches the rebuilt list. It reads _catInstance, so RefreshPanel must have
		/// set it first.
		/// </summary>
		private void CreateLevelUpRequirements()
		{
			InventoryInstance inventory = _worldManager.GetInventory();
			RemoveLevelUpRequirements();
			// Levels 1 to 9 show the requirement and level-up sections. At 10 or above everything
			// is hidden except the badge holder.
			if (_catInstance.Level <= 9)
			{
				_heartMeter.gameObject.SetActive(true);
				_catPromotionText.gameObject.SetActive(true);
				_materialsReqText.gameObject.SetActive(true);
				_reqRoot.gameObject.SetActive(true);
				_levelUpSectionRoot.SetActive(true);
				_badgeHolder.SetActive(false);
				List<UpgradeItemProxy> itemRequirementsToUpgradeForCatInstance = _catManager.GetItemRequirementsToUpgradeForCatInstance(_catInstance);
				// Walks the requirement list from last to first. Each widget shows what the
				// inventory holds against the amount needed for one item id.
				for (int reqIndex = itemRequirementsToUpgradeForCatInstance.Count - 1; reqIndex >= 0; reqIndex--)
				{
					CatLevelUpRequirement req = _reqFactory.Create(_reqContentsRoot, 0);
					req.SetTooltip(_requirementTooltip, itemRequirementsToUpgradeForCatInstance[reqIndex]);
					_reqList.Add(req);
					string itemId = itemRequirementsToUpgradeForCatInstance[reqIndex].id;
					long itemAmount = inventory.GetItemAmount(itemId);
					long amount = itemRequirementsToUpgradeForCatInstance[reqIndex].amount;
					req.SetItemRequirement(itemId, itemAmount, amount);
					req.SetDetailView();
				}
			}
			else
			{
				_heartMeter.gameObject.SetActive(false);
				_catPromotionText.gameObject.SetActive(false);
				_materialsReqText.gameObject.SetActive(false);
				_reqRoot.gameObject.SetActive(false);
				_levelUpSectionRoot.SetActive(false);
				_badgeHolder.SetActive(true);
			}
			DisplayTopUpButtonIfShouldDisplayTopUpButton();
			DisplayLevelUpButtonIfShouldDisplayLevelUpButton();
		}

		/// <summary>
		/// The list is cleared right away, but Destroy only removes the objects at the end of the
		/// frame.
		/// </summary>
		private void RemoveLevelUpRequirements()
		{
			_reqList.Clear();
			// GetComponentsInChildren with no argument skips inactive objects, so widgets under a
			// hidden section are not found here.
			CatLevelUpRequirement[] existingRequirements = GetComponentsInChildren<CatLevelUpRequirement>();
			foreach (CatLevelUpRequirement catLevelUpRequirement in existingRequirements)
			{
				UnityEngine.Object.Destroy(catLevelUpRequirement.gameObject);
			}
		}

		private void OnPostRender()
		{
		}

		/// <summary>
		/// Snaps the window to the off-screen Y before tweening, so each slide starts from the same
		/// place. The yield waits the same 0.5 s as the tween, so a caller resuming after it sees
		/// the window already in place.
		/// </summary>
		public IEnumerator AnimateIn()
		{
			_audioManager.PlaySFX(AudioEvent.SlideInLong);
			_window.localPosition = new Vector3(_window.localPosition.x, OffScreenPosition);
			_window.DOLocalMove(new Vector2(_window.localPosition.x, OnScreenPosition), 0.5f).SetEase(Ease.OutQuad);
			yield return new WaitForSeconds(0.5f);
		}

		/// <summary>
		/// Turns off close guidance first, then slides the window out. It calls Hide on the
		/// controller only after the 0.5 s slide, so the panel stays visible for the whole
		/// animation.
		/// </summary>
		public IEnumerator AnimateOut(CatInfoController catInfoController)
		{
			_softGuidance.SetCloseGuidanceActive(false, 0f);
			_audioManager.PlaySFX(AudioEvent.SlideOutLong);
			_window.DOLocalMove(new Vector2(_window.localPosition.x, OffScreenPosition), 0.5f).SetEase(Ease.InQuad);
			yield return new WaitForSeconds(0.5f);
			catInfoController.Hide();
		}

		/// <summary>
		/// The order matters. ResetFields hides the trait and level-up button, the scroll jumps to
		/// the top (1 is the top of a ScrollRect), and the cat is stored before any step that reads
		/// _catInstance. The skin and render texture come next, then the buttons. The owned or
		/// adoption setup runs last and can override the earlier visibility.
		/// </summary>
		public void RefreshPanel(CatInstance catInstance)
		{
			ResetFields();
			_infoScrollRect.verticalNormalizedPosition = 1f;
			_catInstance = catInstance;
			// Breed, coat and rarity come from the database record looked up by ItemID.
			CatItemData catData = _dataManager.CatsDB.GetByID(catInstance.ItemID);
			SetCatSkin(_catInstance);
			SetCameraAndRenderTexture();
			_topUpButtonCover.enabled = false;
			_levelUpButtonCover.enabled = false;
			_levelText.text = catInstance.Level.ToString();
			DisplayTopUpButtonIfShouldDisplayTopUpButton();
			DisplayLevelUpButtonIfShouldDisplayLevelUpButton();
			SetPostUpgradeView(false);
			if (_catInstance.Level > 0)
			{
				SetupPanelForOwnedCat(catInstance, catData);
			}
			else
			{
				SetupPanelForAdoptCat();
			}
			_localizedBreed.SetKeyAndUpdate(catData.Species);
			_localizedCoat.SetKeyAndUpdate(catData.HairType);
			_localizedRarity.SetKeyAndUpdate(_resourceManager.GetLocalizationKeyFromRarity(catData.Rarity));
			// Close guidance turns on 0.5 s later only when this cat cannot be upgraded and the
			// player level is above 0 and no more than 3.5. For example, at player level 2 with a
			// cat missing items, the sequence calls SetCloseGuidanceActive(true, 2f); at level 4
			// guidance is turned off at once.
			if (!_catManager.CatCanBeUpgraded(_catInstance) && _inventoryManager.GetPlayerLevel() <= 3.5f && _inventoryManager.GetPlayerLevel() > 0f)
			{
				Sequence sequence = DOTween.Sequence();
				sequence.AppendInterval(0.5f);
				sequence.AppendCallback(delegate
				{
					_softGuidance.SetCloseGuidanceActive(true, 2f);
				});
			}
			else
			{
				_softGuidance.SetCloseGuidanceActive(false, 0f);
			}
			// The personality tooltip takes the cat data from the instance, not from the database
			// lookup above.
			_personalityTooltip.Cat = (_catInstance.Data as CatItemData);
		}

		/// <summary>
		/// Activates the sections first because RemoveLevelUpRequirements only finds widgets on
		/// active objects. It then hides them again for the adoption view.
		/// </summary>
		public void SetupPanelForAdoptCat()
		{
			_heartMeter.gameObject.SetActive(true);
			_levelUpButtonRoot.gameObject.SetActive(true);
			_catPromotionText.gameObject.SetActive(true);
			_materialsReqText.gameObject.SetActive(true);
			_reqRoot.gameObject.SetActive(true);
			_levelUpSectionRoot.SetActive(true);
			RemoveLevelUpRequirements();
			_heartMeter.gameObject.SetActive(false);
			_curtains.gameObject.SetActive(true);
			_traitAndLevelRoot.gameObject.SetActive(false);
			_nameText.text = "? ? ?";
			_localizedDescription.SetKeyAndUpdate("RECRUIT_DESCRIPTION");
			_rawImage.color = Color.black;
			_localizedLevelUpButtonText.SetKeyAndUpdate("ADOPT_PROMPT");
			_materialsReqText.gameObject.SetActive(false);
			_infoArea.gameObject.SetActive(false);
			_longDescription.gameObject.SetActive(false);
			_reqRoot.gameObject.SetActive(false);
			_adoptDescription.gameObject.SetActive(true);
			_localizedCatPromotion.SetKeyAndUpdate("CAT_ADOPTION_TITLE");
			_levelUpButtonRoot.gameObject.SetActive(false);
			_levelUpBenefitsRoot.gameObject.SetActive(false);
			// Because level 0 is below 10, this call turns the level-up button back on after the
			// line above hid it. The adopt prompt therefore ends up visible with the next-level
			// cost.
			DisplayLevelUpButtonIfShouldDisplayLevelUpButton();
		}

		/// <summary>
		/// CreateLevelUpRequirements runs first; it also refreshes both buttons and sets section
		/// visibility by level.
		/// </summary>
		public void SetupPanelForOwnedCat(CatInstance catInstance, CatItemData catData)
		{
			CreateLevelUpRequirements();
			if (_catInstance.Level <= 9)
			{
				_heartMeter.gameObject.SetActive(true);
				_heartMeter.SetupHeartMeterWithCatInstance(catInstance);
				// Benefits preview for the next level. The heart figure is the difference in max
				// hearts between the next and current level; for example, if the max is 10 at
				// level 3 and 14 at level 4, it shows "4".
				_xpRewardForLevelUp.text = $"+{_catManager.GetXPRewardForUpgradeForRarityToLevel(catData.Rarity, _catInstance.Level + 1)}";
				_heartIncreaseForLevelUp.text = (_catManager.GetMaxHeartsEarnedForCatLevelAndRarity(_catInstance.Level + 1, catData.Rarity) - _catManager.GetMaxHeartsEarnedForCatLevelAndRarity(catInstance.Level, catData.Rarity)).ToString();
			}
			_trait.gameObject.SetActive(true);
			// Only the first trait is shown, so catData.Traits must have at least one entry.
			_resourceManager.GetSpriteFromCatTraitIntoImage(catData.Traits[0], _trait);
			_localizedName.SetKeyAndUpdate(catData.Name);
			_catLevelStarRoot.gameObject.SetActive(true);
			_traitAndLevelRoot.gameObject.SetActive(true);
			_localizedDescription.SetKeyAndUpdate(catData.Description);
			_rawImage.color = Color.white;
			_localizedLevelUpButtonText.SetKeyAndUpdate("LEVEL_UP_PROMPT");
			_infoArea.gameObject.SetActive(true);
			_longDescription.gameObject.SetActive(true);
			_adoptDescription.gameObject.SetActive(false);
			_localizedCatPromotion.SetKeyAndUpdate("CAT_PROMOTION_TITLE");
			_levelUpBenefitsRoot.gameObject.SetActive(true);
		}

		/// <summary>
		/// With false, the confirmation is hidden and the requirement, promotion and level-up
		/// sections are shown.
		/// </summary>
		private void SetPostUpgradeView(bool isPostUpgradeView)
		{
			_upgradeConfirmationRoot.gameObject.SetActive(false);
			_reqRoot.gameObject.SetActive(!isPostUpgradeView);
			_materialsReqText.gameObject.SetActive(!isPostUpgradeView);
			_catPromotionText.gameObject.SetActive(!isPostUpgradeView);
			_levelUpSectionRoot.gameObject.SetActive(!isPostUpgradeView);
			// Level before the upgrade. If it is above 0 the cat was already owned and gets the
			// confirmation text; 0 means it was just adopted, so the info area and description
			// fade in.
			int level = _catInstance.Level - 1;
			float delay = 1f;
			if (isPostUpgradeView)
			{
				if (level > 0)
				{
					_upgradeConfirmationRoot.gameObject.SetActive(true);
					CatItemData catItemData = _catInstance.Data as CatItemData;
					string feedbackFormat = _localizationManager.GetString("NURTURE_CONFIRMATION_FEEDBACK");
					string catName = _localizationManager.GetString(catItemData.Name);
					string maxInteractionTime = TimeManager.GetFriendlyTimeString(_catManager.GetMaxInteractionTimeForCatLevelAndRarity(_catInstance.Level, catItemData.Rarity));
					string maxHearts = _catManager.GetMaxHeartsEarnedForCatLevelAndRarity(_catInstance.Level, catItemData.Rarity).ToString();
					// The localized format string takes three arguments in order: cat name,
					// friendly max interaction time, and max hearts at the new level.
					string feedbackText = string.Format(feedbackFormat, catName, maxInteractionTime, maxHearts);
					_upgradeConfirmationText.text = feedbackText;
					FadeInSection(_upgradeConfirmationRoot, delay);
				}
				else
				{
					FadeInSection(_infoArea, delay);
					FadeInSection(_longDescription.transform, delay);
				}
			}
		}

		/// <summary>
		/// Stores the animation name before RefreshPanel because SetCatSkin reads _animationName to
		/// start the cat's looping animation.
		/// </summary>
		public void OpenPanel(CatInstance catInstance, string animName)
		{
			_animationName = animName;
			CatItemData catItemData = catInstance.Data as CatItemData;
			RefreshPanel(catInstance);
			if (_catInstance.Level > 0)
			{
				_curtains.gameObject.SetActive(false);
			}
			else
			{
				// Cats not yet adopted keep the curtains up, holding the non-looping Stage_2_Idle
				// pose on track 0.
				_curtains.gameObject.SetActive(true);
				_curtains.AnimationState.SetAnimation(0, "Stage_2_Idle", false);
			}
			Color colourFromItemRarity = ColourReference.GetColourFromItemRarity(catItemData.Rarity);
			_portraitBGOutline.color = colourFromItemRarity;
			// Sets the breed label again from the instance's own data after the refresh.
			_localizedBreed.Key = catItemData.Species;
			_localizedBreed.UpdateLabel();
		}

		/// <summary>
		/// After changing the skin, SetSlotsToSetupPose makes the new skin's attachments show.
		/// Update(0) then applies the new animation without advancing time, so the first rendered
		/// frame already shows the new cat.
		/// </summary>
		private void SetCatSkin(CatInstance instance)
		{
			string resourceTag = _dataManager.CatsDB.GetByID(instance.ItemID).ResourceTag;
			new AnimationStateData(_skeletonAnimation.Skeleton.Data).DefaultMix = 0f;
			_skeletonAnimation.skeleton.SetSkin(resourceTag);
			_skeletonAnimation.AnimationState.SetAnimation(0, _animationName, true);
			_skeletonAnimation.skeleton.SetSlotsToSetupPose();
			_skeletonAnimation.Update(0f);
		}

		/// <summary>
		/// Releases and destroys the previous texture before making a new one so each refresh does
		/// not leave an orphaned GPU texture. The new one is 256x256 with a 16-bit depth buffer;
		/// the camera draws into it and the RawImage shows it.
		/// </summary>
		private void SetCameraAndRenderTexture()
		{
			if (_rt != null)
			{
				_rt.Release();
				UnityEngine.Object.Destroy(_rt);
			}
			_rt = new RenderTexture(256, 256, 16, RenderTextureFormat.ARGB32);
			_rt.Create();
			_camera.targetTexture = _rt;
			_rawImage.texture = _rt;
		}

		/// <summary>
		/// Moves this whole object rather than the window, and waits AnimationSpeed seconds (5 by
		/// default) for the tween to finish.
		/// </summary>
		public IEnumerator AnimateScrollViewIn()
		{
			base.transform.localPosition = new Vector2(base.transform.localPosition.x, OffScreenPosition);
			base.transform.DOLocalMove(new Vector2(base.transform.localPosition.x, OnScreenPosition), AnimationSpeed);
			yield return new WaitForSeconds(AnimationSpeed);
		}

		public IEnumerator AnimateScrollViewOut()
		{
			base.transform.DOLocalMove(new Vector2(base.transform.localPosition.x, OffScreenPosition), AnimationSpeed);
			yield return new WaitForSeconds(AnimationSpeed);
		}

		public override void HideMenu()
		{
			base.HideMenu();
		}

		/// <summary>
		/// Clears per-cat state that the owned or adoption setup sets again.
		/// </summary>
		public void ResetFields()
		{
			_trait.gameObject.SetActive(false);
			_levelUpButtonRoot.gameObject.SetActive(false);
			_longDescription.text = "";
		}

		/// <summary>
		/// Plays the curtain reveal only when a curtain animation is running and it is not already
		/// Stage_2_to_3. This avoids restarting it and fades the portrait from black to white over
		/// 0.25 s.
		/// </summary>
		public IEnumerator RunCatUpgradeFeedback(CollectibleBehaviour xpChunk)
		{
			if (_curtains.AnimationState.GetCurrent(0) != null && _curtains.AnimationState.GetCurrent(0).Animation.Name != "Stage_2_to_3")
			{
				_curtains.AnimationState.SetAnimation(0, "Stage_2_to_3", false);
				_rawImage.DOColor(new Color(1f, 1f, 1f, 1f), 0.25f);
			}
			// Queues Idle and Pair_Succes one second apart, then a looping Idle, after whatever
			// track 0 is already playing.
			_skeletonAnimation.AnimationState.AddAnimation(0, "Idle", false, 1f);
			_skeletonAnimation.AnimationState.AddAnimation(0, "Pair_Succes", false, 1f);
			_skeletonAnimation.AnimationState.AddAnimation(0, "Idle", true, 0f);
			_levelUpButtonCover.gameObject.SetActive(true);
			DisplayTopUpButtonIfShouldDisplayTopUpButton();
			SetPostUpgradeView(true);
			_levelUpParticles1.Play();
			// A destroyed Unity object compares equal to null, so this loop waits one frame at a
			// time until the XP collectible is gone. A null argument skips the wait.
			while (xpChunk != null)
			{
				yield return 0;
			}
			// At player level 0 or below, the menus are deselected one second after the
			// collectible is gone.
			if (_inventoryManager.GetPlayerLevel() <= 0f)
			{
				Debug.Log("Trying to close menus");
				yield return new WaitForSeconds(1f);
				_menuManager.DeselectAllButtons(true);
				_menuManager.DeselectAllButtons(true);
			}
			// Waits one more frame before reporting whether any cat can still be upgraded.
			yield return 0;
			_catManager.OnCatUpgradeStatusChanged.Invoke(_catManager.CatsAreAvailableForUpgrade());
		}

		public void TriggerAlternateCatUpgradeFeedback()
		{
			StartCoroutine(RunAlternateCatUpgradeFeedback());
		}

		/// <summary>
		/// Input stays blocked for the whole sequence. The removal and one-frame yield come before
		/// the new blocking layer is created, and the final removal uses a 0.2 argument.
		/// </summary>
		private IEnumerator RunAlternateCatUpgradeFeedback()
		{
			_inputBlockerManager.RemoveBlockingLayer(BlockerLayer.All, 0f);
			yield return 1;
			_inputBlockerManager.CreateBlockingLayer(BlockerLayer.All);
			_curtains.gameObject.SetActive(true);
			_scrollableContent.gameObject.SetActive(false);
			_curtains.AnimationState.SetAnimation(0, "Stage_1_to_2", false);
			// A zero-length tween makes the portrait black for the curtain Stage_1_to_2 animation.
			// The content stays hidden for 1.5 s until the reveal.
			_rawImage.DOColor(Color.black, 0f);
			yield return new WaitForSeconds(1.5f);
			_scrollableContent.gameObject.SetActive(true);
			SetPostUpgradeView(true);
			_curtains.AnimationState.SetAnimation(0, "Stage_2_to_3", false);
			_rawImage.DOColor(new Color(1f, 1f, 1f, 1f), 0.25f);
			_skeletonAnimation.AnimationState.AddAnimation(0, "Idle", false, 1f);
			_skeletonAnimation.AnimationState.AddAnimation(0, "Pair_Succes", false, 1f);
			_skeletonAnimation.AnimationState.AddAnimation(0, "Idle", true, 0f);
			_levelUpParticles1.Play();
			yield return new WaitForSeconds(1f);
			_inputBlockerManager.RemoveBlockingLayer(BlockerLayer.All, 0.2f);
		}

		private void SetDisplayLevelUpButton(bool active)
		{
			_levelUpButtonRoot.gameObject.SetActive(active);
		}

		/// <summary>
		/// Level 10 or above hides the button. Otherwise it shows the soft-currency cost of the
		/// next level; for example, 12500 is formatted by "n0" with group separators and no
		/// decimals. The cover is on when the cat lacks upgrade items, and the cost turns red when
		/// SC cannot cover it.
		/// </summary>
		private void DisplayLevelUpButtonIfShouldDisplayLevelUpButton()
		{
			if (_catInstance.Level >= 10)
			{
				SetDisplayLevelUpButton(false);
				return;
			}
			SetDisplayLevelUpButton(true);
			CatItemData catData = _dataManager.CatsDB.GetByID(_catInstance.ItemID);
			long levelUpCost = _catManager.GetSCRequiredToUpgradeForRarityToLevel(catData.Rarity, _catInstance.Level + 1);
			_levelUpCostValue.text = levelUpCost.ToString("n0");
			_levelUpButtonCover.enabled = !_catManager.HasCatUpgradeItems(_catInstance);
			if (_inventoryManager.CanAfford(Currency.SC, levelUpCost))
			{
				_levelUpCostValue.color = ColourReference.GetColour(ColourEnum.BrownColourText);
			}
			else
			{
				_levelUpCostValue.color = ColourReference.GetColour(ColourEnum.UnaffordableRed);
			}
		}

		private void SetDisplayTopUpButton(bool active)
		{
			_topUpButtonRoot.gameObject.SetActive(active);
		}

		/// <summary>
		/// Hidden for unadopted cats (level 0 or below), maxed cats (10 or above) and players below
		/// level 3. Otherwise it needs at least two item requirements, because it reads entries 0
		/// and 1.
		/// </summary>
		private void DisplayTopUpButtonIfShouldDisplayTopUpButton()
		{
			if (_catInstance.Level <= 0 || _catInstance.Level >= 10 || !(_inventoryManager.GetPlayerLevel() >= 3f))
			{
				SetDisplayTopUpButton(false);
				return;
			}
			SetDisplayTopUpButton(true);
			List<UpgradeItemProxy> itemRequirementsToUpgradeForCatInstance = _catManager.GetItemRequirementsToUpgradeForCatInstance(_catInstance);
			CatUpgradeItemData firstItemData = _dataManager.CatUpgradeItemDB.GetByID(itemRequirementsToUpgradeForCatInstance[0].id);
			CatUpgradeItemData secondItemData = _dataManager.CatUpgradeItemDB.GetByID(itemRequirementsToUpgradeForCatInstance[1].id);
			long heldFirstItems = _inventoryManager.GetCatUpgradeItemQuantityForID(firstItemData.ID);
			long heldSecondItems = _inventoryManager.GetCatUpgradeItemQuantityForID(secondItemData.ID);
			// Missing amounts are clamped to zero so surplus of one item does not lower the cost
			// of the other. For example, needing 5 and 3 while holding 2 and 4 gives 3 and 0
			// missing, so the cost is 3 times the first item's price.
			long missingFirstItems = itemRequirementsToUpgradeForCatInstance[0].amount - heldFirstItems;
			long missingSecondItems = itemRequirementsToUpgradeForCatInstance[1].amount - heldSecondItems;
			if (missingFirstItems < 0)
			{
				missingFirstItems = 0L;
			}
			if (missingSecondItems < 0)
			{
				missingSecondItems = 0L;
			}
			long totalMissingItems = missingFirstItems + missingSecondItems;
			long firstItemsCost;
			long secondItemsCost;
			// Whether the shop lists the first item decides the price field for both items:
			// SalePrice for both or BasePrice for both.
			if (_shopManager.CheckShopContainsItem(firstItemData.ID))
			{
				firstItemsCost = missingFirstItems * firstItemData.SalePrice;
				secondItemsCost = missingSecondItems * secondItemData.SalePrice;
			}
			else
			{
				firstItemsCost = missingFirstItems * firstItemData.BasePrice;
				secondItemsCost = missingSecondItems * secondItemData.BasePrice;
			}
			long topUpCost = firstItemsCost + secondItemsCost;
			_topUpCostValue.text = topUpCost.ToString("n0");
			_topUpCostValue.color = ColourReference.GetColour(ColourEnum.BrownColourText);
			// When items are missing and affordable, the cover is on only if the cat already has
			// its upgrade items. When unaffordable, the cover is off and the cost turns red. With
			// nothing missing, the button is hidden.
			if (totalMissingItems > 0)
			{
				if (_inventoryManager.CanAfford(Currency.SC, topUpCost))
				{
					_topUpButtonCover.enabled = _catManager.HasCatUpgradeItems(_catInstance);
				}
				else
				{
					_topUpButtonCover.enabled = false;
					_topUpCostValue.color = ColourReference.GetColour(ColourEnum.UnaffordableRed);
				}
			}
			else
			{
				_topUpButtonCover.enabled = true;
				SetDisplayTopUpButton(false);
			}
		}

		public void GoToNextCat()
		{
			ChangeCat(1);
		}

		public void GoToPreviousCat()
		{
			ChangeCat(-1);
		}

		/// <summary>
		/// Cycles through all cats in display order and wraps at both ends. For example, with 4
		/// cats, index 3 plus 1 becomes 0 and index 0 minus 1 becomes 3. If the current cat is not
		/// in the list, IndexOf gives -1, so next goes to the first cat and previous wraps to the
		/// last.
		/// </summary>
		private void ChangeCat(int indexDelta)
		{
			List<CatInstance> allCats = _worldManager.GetAllCats();
			List<CatItemData> catDataList = new List<CatItemData>();
			foreach (CatInstance cat in allCats)
			{
				catDataList.Add(cat.Data as CatItemData);
			}
			List<CatItemData> sortedCatData = _catManager.SortCatsForDisplay(catDataList);
			// With a single cat there is nowhere to go, so the panel stays as it is.
			if (sortedCatData.Count != 1)
			{
				CatItemData currentCatData = _catInstance.Data as CatItemData;
				int targetIndex = sortedCatData.IndexOf(currentCatData) + indexDelta;
				if (targetIndex < 0)
				{
					targetIndex = sortedCatData.Count - 1;
				}
				else if (targetIndex > sortedCatData.Count - 1)
				{
					targetIndex = 0;
				}
				string targetItemId = sortedCatData[targetIndex].ID;
				_catInstance = _worldManager.GetCatForItemID(targetItemId);
				string[] idleAnimations = new string[7]
				{
					"Idle",
					"Sit_Bottom",
					"Sit_Knead",
					"Sit_Lick_Hand",
					"Sit_Roast",
					"Knead",
					"Sit_Idle"
				};
				// Each switch reopens the panel with one of seven idle animations picked at
				// random.
				OpenPanel(_catInstance, idleAnimations.RandomItem());
			}
		}
	}
}
