/*
 * Runs a cat-grooming minigame. The factory attaches the cat being groomed. Initialize finds the
 * progress slider and a hidden Spine skeleton. Start picks one of three rub styles at random,
 * loops that style's pre-rub animation on the skeleton in the cat's skin, and shows it after a
 * short delay. StartPatting and StopPatting switch between the rub and pre-rub loops and reset the
 * base class's last-progress time. addCleanliness fills the slider and calls CheckForWin; a full
 * slider leads to CompletedTask, which plays the success loop and exits with a reward.
 */
using CatCafe.Data;
using CatCafe.Enums;
using CatCafe.Instances;
using CatCafe.Managers;
using Runaway.Extensions;
using Spine.Unity;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

namespace CatCafe.UI.Minigame
{
    public class MinigameBrushCat : MinigameBase
    {
        public class Factory : Zenject.Factory<MinigameBrushCat>
        {
            public MinigameBrushCat Create(CatInstance referenceCat)
            {
                // Injection into the new instance happens inside base.Create, before ReferenceCat
                // is set here; Start reads ReferenceCat later, when Unity first updates the
                // object.
                MinigameBrushCat gameObject = base.Create();
                gameObject.ReferenceCat = referenceCat;
                return gameObject;
            }
        }

        [Inject]
        private void Initialize(DataManager dataManager, AudioManager audioManager)
        {
            _dataManager = dataManager;
            _audioManager = audioManager;
            // The true argument also searches inactive children; the first Slider found becomes
            // the cleanliness bar and starts empty.
            cleanlinessSlider = GetComponentInChildren<Slider>(true);
            cleanlinessSlider.value = 0;
            _dummyCat = this.transform.SearchForNamedChild<SkeletonAnimation>("DummyCat");
            // The skeleton stays disabled until WaitToShowCat enables it 0.15 seconds after Start.
            _dummyCat.enabled = false;
        }

        public CatItemData CatData;
        public CatInstance ReferenceCat;
        public bool GameOver = false;
        private CatBrushType _brushType;
        private DataManager _dataManager;
        private AudioManager _audioManager;
        private Slider cleanlinessSlider;
        private SkeletonAnimation _dummyCat;

        private void Start()
        {
            // The as cast yields null when the cat's data is not CatItemData, and CatData.Name on
            // the next lines would then throw.
            CatData = ReferenceCat.Data as CatItemData;
            string s1 = _localizationManager.GetString("MINIGAME_CAT_TITLE");
            string s2 = _localizationManager.GetString(CatData.Name);
            TitleText = string.Format(s1, s2);
            

            // All three enum values are in this list, so each of the three animation dictionaries
            // below must hold a key for every one of them.
            _brushType = new List<CatBrushType> { CatBrushType.BellyRub, CatBrushType.NeckRub, CatBrushType.HeadRub }.RandomItem();
            var oldMix = _dummyCat.AnimationState.Data.DefaultMix;
            // A zero mix makes the first pre-rub loop show at once instead of blending in. Spine
            // takes the mix duration when SetAnimation queues the entry, so restoring the old
            // value afterwards only affects later changes.
            _dummyCat.AnimationState.Data.DefaultMix = 0.0f;
            _dummyCat.AnimationState.SetAnimation(0, _preAnimations[_brushType], true);
            _dummyCat.AnimationState.Data.DefaultMix = oldMix;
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
            // Forwards the start to the first MinigameBrushCatMGCat found among the children; it
            // happens after the base start.
            base.gameObject.GetComponentInChildren<MinigameBrushCatMGCat>().BeginMinigame();
        }

        IEnumerator WaitToShowCat()
        {
            yield return new WaitForSeconds(0.15f);
            _dummyCat.enabled = true;
        }

        public enum CatBrushType
        {
            NeckRub,
            BellyRub,
            HeadRub
        }

        /// <summary>
        /// HeadRub has no dedicated pre-rub clip and loops Idle_Sad while the cat waits.
        /// </summary>
        private Dictionary<CatBrushType, string> _preAnimations = new Dictionary<CatBrushType, string>
        {
            { CatBrushType.BellyRub, "Minigame_Belly_Rub_Pre" },
            { CatBrushType.NeckRub, "Minigame_Neck_Rub_Pre" },
            { CatBrushType.HeadRub, "Idle_Sad"}
        };

        /// <summary>
        /// HeadRub lists five brush clips, and StartPatting picks one at random on each call; the
        /// other styles always play their single clip.
        /// </summary>
        private Dictionary<CatBrushType, List<string>> _rubAnimations = new Dictionary<CatBrushType, List<string>>
        {
            { CatBrushType.BellyRub, new List<string>{ "Minigame_Belly_Rub"} },
            { CatBrushType.NeckRub, new List<string>{ "Minigame_Neck_Rub" } },
            { CatBrushType.HeadRub, new List<string>{ "Minigame_Brush", "Minigame_Brush_2", "Minigame_Brush_3", "Minigame_Brush_4", "Minigame_Brush_5" } }
        };

        private Dictionary<CatBrushType, string> _successAnimations = new Dictionary<CatBrushType, string>
        {
            { CatBrushType.BellyRub, "Minigame_Belly_Rub_Post" },
            { CatBrushType.NeckRub, "Minigame_Neck_Rub_Post" },
            { CatBrushType.HeadRub, "Sit_Knead"}
        };

        public void CompletedTask()
        {
            GameOver = true;
            // TimeScale is set on the whole animation state, so the success loop below also plays
            // at 0.85 speed.
            _dummyCat.AnimationState.TimeScale = 0.85f; //Set cat speed to slow down
            _dummyCat.AnimationState.SetAnimation(0, _successAnimations[_brushType], true);
            _audioManager.PlaySFX(AudioEvent.CatNoise);
            // A reward is always given here; ExitMinigame passes its argument on to the base.
            ExitMinigame(true);
        }

        public override void ExitMinigame(bool giveReward = true)
        {
            Dictionary<string, string> mgStats = new Dictionary<string, string>();
            mgStats.Add("MinigameType", MinigameType.Brush.ToString());
            _statsManager.SendEvent(TrackedEvent.Minigame, mgStats);
            // The base exit runs immediately, while the skeleton object is destroyed 3.9 seconds
            // later.
            Destroy(this._dummyCat.gameObject, 3.9f);
            base.ExitMinigame(giveReward);
        }


        /// <summary>
        /// Unity's Slider clamps its value to maxValue. For example, with a max of 1, a value of
        /// 0.9 plus 0.3 becomes 1, progress becomes 1.0 and the win check fires.
        /// </summary>
        public void addCleanliness(float amount)
        {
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
            _audioManager.PlaySFX(AudioEvent.Grooming);
            _dummyCat.AnimationState.SetAnimation(0, _rubAnimations[_brushType].RandomItem(), true);
            // Records the time of this touch as progress, both when a rub starts and when it
            // stops.
            _timeSinceLastProgress = _timeManager.GetTime();
        }

        public void StopPatting()
        {
            var oldMix = _dummyCat.AnimationState.Data.DefaultMix;
            // A 0.1 second blend eases the rub back into the pre-rub loop; the previous default
            // mix is restored right after queuing.
            _dummyCat.AnimationState.Data.DefaultMix = 0.1f;
            _dummyCat.AnimationState.SetAnimation(0, _preAnimations[_brushType], true);
            _dummyCat.AnimationState.Data.DefaultMix = oldMix;
            _timeSinceLastProgress = _timeManager.GetTime();
        }
    }
}
