/*
 * Shows one cat's card in the cat inventory in one of three states: a locked placeholder built
 * from data alone, a level-zero instance hidden behind a curtain as an adoption candidate, or a
 * levelled cat with its trait, level, badge and upgrade requirement bars. The nested factory sets
 * ItemInstance and CatItemData right after creation, before Unity calls Start. Start then finds
 * child objects by name, builds the display and subscribes to the cat manager's upgrade event.
 * RefreshCard and that event rebuild the same card in place, and the SoftGuidance coroutine pulses
 * a promotion or adoption highlight through EaseGuidance. A stored low-graphics preference picks
 * between a static portrait sprite and a live Spine cat drawn by a child camera into a render
 * texture.
 */
using System.Collections;
using System.Collections.Generic;
using CatCafe.Data;
using CatCafe.Instances;
using CatCafe.Localization;
using CatCafe.Managers;
using Runaway.Extensions;
using Spine.Unity;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

namespace CatCafe.UI.CatInventory
{
    public class CatInventoryCards : MonoBehaviour
    {
        /// <summary>
        /// Zenject factory that hands out cards with their data already assigned, so
        /// SetupCardFields in Start sees that data.
        /// </summary>
        public class Factory : Factory<CatInventoryCards>
        {
            [Inject]
            public void Initialise()
            {
            }

            /// <summary>
            /// Creates a card for an owned cat; the cast throws if itemInstance is neither null nor
            /// a CatInstance.
            /// </summary>
            public CatInventoryCards Create(ItemInstance itemInstance, CatItemData itemData)
            {
                CatInventoryCards cardsInstance = base.Create();
                cardsInstance.ItemInstance = (CatInstance)itemInstance;
                cardsInstance.CatItemData = itemData;
                return cardsInstance;
            }

            public CatInventoryCards Create(CatItemData data)
            {
                CatInventoryCards cardsInstance = base.Create();
                // A null instance sends SetupCardFields down the locked-card path, which shows the
                // unlock level and a black silhouette.
                cardsInstance.ItemInstance = null;
                cardsInstance.CatItemData = data;
                return cardsInstance;
            }
        }

        /// <summary>
        /// Called by Zenject on injection; every manager stored here is read later in setup, in
        /// guidance or in the upgrade-event handler.
        /// </summary>
        [Inject]
        public void Initialise(DataManager dataManager, CatManager catManager, ResourceManager resourceManager, WorldManager worldManager, StartOfGameManager startOfGameManager)
        {
            _dataManager = dataManager;
            _catManager = catManager;
            _resourceManager = resourceManager;
            _worldManager = worldManager;
            _startOfGameManager = startOfGameManager;
        }

        /// <summary>
        /// FindReferences must run first because SetupCardFields and everything after it use the
        /// cached children.
        /// </summary>
        private void Start()
        {
            FindReferences();
            SetupCardFields();
            // Removed again in OnDestroy so the manager does not call into a destroyed card.
            _catManager.OnCatUpgradeStatusChanged += RefreshCard;
        }

        /// <summary>
        /// Looks up child objects by name path once and caches them. Later lookups search inside
        /// earlier results, such as the trait backing inside TraitAndLevelHolder and the match bars
        /// inside ReqRoot, so the order of these lines matters.
        /// </summary>
        private void FindReferences()
        {
            _backgroundOutline = transform.SearchForNamedChild<Image>("BackgroundOutline");
            _requirementsPanel = transform.SearchForNamedChild("ReqRoot");

            // Level Up RequirementController Panel
            _requirementsContents = transform.SearchForNamedChild("ReqRoot/Content");
            _reqBGArtHolder = _requirementsPanel.SearchForNamedChild("BGArtHolder").gameObject;

            _staticPreviewSprite = transform.SearchForNamedChild<Image>("CatPreviewSprite");

            _skeletonAnimation = transform.SearchForNamedChild<SkeletonAnimation>("Spine GameObject (Cat)");
            _traitAndLevelHolder = transform.SearchForNamedChild<Transform>("TraitAndLevelHolder");
            _traitBG = _traitAndLevelHolder.SearchForNamedChild<Image>("TraitBacking");
            _traits = _traitBG.transform.SearchForNamedChild<Image>("Traits/Trait1");

            _levelBG = _traitAndLevelHolder.SearchForNamedChild<Image>("LevelBacking");
            _levelText = _levelBG.transform.SearchForNamedChild<Text>("LevelStar/Value");


            _nameText = transform.SearchForNamedChild<Text>("Name");
            _localizedName = _nameText.GetComponent<LocalizedText>();

            _curtain = transform.SearchForNamedChild<SkeletonGraphic>("Curtain");

            _lockedHolder = transform.SearchForNamedChild("LockedHolder").gameObject;
            _unlockedAtText = _lockedHolder.transform.SearchForNamedChild<Text>("Contents/UnlockedAtText");
            _localizedUnlockText = _unlockedAtText.GetComponent<LocalizedText>();

            _camera = transform.SearchForNamedChild<Camera>("Camera");
            _rawImage = transform.SearchForNamedChild<RawImage>("RawImage");
            _softGuidance = transform.SearchForNamedChild("SoftGuidance").gameObject;
            _promotionGuidance = transform.SearchForNamedChild<Image>("PromotionGuidance");
            _adoptionGuidance = transform.SearchForNamedChild<Image>("AdoptionGuidance");
            _adoptText = transform.SearchForNamedChild<Text>("AdoptText", true);
            _badgeHolder = transform.SearchForNamedChild("BadgeHolder").gameObject;

            // Match Panel
            _matchHolder = _requirementsPanel.SearchForNamedChild("MatchHolder");
            _match1 = _matchHolder.SearchForNamedChild<Image>("Match1");
            _match2 = _matchHolder.SearchForNamedChild<Image>("Match2");
            _match3 = _matchHolder.SearchForNamedChild<Image>("Match3");
        }

        private void SetupCardFields()
        {
            // Placeholder shown until a levelled cat's localized name replaces it in
            // InstancedSetup; locked and level-zero cards keep it.
            _nameText.text = "? ? ?";
            if (ItemInstance == null)
            {
                _unlockedAtText.gameObject.SetActive(true);
                _lockedHolder.SetActive(true);


                _localizedUnlockText.SetKeyAndUpdate("LEVEL");
                // Appends the unlock level after the localized LEVEL string; with LevelUnlocked 5
                // the text becomes that string followed by " 5".
                _unlockedAtText.text = _unlockedAtText.text + " " + CatItemData.LevelUnlocked;

                _startOfGameManager.SetCatInventoryCardsSoftGuidance(false);
                
                // Locked cards have no instance to animate, so the render texture, camera and
                // Spine cat are all hidden.
                _rawImage.gameObject.SetActive(false);
                _camera.gameObject.SetActive(false);
                _skeletonAnimation.gameObject.SetActive(false);
            }
            else
            {
                _lockedHolder.SetActive(false);
                _unlockedAtText.gameObject.SetActive(false);
            }

            // Resets elements that an earlier setup of this reused card may have turned on;
            // InstancedSetup turns the trait parts back on for levelled cats.
            _traitBG.gameObject.SetActive(false);
            _traits.gameObject.SetActive(false);
            _badgeHolder.SetActive(false);
            _softGuidance.SetActive(false);

            // Stops every hint under the guidance root, including any started for earlier data
            // shown on this card.
            foreach (var guidance in _softGuidance.GetComponentsInChildren<SoftGuidanceHint>())
            {
                guidance.Stop();
            }

            // Hidden by default; SetupLevelRequirements shows it again for cats up to level 9.
            SetLevelUpRequirementsPanelActive(false);

            if (ItemInstance != null)
            {
                InstancedSetup();
            }
            else
            {
                // PlayerPrefs.GetInt returns 0 for a missing key, so only a stored value of 1
                // selects low graphics.
                bool isLowGraphics = PlayerPrefs.GetInt("LowGraphicsMode") == 1;
                if (isLowGraphics)
                {
                    _staticPreviewSprite.color = Color.black;
                }
                else
                {
                    _rawImage.color = Color.black;
                }
                // Locked cards show the curtain in its Stage_1_Idle pose; level-zero instances use
                // Stage_2_Idle instead.
                _curtain.gameObject.SetActive(true);
                _curtain.AnimationState.SetAnimation(0, "Stage_1_Idle", false);
            }
        }

        /// <summary>
        /// Matches the signature of the cat manager's upgrade-status event. The flag is ignored and
        /// the card is rebuilt from its current data, with an item that is not a CatInstance
        /// treated as none.
        /// </summary>
        public void RefreshCard(bool catsAvailableForUpgrade)
        {
            RefreshCard(CatItemData, ItemInstance as CatInstance);
        }

        /// <summary>
        /// Have the cards refreshed to display a new item and instance
        /// </summary>
        public void RefreshCard(CatItemData catData, CatInstance instance = null)
        {
            // Activating first lets the activeInHierarchy check below pass when the parents are
            // active.
            gameObject.SetActive(true);
            
            // disable the animated guidance while refreshing
            _softGuidance.SetActive(false);
            _promotionGuidance.enabled = false;
            _adoptionGuidance.enabled = false;

            // So we don't have a 1 frame cycle in softguidance being on toggled off and on
            foreach (SoftGuidanceHint guidance in _softGuidance.GetComponentsInChildren<SoftGuidanceHint>())
            {
                guidance.Stop();
            }

            // Replaces the card's data before SetupCardFields rebuilds every element from it.
            CatItemData = catData;
            ItemInstance = instance;
            SetupCardFields();

            // Start the guidance lerps
            // Don't start if not currently in heirarchy. WILL LOG WARNINGS IF NO FIX
            if (gameObject.activeInHierarchy)
            {
                StartCoroutine(SoftGuidance());
            }
        }

        /// <summary>
        /// Stops any running pulse and hides both highlights. It then lights the promotion
        /// highlight for an upgradable cat above level 0, or the adoption highlight for an
        /// upgradable level-zero cat. It polls once per frame until the chosen image's GameObject
        /// is active in the hierarchy, then stores the EaseGuidance routine so the next run can
        /// stop it.
        /// </summary>
        private IEnumerator SoftGuidance()
        {
            if (_promotionGuidanceRoutine != null)
            {
                StopCoroutine(_promotionGuidanceRoutine);
            }
            if (_adoptionGuidanceRoutine != null)
            {
                StopCoroutine(_adoptionGuidanceRoutine);
            }
            _adoptionGuidance.enabled = false;
            _promotionGuidance.enabled = false;
            if (ItemInstance != null)
            {
                if ((ItemInstance as CatInstance).Level != 0)
                {
                    if (_catManager.CatCanBeUpgraded(ItemInstance as CatInstance))
                    {
                        _promotionGuidance.enabled = true;
                        while (!_promotionGuidance.gameObject.activeInHierarchy)
                        {
                            yield return null;
                        }
                        _promotionGuidanceRoutine = StartCoroutine(EaseGuidance(_promotionGuidance));
                    }
                }
                // Adoption
                else
                {
                    if (_catManager.CatCanBeUpgraded(ItemInstance as CatInstance))
                    {
                        _adoptionGuidance.enabled = true;

                        while (!_adoptionGuidance.gameObject.activeInHierarchy)
                        {
                            yield return null;
                        }

                        _adoptionGuidanceRoutine = StartCoroutine(EaseGuidance(_adoptionGuidance));
                    }
                }
            }
        }

        /// <summary>
        /// Fills the three match bars: up to two item requirements and the heart requirement, each
        /// mapped into its own slice of the image's fill range. The loop runs from the last
        /// requirement down, so index 1 drives the second bar and every other index drives the
        /// first. With three requirements, index 2 is written to the first bar and then overwritten
        /// by index 0.
        /// </summary>
        private void RefreshBarRequirements()
        {
            _reqBGArtHolder.SetActive(false);
            _matchHolder.gameObject.SetActive(true);

            CatInstance instance = ItemInstance as CatInstance;
            // Looked up only for its rarity, which together with the cat's level gives the heart
            // requirement below.
            CatItemData data = _dataManager.CatsDB.GetByID(instance.ItemID);

            List<UpgradeItemProxy> requirementsLeft = _catManager.GetItemRequirementsToUpgradeForCatInstance(instance);

            for (int i = requirementsLeft.Count - 1; i >= 0; i--)
            {
                string itemID = requirementsLeft[i].id;
                long itemAmount = _worldManager.GetInventory().GetItemAmount(itemID);
                long itemReq = requirementsLeft[i].amount;

                if (i == 1)
                {
                    _match2.color = itemAmount >= itemReq ? ColourReference.GetColour(ColourEnum.CompleteBar) : ColourReference.GetColour(ColourEnum.IncompleteBar);

                    float fillAmount = (float)itemAmount / (float)itemReq;
                    // Maps the second bar into 0.36 to 0.64; owning 3 of 6 gives a ratio of 0.5,
                    // so 0.36 + 0.14 = 0.50. Unity clamps fillAmount to 0 to 1.
                    fillAmount = 0.36f + (fillAmount * 0.28f);

                    _match2.fillAmount = fillAmount;
                }

                else
                {
                    _match1.color = itemAmount >= itemReq ? ColourReference.GetColour(ColourEnum.CompleteBar) : ColourReference.GetColour(ColourEnum.IncompleteBar);

                    float fillAmount = (float)itemAmount / (float)itemReq;
                    // The first bar covers 0 to 0.31; owning 3 of 6 gives 0.155.
                    fillAmount *= 0.31f; // max fill amount

                    _match1.fillAmount = fillAmount;
                }
            }

            long hearts = instance._heartsForLevel;
            long heartReq = _catManager.GetHeartRequirementsToUpgradeForRarityAndLevel(data.Rarity, instance.Level);

            float heartFill = (float)hearts / (float)heartReq;
            // The heart bar covers 0.68 to 1; 25 of 100 hearts gives 0.68 + 0.08 = 0.76, and any
            // surplus is clamped at 1.
            heartFill = 0.68f + (heartFill * 0.32f);

            _match3.fillAmount = heartFill;

            if (hearts >= heartReq)
            {
                _match3.color = ColourReference.GetColour(ColourEnum.HeartPink);
            }
            else
            {
                _match3.color = ColourReference.GetColour(ColourEnum.IncompleteBar);
            }
        }

        /// <summary>
        /// Shows the requirement panel and clears old requirement objects. It then fills the bars
        /// for levels up to 9, or hides the panel again from level 10 on.
        /// </summary>
        private void SetupLevelRequirements(CatInstance catInstance)
        {
            // Always set panel active as we want to show the lock and level
            if (!_requirementsPanel.gameObject.activeSelf)
            {
                SetLevelUpRequirementsPanelActive(true);
            }

            RemoveLevelUpRequirements();

            if (catInstance.Level <= 9)
            {
                RefreshBarRequirements();
            }
            else
            {
                SetLevelUpRequirementsPanelActive(false);
            }
        }

        /// <summary>
        /// GetComponentsInChildren includes this object and only active children. Destroy takes
        /// effect at the end of the frame, so the objects still exist until then.
        /// </summary>
        private void RemoveLevelUpRequirements()
        {
            _reqList.Clear();

            // Get all level up requirements from this panel and destroy them all within children and self
            var reqs = GetComponentsInChildren<CatLevelUpRequirement>();
            foreach (CatLevelUpRequirement requirement in reqs)
            {
                Destroy(requirement.gameObject);
            }
        }

        private void SetLevelUpRequirementsPanelActive(bool active)
        {
            _requirementsPanel.gameObject.SetActive(active);
        }

        /// <summary>
        /// Builds the card for an owned cat. It picks static sprite or live Spine rendering from
        /// the graphics preference and colours the outline by rarity. It then shows either the full
        /// levelled card or the curtained level-zero card and starts the guidance pulse.
        /// </summary>
        private void InstancedSetup()
        {
            CatInstance catInstance = (CatInstance)ItemInstance;

            _unlockedAtText.gameObject.SetActive(false);
            _lockedHolder.SetActive(false);
            bool isLowGraphics = PlayerPrefs.GetInt("LowGraphicsMode") == 1;

            if (isLowGraphics)
            {
                _staticPreviewSprite.gameObject.SetActive(true);
                _rawImage.gameObject.SetActive(false);
                _camera.gameObject.SetActive(false);
                _skeletonAnimation.gameObject.SetActive(false);

                // The portrait loads asynchronously; its callback sets the colour, sprite and
                // scale.
                SetCatPreviewSprite(catInstance);
            }
            else
            {
                _staticPreviewSprite.gameObject.SetActive(false);
                _rawImage.gameObject.SetActive(true);
                _camera.gameObject.SetActive(true);
                _skeletonAnimation.gameObject.SetActive(true);
                SetCatSkin(catInstance);
                // The child camera renders the Spine cat into the render texture that the RawImage
                // shows.
                SetCameraRenderTexture();
            }

            Color catBackgroundColor = ColourReference.GetColourFromItemRarity(CatItemData.Rarity);
            _backgroundOutline.color = catBackgroundColor;

            // Cards whose instance has no ItemID keep only the display mode and outline set above.
            if (catInstance.ItemID != "")
            {
                if (catInstance.Level != 0)
                {
                    _adoptText.gameObject.SetActive(false);
                    SetupLevelRequirements(catInstance);
                    // Only the first trait is shown, so CatItemData.Traits needs at least one
                    // entry.
                    _resourceManager.GetSpriteFromCatTraitIntoImage(CatItemData.Traits[0], _traits);
                    _localizedName.SetKeyAndUpdate(CatItemData.Name);

                    _curtain.gameObject.SetActive(false);
                    _traitAndLevelHolder.gameObject.SetActive(true);

                    _requirementsContents.gameObject.SetActive(true);
                    _lockedHolder.SetActive(false);
                    _unlockedAtText.gameObject.SetActive(false);

                    if (isLowGraphics)
                    {
                        _staticPreviewSprite.gameObject.SetActive(true);
                        _rawImage.gameObject.SetActive(false);
                        _camera.gameObject.SetActive(false);
                        _skeletonAnimation.gameObject.SetActive(false);
                    }
                    else
                    {
                        _staticPreviewSprite.gameObject.SetActive(false);
                        _rawImage.gameObject.SetActive(true);
                        _camera.gameObject.SetActive(true);
                        _skeletonAnimation.gameObject.SetActive(true);

                        // Resets the tint, since the locked or level-zero path of an earlier setup
                        // on this card may have set it to black.
                        _rawImage.color = Color.white;
                    }

                    _traitBG.gameObject.SetActive(true);
                    _traits.gameObject.SetActive(true);
                    _levelText.text = catInstance.Level.ToString();

                    // Only a cat at exactly level 10 shows the badge; SetupLevelRequirements hides
                    // the requirement bars at that level.
                    if (catInstance.Level == 10)
                    {
                        _badgeHolder.SetActive(true);
                    }
                    else
                    {
                        _badgeHolder.SetActive(false);
                    }
                }
                else
                {
                    // The panel stays visible for the level-zero look, but its match bars and
                    // contents are hidden.
                    _requirementsPanel.gameObject.SetActive(true);

                    _matchHolder.gameObject.SetActive(false);
                    _requirementsContents.gameObject.SetActive(false);

                    _adoptText.gameObject.SetActive(false);
                    _reqBGArtHolder.gameObject.SetActive(false);
                    _traitAndLevelHolder.gameObject.SetActive(false);

                    if (isLowGraphics)
                    {
                        _staticPreviewSprite.color = Color.black;
                    }
                    else
                    {
                        _rawImage.color = Color.black;
                    }

                    _curtain.gameObject.SetActive(true);
                    _curtain.AnimationState.SetAnimation(0, "Stage_2_Idle", false);
                }

                _lockedHolder.SetActive(false);
                _unlockedAtText.gameObject.SetActive(false);

                // Starting a coroutine on an inactive object fails, so the pulse starts only when
                // the card is in an active hierarchy; RefreshCard also checks this before starting
                // its own run.
                if (gameObject.activeInHierarchy)
                {
                    StartCoroutine(SoftGuidance());
                }
            }
        }

        /// <summary>
        /// Pulses the image's alpha between 0.4 and 0.9 forever at 0.4 per second, reading the
        /// colour back each frame so changes to the other channels are kept. One leg takes about
        /// 0.5 / 0.4 = 1.25 seconds, so a full cycle is about 2.5 seconds. Only StopCoroutine in
        /// SoftGuidance, or disabling or destroying the card, ends it.
        /// </summary>
        private IEnumerator EaseGuidance(Image guidanceImage)
        {
            // Start at 40% alpha
            Color guidanceColour = guidanceImage.color;
            guidanceColour.a = 0.4f;
            guidanceImage.color = guidanceColour;

            bool fadingIn = true;
            float speed = 0.4f;

            while (true)
            {
                guidanceColour = guidanceImage.color;

                if (fadingIn)
                {
                    guidanceColour.a += Time.deltaTime * speed;
                    guidanceImage.color = guidanceColour;

                    if (guidanceColour.a >= 0.9f)
                    {
                        fadingIn = false;
                    }
                }
                else
                {
                    guidanceColour.a -= Time.deltaTime * speed;
                    guidanceImage.color = guidanceColour;

                    if (guidanceColour.a <= 0.4f)
                    {
                        fadingIn = true;
                    }
                }
                yield return null;
            }
        }

        /// <summary>
        /// rt is a field of this card, so the texture is created on the first live-rendering setup
        /// and the early return skips creation on later refreshes; it is released in OnDestroy.
        /// </summary>
        private void SetCameraRenderTexture()
        {
            // RenderTexture should be set only once
            // then have as many cats as possible use the same render texture
            if (rt != null)
            {
                return;
            }
            else
            {
                // 256 by 256 pixels, with a 16-bit depth buffer and 8 bits per ARGB channel.
                rt = new RenderTexture(256, 256, 16, RenderTextureFormat.ARGB32);
                rt.Create();

                _camera.targetTexture = rt;
                _rawImage.texture = rt;
            }
        }

        /// <summary>
        /// Sets the cat preview sprite for low graphics mode
        /// </summary>
        /// <param name="instance"></param>
        private void SetCatPreviewSprite(CatInstance instance)
        {
            // The portrait is looked up through the instance's ItemID in the cats database. The
            // null check uses Unity's overloaded equality, so a callback that arrives after the
            // card is destroyed does nothing. Level-zero cats are tinted black and others shown in
            // full colour, at 0.55 of native size.
            _resourceManager.GetCatPortraitAsync(_dataManager.CatsDB.GetByID(instance.ItemID).ResourceTag, (Sprite sprite) =>
            {
                if (_staticPreviewSprite != null)
                {
                    _staticPreviewSprite.color = (instance.Level == 0) ? Color.black : Color.white;
                    _staticPreviewSprite.sprite = sprite;
                    _staticPreviewSprite.SetNativeSize();
                    _staticPreviewSprite.transform.localScale = new Vector3(0.55f, 0.55f, 1f);
                }
            });
        }

        /// <summary>
        /// Releasing frees the render texture's GPU memory; the texture exists only if live
        /// rendering was used.
        /// </summary>
        private void OnDestroy()
        {
            _catManager.OnCatUpgradeStatusChanged -= RefreshCard;

            if (rt != null)
            {
                rt.Release();
            }
        }

        /// <summary>
        /// Applies the skin named by CatItemData.ResourceTag and starts a random looping idle
        /// animation. The animation gets a random speed of 0.7 to 1.3 and a random start time
        /// within the clip, so cards shown together do not move in step. Random.Range with ints
        /// excludes the upper bound, so the index is 0 to 6.
        /// </summary>
        private void SetCatSkin(CatInstance instance)
        {
            string catSkin = CatItemData.ResourceTag;
            _skeletonAnimation.Skeleton.SetSkin(catSkin);

            Spine.AnimationState animState = _skeletonAnimation.AnimationState;

            string[] animations = new string[]
            {
                "Idle",
                "Sit_Bottom",
                "Sit_Knead",
                "Sit_Lick_Hand",
                "Sit_Roast",
                "Knead",
                "Sit_Idle"
            };
            string animation = animations[Random.Range(0, animations.Length)];

            animState.SetAnimation(0, animation, true);
            animState.TimeScale = Random.Range(0.7f, 1.3f);
            // Clears any bone pose left from the previous skin or animation before the new track
            // time is applied.
            _skeletonAnimation.skeleton.SetBonesToSetupPose();

            _skeletonAnimation.state.GetCurrent(0).TrackTime = Random.Range(0f, _skeletonAnimation.Skeleton.Data.FindAnimation(animation).Duration);
            // Updating by zero seconds applies the chosen pose at once instead of on the next
            // frame.
            _skeletonAnimation.Update(0);
        }

        private Image _traits;
        private Text _nameText;
        [HideInInspector]
        public SkeletonAnimation _skeletonAnimation;

        private LocalizedText _localizedName;
        private RawImage _rawImage;
        private SkeletonGraphic _curtain;
        private Image _backgroundOutline;
        private Transform _traitAndLevelHolder;
        private Image _traitBG;
        private Image _levelBG;
        private Text _levelText;
        private Text _unlockedAtText;
        private LocalizedText _localizedUnlockText;


        private Camera _camera;
        private GameObject _softGuidance;
        private GameObject _lockedHolder;

        private Transform _requirementsPanel;
        private Transform _requirementsContents;

        private Image _promotionGuidance;
        private Image _adoptionGuidance;
        private Text _adoptText;

        private Transform _matchHolder;
        private Image _match1;
        private Image _match2;
        private Image _match3;

        private GameObject _reqBGArtHolder;
        private GameObject _badgeHolder;
        private Image _staticPreviewSprite;

        /// <summary>
        /// Required item and required hearts
        /// </summary>        
        private List<CatLevelUpRequirement> _reqList = new List<CatLevelUpRequirement>();
        
        /// <summary>
        /// Handles of the running pulse routines, kept so SoftGuidance can stop them before
        /// starting new ones.
        /// </summary>
        private Coroutine _promotionGuidanceRoutine = null;
        private Coroutine _adoptionGuidanceRoutine = null;
        /// <summary>
        /// Set by the factory or RefreshCard; null marks a locked card, and any other value must be
        /// a CatInstance.
        /// </summary>
        public ItemInstance ItemInstance;
        public CatItemData CatItemData;
        private DataManager _dataManager;
        private CatManager _catManager;
        private ResourceManager _resourceManager;
        private WorldManager _worldManager;
        private StartOfGameManager _startOfGameManager;

        /// <summary>
        /// Render texture shared by this card's child camera and RawImage; null until live
        /// rendering is first set up.
        /// </summary>
        private RenderTexture rt;
    }
}
