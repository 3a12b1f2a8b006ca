/*
 * A trait-labelled box the player taps to pick a treat in the give-treat minigame. A tap sets the
 * manager's DraggingTreat flag, makes this box the active one, and slides the box down while
 * darkening it. Every box subscribes to the manager's OnTreatDropped in Start, so each box that
 * has not yet succeeded reacts to every drop. A miss, or a drop on a cat that is already
 * satisfied, restores the box at once. Otherwise the box blocks taps until the feedback delay ends
 * and then restores itself.
 */
using CatCafe.Behaviours;
using CatCafe.Enums;
using CatCafe.Managers;
using DG.Tweening;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Zenject;

namespace CatCafe.UI.Minigame
{
    /// <summary>
    /// The different boxes the player can drag into the minigame
    /// </summary>
    public class TreatMGTreatBox : InteractableBehaviour
    {
        public CatTrait BoxTrait;
        public MinigameGiveCatTreat Manager;

        RectTransform _rectTransform;
        public Image TreatContainer;
        public Image TraitImage;
        public Image BackingImage;
        public Image BoxImage;

        public bool TreatGivenSuccessfully;
        bool _runningFeedback;

        /// <summary>
        /// This field is set by injection or by ProvideReferences, and SetCatTrait reads it.
        /// </summary>
        [Inject] private ResourceManager _resourceManager;

        private void Awake()
        {
            _rectTransform = GetComponent<RectTransform>();
        }

        private void Start()
        {
            base.Start();
            Manager.OnTreatDropped += HandleTreatDropped;
        }

        public void ProvideReferences(ResourceManager resourceManager)
        {
            _resourceManager = resourceManager;
        }

        public override void OnTapStart(PointerEventData data)
        {
            // Taps are ignored once this box has succeeded and while its drop feedback is still
            // running.
            if (!TreatGivenSuccessfully && !_runningFeedback)
            {
                Manager.DraggingTreat = true;
                Manager.CurrentlyActiveTreatBox = this;
                ShiftDown();
            }


        }

        public void ShiftDown()
        {
            // Slides to anchored y -50 over 0.3 s and tints the box grey. ShiftUp slides back to 0
            // and restores white. The trait image stays brown either way.
            _rectTransform.DOAnchorPosY(-50, 0.3f).SetEase(Ease.InOutSine);

            Color darkColour = new Color(0.35f, 0.35f, 0.35f);
            Color brownColourText = ColourReference.GetColour(ColourEnum.BrownColourText);
            float time = 0.3f;

            TraitImage.DOColor(brownColourText, time);
            BackingImage.DOColor(darkColour, time);
            BoxImage.DOColor(darkColour, time);
        }

        public void ShiftUp()
        {
            _rectTransform.DOAnchorPosY(0, 0.3f).SetEase(Ease.InOutSine);

            Color lightColour = Color.white;
            Color brownColourText = ColourReference.GetColour(ColourEnum.BrownColourText);
            float time = 0.3f;

            TraitImage.DOColor(brownColourText, time);
            BackingImage.DOColor(lightColour, time);
            BoxImage.DOColor(lightColour, time);
        }

        public void HandleTreatDropped(CatTreatMGCat cat, bool success)
        {
            if (!TreatGivenSuccessfully)
            {
                // A null cat means the drop missed every cat, so the box restores at once, as it
                // does for an already satisfied cat.
                if (cat == null || (cat != null && cat.Satisfied))
                {
                    ShiftUp();
                    return;
                }

                _runningFeedback = true;

                Sequence feedbackSequence = DOTween.Sequence();

                // Waits the cat's feedback delay before the box can be tapped again and slides
                // back up.
                feedbackSequence.AppendInterval(CatTreatMGCat.SECOND_DELAY_BEFORE_FEEDBACK).OnComplete(() => {
                    _runningFeedback = false;
                    ShiftUp();
                });
            }      
        }

        public void SetCatTrait(CatTrait trait)
        {
            BoxTrait = trait;
            // Needs _resourceManager to have been set first, by injection or through
            // ProvideReferences.
            TraitImage.sprite = _resourceManager.GetSpriteFromCatTrait(trait);
        }
    }
}
