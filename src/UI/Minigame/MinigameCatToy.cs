/*
 * Runs the cat petting minigame. A rub style is picked at random in Start, and that choice selects
 * the idle, rubbing and success animations the dummy cat plays. StartPatting and StopPatting
 * switch the dummy cat between its rubbing and idle loops. AddProgress fills a slider whose fill
 * fraction becomes CurrentProgress, and when the slider is full, CompletedTask sets GameOver,
 * plays the success loop and a cat sound, then exits and sends an analytics event. The nested
 * Factory sets ReferenceCat right after creation, and this must happen before Start reads it.
 */
using CatCafe.Data;
using CatCafe.Enums;
using CatCafe.Instances;
using CatCafe.Managers;
using DG.Tweening;
using Runaway.Extensions;
using Spine.Unity;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Zenject;
using Random = UnityEngine.Random;

namespace CatCafe.UI.Minigame
{
    public class MinigameCatToy : MinigameBase
    {
        public enum CatBrushType
        {
            NeckRub,
            BellyRub,
            HeadRub
        }

        public CatItemData CatData;
        public CatInstance ReferenceCat;
        public bool GameOver = false;

        private CatBrushType _brushType;

        /// <summary>
        /// Idle loop for each rub type, played at start and whenever patting stops; every enum
        /// value has an entry, so a lookup by _brushType cannot miss.
        /// </summary>
        private readonly Dictionary<CatBrushType, string> _preAnimations = new Dictionary<CatBrushType, string>()
        {
            { CatBrushType.BellyRub , "Sit_Idle"},
            { CatBrushType.NeckRub , "Idle"},
            { CatBrushType.HeadRub , "Idle"}
        };

        /// <summary>
        /// Rubbing loops for each type; StartPatting picks one at random, but each list holds a
        /// single name, so the pick is fixed.
        /// </summary>
        private readonly Dictionary<CatBrushType, List<string>> _rubAnimations = new Dictionary<CatBrushType, List<string>>()
        {
            { CatBrushType.BellyRub , new List<string>{ "Knead"}},
            { CatBrushType.NeckRub , new List<string>{ "Pers_Playful", }},
            { CatBrushType.HeadRub , new List<string>{ "Pair_Succes", }}
        };

        private readonly Dictionary<CatBrushType, string> _successAnimations = new Dictionary<CatBrushType, string>()
        {
            { CatBrushType.BellyRub , "Knead"},
            { CatBrushType.NeckRub , "Pair_Succes"},
            { CatBrushType.HeadRub , "Pair_Succes"}
        };

        private DataManager _dataManager;
        private AudioManager _audioManager;

        private Slider cleanlinessSlider;

        private SkeletonAnimation _dummyCat;
        private CatToyBehaviour _catToy;

        /// <summary>
        /// Zenject calls this when it injects, before Start runs; the slider search also includes
        /// inactive children, and the skeleton stays disabled until WaitToShowCat enables it.
        /// </summary>
        [Inject]
        private void Initialize(DataManager dataManager, AudioManager audioManager)
        {
            _dataManager = dataManager;
            _audioManager = audioManager;

            cleanlinessSlider = GetComponentInChildren<Slider>(true);
            cleanlinessSlider.value = 0;

            _dummyCat = transform.SearchForNamedChild<SkeletonAnimation>("DummyCat");
            _dummyCat.enabled = false;

            _catToy = transform.SearchForNamedChild<CatToyBehaviour>("CatToyBehaviour");
        }

        private void Start()
        {
            CatData = ReferenceCat.Data as CatItemData;

            //Localize stuffs for UI
            string titleText = _localizationManager.GetString("MINIGAME_CAT_TITLE");
            string catName = _localizationManager.GetString(CatData.Name);
            TitleText = string.Format(titleText, catName);

            //Set cat brush to random type
            _brushType = (new List<CatBrushType> { CatBrushType.BellyRub, CatBrushType.NeckRub, CatBrushType.HeadRub }).RandomItem();

            // Spine reads the default mix when SetAnimation creates the track entry, so setting it
            // to zero for this one call starts the idle with no blend, and restoring it leaves
            // later transitions as they were.
            var originalDefaultMix = _dummyCat.AnimationState.Data.DefaultMix;
            _dummyCat.AnimationState.Data.DefaultMix = 0;
            _dummyCat.AnimationState.SetAnimation(0, _preAnimations[_brushType], true);
            _dummyCat.AnimationState.Data.DefaultMix = originalDefaultMix;

            _dummyCat.Skeleton.SetSkin(CatData.ResourceTag);

            StartCoroutine(WaitToShowCat());

            SoftGuidenceText = "MINIGAME_CAT_EXPLANATION";

            MinigameSuccessText.Add("MINIGAME_CAT_FEEDBACK_1");
            MinigameSuccessText.Add("MINIGAME_CAT_FEEDBACK_2");
            MinigameSuccessText.Add("MINIGAME_CAT_FEEDBACK_3");
        }

        public override void BeginMinigame()
        {
            base.BeginMinigame();
            // Passes the start on to the child MinigameCatToyMGCat, which is looked up on every
            // call rather than cached.
            gameObject.GetComponentInChildren<MinigameCatToyMGCat>().BeginMinigame();
        }

        private IEnumerator WaitToShowCat()
        {
            yield return new WaitForSeconds(.15f);
            _dummyCat.enabled = true;
        }

        public void CompletedTask()
        {
            GameOver = true;
            // Slowing the whole animation state to 0.85 also slows everything played on this
            // skeleton afterwards, not just the success loop.
            _dummyCat.AnimationState.TimeScale = .85f;
            _dummyCat.AnimationState.SetAnimation(0, _successAnimations[_brushType], true);

            _audioManager.PlaySFX(Enums.AudioEvent.CatNoise);
            ExitMinigame();
        }

        public override void ExitMinigame(bool giveReward = true)
        {
            var analyticsEventParameters = new Dictionary<string, string>();
            analyticsEventParameters.Add("MinigameType", MinigameType.CatToy.ToString());
            _statsManager.SendEvent(TrackedEvent.Minigame, analyticsEventParameters);
            // The dummy cat is kept for 3.9s so the success animation plays while the minigame
            // closes. The giveReward argument is passed on to the base.
            Destroy(_dummyCat.gameObject, 3.9f);

            base.ExitMinigame(giveReward);
        }

        public void AddProgress(float amount)
        {
            // After the win, further rubbing is ignored, so CompletedTask cannot fire a second
            // time.
            if (GameOver) return;

            // Unity's Slider clamps value to its range, so the sum stops at maxValue; with
            // maxValue 1, four calls of 0.25 give 0.25, 0.5, 0.75 and 1, and the last call passes
            // CheckForWin.
            cleanlinessSlider.value += amount;
            CurrentProgress = cleanlinessSlider.value / cleanlinessSlider.maxValue;
            CheckForWin();
        }

        public void CheckForWin()
        {
            if (cleanlinessSlider.value >= cleanlinessSlider.maxValue)
            {
                CompletedTask();
            }
        }

        public void StartPatting()
        {
            _audioManager.PlaySFX(Enums.AudioEvent.Grooming);
            _dummyCat.AnimationState.SetAnimation(0, _rubAnimations[_brushType].RandomItem(), true);
            // Resets the base class's progress timestamp each time patting starts or stops.
            _timeSinceLastProgress = _timeManager.GetTime();
        }

        public void StopPatting()
        {
            var originalDefaultMix = _dummyCat.AnimationState.Data.DefaultMix;
            // A 0.1s blend applies to this one SetAnimation call only, easing the cat back into
            // its idle loop before the previous default is restored.
            _dummyCat.AnimationState.Data.DefaultMix = 0.1f;
            _dummyCat.AnimationState.SetAnimation(0, _preAnimations[_brushType], true);
            _dummyCat.AnimationState.Data.DefaultMix = originalDefaultMix;
            _timeSinceLastProgress = _timeManager.GetTime();
        }

        public class Factory : Factory<MinigameCatToy>
        {
            /// <summary>
            /// base.Create builds and injects the minigame; ReferenceCat is set before Start reads
            /// it.
            /// </summary>
            public MinigameCatToy Create(CatInstance referenceCat)
            {
                var minigame = base.Create();
                minigame.ReferenceCat = referenceCat;
                return minigame;
            }
        }
    }
}
