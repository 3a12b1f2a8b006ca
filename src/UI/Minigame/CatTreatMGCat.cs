/*
 * One cat in the treat minigame. Awake caches the image, the collider and two feedback children,
 * and hides the failure image. Setup must then supply a skeleton before either feedback method
 * runs; it applies the cat's skin and starts the idle loop. The feedback methods play the correct
 * or incorrect animation, then after SECOND_DELAY_BEFORE_FEEDBACK either start particles or fade
 * the failure image in and out. IsRunningFeedback is cleared when the tween sequence completes.
 */
using System.Collections.Generic;
using CatCafe.Behaviours;
using CatCafe.Enums;
using DG.Tweening;
using Helpshift;
using Runaway.Extensions;
using Spine;
using Spine.Unity;
using UnityEngine;
using UnityEngine.UI;
using AnimationState = Spine.AnimationState;

namespace CatCafe.UI.Minigame
{
    public class CatTreatMGCat : MonoBehaviour
    {
        [HideInInspector]
        public CatCafe.Instances.CatInstance Instance;
        [HideInInspector]
        public bool Satisfied;

        /// <summary>
        /// Reads only the first trait of the cat's data.
        /// </summary>
        public CatTrait DesiredTrait { get { return (Instance.Data as Data.CatItemData).Traits[0]; } }
        public string ResourceTag { get { return (Instance.Data as Data.CatItemData).ResourceTag; } }

        [HideInInspector]
        public RawImage Image;
        [HideInInspector]
        public BoxCollider2D Collider;
        [HideInInspector]
        public SkeletonAnimation CatSkeletonAnimation;
        
        private Image _unsuccessfulFeedback;
        private ParticleSystem _successfulFeedback;

        public static float SECOND_DELAY_BEFORE_FEEDBACK = 1.2f;
        /// <summary>
        /// Looping animations, one picked at random to follow a correct treat.
        /// </summary>
        private static List<string> successAnimations = new List<string>()
        {
            "Sleep_Tucked",
            "Sleep_Back",
            "Sleep_Idle",
            "Sit_Roast",
            "Sit_Lick_Hand"
        };

        [HideInInspector]
        public bool IsRunningFeedback;

        private void Awake()
        {
            Image = GetComponent<RawImage>();
            Collider = GetComponent<BoxCollider2D>();

            _unsuccessfulFeedback = transform.SearchForNamedChild<Image>("UnsuccessfulFeedback");
            _successfulFeedback = transform.SearchForNamedChild<ParticleSystem>("SuccessFeedback");

            // A zero-duration fade makes the failure image transparent at once.
            _unsuccessfulFeedback.DOFade(0, 0);
        }

        public void Setup(SkeletonAnimation skeletonAnimation)
        {
            CatSkeletonAnimation = skeletonAnimation;
            skeletonAnimation.Skeleton.SetSkin(ResourceTag);
            CatSkeletonAnimation.AnimationState.SetAnimation(0, "Minigame_Treat_Idle", true);
        }

        public void DoSuccessfulTreatFeedback()
        {
            IsRunningFeedback = true;
            
            CatSkeletonAnimation.AnimationState.SetAnimation(0, "Minigame_Treat_Correct", false);
            // Queued with no extra delay after the one-shot correct animation, and looped.
            CatSkeletonAnimation.AnimationState.AddAnimation(0, successAnimations.RandomItem(), true, 0f);
            
            Sequence sequence = DOTween.Sequence();

            // On success, IsRunningFeedback clears after just the 1.2 s delay, at the moment the
            // particles start.
            sequence.AppendInterval(SECOND_DELAY_BEFORE_FEEDBACK);

            sequence.OnComplete(() =>
            {
                _successfulFeedback.Play();
                
                IsRunningFeedback = false;
            });
        }

        public void DoUnsuccessfulTreatFeedback()
        {
            IsRunningFeedback = true;
            
            CatSkeletonAnimation.AnimationState.SetAnimation(0, "Minigame_Treat_Incorrect", false);
            CatSkeletonAnimation.AnimationState.AddAnimation(0, "Minigame_Treat_Idle", true, 0f);
            
            Sequence sequence = DOTween.Sequence();

            // Failure timeline: wait 1.2 s, fade in 0.3 s, hold 1 s, fade out 0.3 s. That is 2.8 s
            // before IsRunningFeedback clears.
            sequence.AppendInterval(SECOND_DELAY_BEFORE_FEEDBACK);
            
            sequence.Append(_unsuccessfulFeedback.DOFade(1, 0.3f));
            sequence.AppendInterval(1f);
            sequence.Append(_unsuccessfulFeedback.DOFade(0, 0.3f));
            
            sequence.OnComplete(() =>
            {
                IsRunningFeedback = false;
            });
        }
    }
}
