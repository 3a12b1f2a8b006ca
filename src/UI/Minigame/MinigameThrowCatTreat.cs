/*
 * Runs a catch-the-treat minigame: the player throws a treat from a platform, and the cat must
 * catch it three times after moving to a random spot in its window. Zenject injects the managers,
 * Awake finds the cat skeleton and particles, and Start builds the platform, hooks the treat's
 * caught, thrown and failed events, and calls Setup. Each catch adds progress and plays feedback,
 * then either finishes the game or calls Setup again for another round. Six failed throws in a row
 * end it as a failure. Every frame, Update picks the cat's idle or look-up animation, watches for
 * treats that drop past the cat and moves the treat's shadow.
 */
using CatCafe.Data;
using CatCafe.Enums;
using CatCafe.Instances;
using CatCafe.Interfaces;
using CatCafe.Managers;
using DG.Tweening;
using Runaway.Extensions;
using Spine.Unity;
using UnityEngine;
using Zenject;

namespace CatCafe.UI.Minigame
{
    public class MinigameThrowCatTreat : MinigameBase
    {
        /// <summary>
        /// Set in Start to this object's grandparent, and the treat platform is parented to it.
        /// </summary>
        public Transform MinigameControllerTransform;
        /// <summary>
        /// Supplies the skeleton skin in Start; the Factory assigns it right after creation, before
        /// Start runs.
        /// </summary>
        public CatInstance ReferenceCat;

        SkeletonAnimation _catSkeleton;
        /// <summary>
        /// Found under CatWindow at Cat/CatchTreatFeedback in Awake, hidden in Start, and shown
        /// again only in DoCatchFeedback.
        /// </summary>
        ParticleSystem _catchTreatFeedbackParticles;

        ThrowableTreatPlatform.Factory _treatPlatformFactory;
        /// <summary>
        /// Created in Start; the ThrowableCatTreat property reads through it, so that property
        /// needs Start to have run.
        /// </summary>
        ThrowableTreatPlatform _treatPlatform;
        public ThrowableCatTreat ThrowableCatTreat
        {
            get { return _treatPlatform.ThrowableTreat; }
        }

        RectTransform _catWindowRect;
        public Transform CatWindow;
        /// <summary>
        /// Shadow under the treat, repositioned and resized each frame by ShadowFollowTreat.
        /// </summary>
        public RectTransform TreatShadow;

        AudioManager _audioManager;
        WorldManager _worldManager;
        ResourceManager _resourceManager;

        /// <summary>
        /// Incremented once per catch; DoCatchFeedback ends the game when it equals
        /// CATCHES_REQUIRED_FOR_COMPLETION.
        /// </summary>
        public int CatchesCompleted;
        /// <summary>
        /// Reset to zero by each catch, so only failures in a row count towards
        /// MAX_CONSECUTIVE_FAILED_CATCHES.
        /// </summary>
        public int ConsecutiveCatchesFailed;
        /// <summary>
        /// Once true, Update no longer switches the cat between its idle and look-up animations.
        /// </summary>
        public bool TaskCompleted = false;
        /// <summary>
        /// Set true when the first Setup tween completes and not cleared again in this class, so
        /// Update's animation switching stays enabled for later rounds.
        /// </summary>
        bool _completedInitialSetup = false;

        /// <summary>
        /// The shadow's anchored position captured in Start, used as its resting height and as its
        /// reset point.
        /// </summary>
        Vector2 _treatShadowDefaultPos;
        Vector2 _catchTreatParticlesDefaultPos;

        /// <summary>
        /// Added to the treat's anchored y, placing the shadow 80 units below it while the treat is
        /// above the shadow's default height.
        /// </summary>
        const float TREAT_SHADOW_Y_OFFSET = -80f;

        public const int CATCHES_REQUIRED_FOR_COMPLETION = 3;
        public const int MAX_CONSECUTIVE_FAILED_CATCHES = 6;

        /// <summary>
        /// Used two ways in ShadowFollowTreat: as a world-space height above the cat window, and
        /// converted to screen pixels through MainCamera.
        /// </summary>
        const float TREAT_SHADOW_MAX_EXCESS_HEIGHT = 0.45f;

        // Position boundaries to allow cat movement to particular areas
        Vector2 minCatPos = new Vector2(-75f, -31f);
        Vector2 maxCatPos = new Vector2(75f, -110f);

        /// <summary>
        /// Called by Zenject; _localizationManager, TitleText and the success text list come from
        /// the base class. The title is localised at once, while the explanation and feedback
        /// entries are stored as keys.
        /// </summary>
        [Inject]
        void Initialize(AudioManager audioManager, WorldManager worldManager, ResourceManager resourceManager, ThrowableTreatPlatform.Factory throwableTreatPlatformFactory)
        {
            // dependancy injection
            _audioManager = audioManager;
            _worldManager = worldManager;
            _resourceManager = resourceManager;

            _treatPlatformFactory = throwableTreatPlatformFactory;

            // set up UI elements
            TitleText = _localizationManager.GetString("MINIGAME_THROW_CAT_TREAT_TITLE");
            SoftGuidenceText = "MINIGAME_THROW_CAT_TREAT_EXPLANATION";

            //add feedback copy
            MinigameSuccessText.Add("MINIGAME_THROW_CAT_TREAT_FEEDBACK_1");
            MinigameSuccessText.Add("MINIGAME_THROW_CAT_TREAT_FEEDBACK_2");
            MinigameSuccessText.Add("MINIGAME_THROW_CAT_TREAT_FEEDBACK_3");
        }

        /// <summary>
        /// Caches child components; the particles' resting local position is saved so Update can
        /// mirror it on x.
        /// </summary>
        void Awake()
        {
            _catSkeleton = GetComponentInChildren<SkeletonAnimation>();
            _catchTreatFeedbackParticles = CatWindow.transform.SearchForNamedChild<ParticleSystem>("Cat/CatchTreatFeedback", false);
            _catchTreatParticlesDefaultPos = _catchTreatFeedbackParticles.transform.localPosition;
        }

        /// <summary>
        /// Needs ReferenceCat set and the injected factory present, and ends with Setup, which
        /// starts the first round.
        /// </summary>
        void Start()
        {
            _catchTreatFeedbackParticles.gameObject.SetActive(false);

            MinigameControllerTransform = transform.parent.parent;

            // ReferenceCat.Data is cast to CatItemData, and its ResourceTag names the skin to
            // apply.
            _catSkeleton.Skeleton.SetSkin((ReferenceCat.Data as CatItemData).ResourceTag);

            // Set up throw platform
            _treatPlatform = _treatPlatformFactory.Create();
            _treatPlatform.transform.SetParent(MinigameControllerTransform);

            string worldFloorID = _worldManager.GetCustomisationID(FurnitureType.WorldFloor);
            // The platform background uses the sprite of the world's current floor customisation.
            _treatPlatform.PlatformBG.sprite = _resourceManager.GetSpriteFromFurnitureID(worldFloorID);

            _treatShadowDefaultPos = TreatShadow.anchoredPosition;
            _catWindowRect = CatWindow.GetComponent<RectTransform>();

            // The treat's events drive the game: a catch calls HandleTreatCaught, a throw switches
            // the cat's animation, and a failed throw counts towards failure.
            ThrowableCatTreat.OnCaughtByCat += HandleTreatCaught;
            ThrowableCatTreat.OnTreatThrown += HandleTreatThrown;
            ThrowableCatTreat.OnThrowFailed += FailedThrow;

            Setup();
        }

        public override void BeginMinigame()
        {
            base.BeginMinigame();
        }

        void Update()
        {
            if (ThrowableCatTreat == null)
            {
                return;
            }

            // Cat animations 
            // Default
            if (ThrowableCatTreat.TreatActive && _completedInitialSetup && !TaskCompleted && !ThrowableCatTreat.InFlight)
            {
                // Look up
                if (ThrowableCatTreat.IsDragging && _catSkeleton.AnimationName != "Level_Up")
                {
                    // Set only when the current name differs, so the looping animation is not
                    // restarted every frame.
                    _catSkeleton.AnimationState.SetAnimation(0, "Level_Up", true);
                }
                // Sit idle
                else if (!ThrowableCatTreat.IsDragging && _catSkeleton.AnimationName != "Sit_Idle")
                {
                    _catSkeleton.AnimationState.SetAnimation(0, "Sit_Idle", true);
                }
            }

            // If the treat has fallen under the height of the cat
            if (ThrowableCatTreat.InFlight && ThrowableCatTreat.IsFalling &&
                ThrowableCatTreat.transform.position.y < CatWindow.transform.position.y &&
                ThrowableCatTreat.TreatActive && ThrowableCatTreat.IsTreatOverFloor())
            {
                // The treat is falling, is below the cat window, is still active and is over the
                // floor, so the throw has missed.
                ThrowableCatTreat.RunFailedThrowFeedback();
            }

            // Position the treat's shadow
            ShadowFollowTreat();

            // Flip the particle position if needed
            float particleXPos = _catSkeleton.Skeleton.FlipX ? -_catchTreatParticlesDefaultPos.x : _catchTreatParticlesDefaultPos.x;
            // When the skeleton is flipped, the saved x is negated (a default x of 20 becomes
            // -20), so the burst stays on the side the cat faces.
            _catchTreatFeedbackParticles.transform.localPosition = new Vector2(particleXPos, _catchTreatParticlesDefaultPos.y);
        }

        /// <summary>
        /// Ends the game as a success. The celebration plays once and then falls back to a looping
        /// Sit_Idle, and the platform is removed before the base exit runs with true.
        /// </summary>
        public void CompletedTask()
        {
            TaskCompleted = true;
            ThrowableCatTreat.gameObject.SetActive(false);

            // Play a special animation when the cat has completed this challenge
            _catSkeleton.AnimationState.SetAnimation(0, "Level_Up_6", false);
            _catSkeleton.AnimationState.AddAnimation(0, "Sit_Idle", true, 0);

            _treatPlatform.DestroyPlatform();

            base.ExitMinigame(true);
        }

        /// <summary>
        /// Ends the game as a failure: hides the treat, removes the platform and exits with false.
        /// </summary>
        public void FailedTask()
        {
            ThrowableCatTreat.gameObject.SetActive(false);

            _treatPlatform.DestroyPlatform();

            base.ExitMinigame(false);
        }

        /// <summary>
        /// Loops while the treat flies; Update leaves the animation alone until InFlight clears.
        /// </summary>
        public void HandleTreatThrown()
        {
            _catSkeleton.AnimationState.SetAnimation(0, "Level_Up2", true);
        }

        /// <summary>
        /// Starts a round by picking a random spot, with x between -75 and 75 and y between -31 and
        /// -110. The cat runs there over 0.5 s, and then the treat is reset at the cat window's
        /// anchored height.
        /// </summary>
        public void Setup()
        {
            float randX = Random.Range(minCatPos.x, maxCatPos.x);
            float randY = Random.Range(minCatPos.y, maxCatPos.y);
            Vector2 randPos = new Vector2(randX, randY);

            _catSkeleton.AnimationState.SetAnimation(0, "Run", true);
            // Compares the local target with CatWindow's local x, so the cat faces where it runs.
            _catSkeleton.Skeleton.FlipX = randPos.x >= CatWindow.localPosition.x;

            ResetShadow();

            // Animate towards the next position
            Sequence setupSequence = DOTween.Sequence();
            setupSequence.Append(CatWindow.transform.DOLocalMove(randPos, 0.5f));
            setupSequence.OnComplete(delegate ()
            {
                // The treat is only reset, and idle switching enabled, once the cat has arrived.
                ThrowableCatTreat.Reset(_catWindowRect.anchoredPosition.y);
                _completedInitialSetup = true;
            });
        }

        /// <summary>
        /// Handler for the treat's failed throw; the sixth failure in a row calls FailedTask and
        /// ends the game.
        /// </summary>
        public void FailedThrow()
        {
            ConsecutiveCatchesFailed++;

            ResetShadow();

            if (ConsecutiveCatchesFailed >= MAX_CONSECUTIVE_FAILED_CATCHES)
            {
                FailedTask();
                return;
            }
        }

        /// <summary>
        /// Re-shows the shadow and puts it back at the value saved in Start.
        /// </summary>
        void ResetShadow()
        {
            TreatShadow.gameObject.SetActive(true);
            TreatShadow.position = _treatShadowDefaultPos;
        }

        /// <summary>
        /// Plays the catch feedback, then after 1.2 s plus 0.3 s (1.5 s in all) either completes
        /// the game or starts the next round.
        /// </summary>
        public void DoCatchFeedback()
        {
            ThrowableCatTreat.gameObject.SetActive(false);
            TreatShadow.gameObject.SetActive(false);

            _audioManager.PlaySFX(AudioEvent.MinigameCorrectAction);
            _audioManager.PlaySFX(AudioEvent.CatNoise);

            _catSkeleton.AnimationState.SetAnimation(0, "Minigame_Treat_Correct", false);
            _catSkeleton.AnimationState.AddAnimation(0, "Sit_Idle", true, 0.0f);

            Sequence feedbackSequence = DOTween.Sequence();
            feedbackSequence.AppendCallback(delegate ()
            {
                // Enabled just before playing because Start hid the particles' GameObject.
                _catchTreatFeedbackParticles.gameObject.SetActive(true);
                _catchTreatFeedbackParticles.Play();
            });
            feedbackSequence.AppendInterval(1.2f);
            feedbackSequence.AppendInterval(0.3f);
            feedbackSequence.OnComplete(delegate ()
            {
                // Equality is enough because CatchesCompleted rises by one per catch and the game
                // ends once it reaches three.
                if (CatchesCompleted == CATCHES_REQUIRED_FOR_COMPLETION)
                {
                    CompletedTask();
                }
                else
                {
                    Setup();
                }
            });
        }

        public void HandleTreatCaught()
        {
            CatchesCompleted++;
            ConsecutiveCatchesFailed = 0;

            StopAllCoroutines();

            // Float division gives fractional progress, so 2 catches give 2/3 ≈ 0.67, where
            // integer division would give 0.
            CurrentProgress = CatchesCompleted / (float)CATCHES_REQUIRED_FOR_COMPLETION;
            // Records when progress last changed, using the base class's time manager.
            _timeSinceLastProgress = _timeManager.GetTime();

            DoCatchFeedback();
        }

        public void ResetGame()
        {
            // Resets the treat with a height of 0, not the cat window's height that Setup uses.
            ThrowableCatTreat.Reset(0);
        }

        /// <summary>
        /// Places the shadow under the treat: x tracks the treat in world space, y depends on
        /// whether the treat is falling, and the size matches the treat's rect size.
        /// </summary>
        void ShadowFollowTreat()
        {
            // Shown only while the treat object is active and its image is enabled.
            TreatShadow.gameObject.SetActive(ThrowableCatTreat.TreatImage.enabled && ThrowableCatTreat.gameObject.activeSelf);

            // Animate the shadow
            if (ThrowableCatTreat.gameObject.activeSelf)
            {
                float newTreatSize = ThrowableCatTreat.CurrentRectSize;
                float newTreatYPos = ThrowableCatTreat.RectTransform.anchoredPosition.y;
                float newTreatXPos = ThrowableCatTreat.transform.position.x;

                // Follow the treat horizontally
                TreatShadow.transform.position = new Vector2(newTreatXPos, TreatShadow.transform.position.y);

                Vector2 newShadowPos;

                // Align it to the cat if not in play or is falling
                if ((ThrowableCatTreat.IsFalling && ThrowableCatTreat.InFlight) || ThrowableCatTreat.TreatActive == false)
                {
                    // While the treat falls or is inactive, the shadow sits at the cat window's
                    // anchored y plus the screen-space y of world point (0, 0.45). Mathf.Min keeps
                    // it from rising above the treat.
                    float newShadowYPos = (_catWindowRect.anchoredPosition.y + MainCamera.WorldToScreenPoint(new Vector2(0f, TREAT_SHADOW_MAX_EXCESS_HEIGHT)).y);
                    newShadowYPos = Mathf.Min(newTreatYPos, newShadowYPos);

                    newShadowPos = new Vector2(TreatShadow.anchoredPosition.x, newShadowYPos);
                }
                else
                {
                    // Otherwise the shadow trails 80 below a treat that is above the default
                    // height: treat y 300 with default 100 gives 220, and a treat at y 50 leaves
                    // it at 100.
                    float newShadowYPos = (newTreatYPos > _treatShadowDefaultPos.y) ? newTreatYPos + TREAT_SHADOW_Y_OFFSET : _treatShadowDefaultPos.y;

                    newShadowPos = new Vector2(TreatShadow.anchoredPosition.x, newShadowYPos);
                }
                TreatShadow.anchoredPosition = newShadowPos;

                // Ensure the shadow doesn't go beyond a certain height so it doesn't cover the cat
                if (TreatShadow.transform.position.y > _catWindowRect.transform.position.y + TREAT_SHADOW_MAX_EXCESS_HEIGHT)
                {
                    // Caps the shadow at 0.45 world units above the cat window so it does not
                    // cover the cat.
                    TreatShadow.transform.position = new Vector2(TreatShadow.transform.position.x, _catWindowRect.transform.position.y + TREAT_SHADOW_MAX_EXCESS_HEIGHT);
                }

                // A zero-duration tween, so the square size applies straight away.
                TreatShadow.DOSizeDelta(new Vector2(newTreatSize, newTreatSize), 0.0f);
            }
        }

        /// <summary>
        /// Quadratic ease-in, start + (end - start) * value²; for example start 0, end 10 and value
        /// 0.5 give 2.5.
        /// </summary>
        public static float EaseInQuad(float start, float end, float value)
        {
            end -= start;
            return end * value * value + start;
        }

        /// <summary>
        /// Hides the base Factory so callers can pass the cat; ReferenceCat is assigned before
        /// Start reads it.
        /// </summary>
        public new class Factory : Factory<MinigameThrowCatTreat>
        {
            public MinigameThrowCatTreat Create(CatInstance referenceCat)
            {
                MinigameThrowCatTreat newMinigameInstance = Create();

                newMinigameInstance.ReferenceCat = referenceCat;

                return newMinigameInstance;
            }
        }
    }
}
