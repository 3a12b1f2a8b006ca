/*
 * Runs the treat minigame: three cats each want a treat matching a trait, and the player drags a
 * treat from a box and drops it on a cat. Start finds the cats, boxes, skeletons and drag image,
 * fills the cat slots from the world's cats, labels the boxes with the cats' desired traits in
 * shuffled order, and plays a slide-in intro. Update moves the drag image with the mouse while
 * DraggingTreat is true, and on left-button release HandleMouseRelease finds the cat the treat
 * overlaps, compares traits and raises OnTreatDropped. That handler records the result on the
 * active box and, after the cat's feedback delay, updates progress and checks whether three cats
 * are satisfied.
 */
using CatCafe.Data;
using CatCafe.Instances;
using CatCafe.Managers;
using DG.Tweening;
using Runaway.Extensions;
using Spine.Unity;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

namespace CatCafe.UI.Minigame
{
    public class MinigameGiveCatTreat : MinigameBase
    {
        public CatInstance ReferenceInstance;

        public CatItemData ReferenceData => ReferenceInstance.Data as CatItemData;

        private WorldManager _worldManager;
        private CatManager _catManager;
        private AudioManager _audioManager;
        private ResourceManager _resourceManager;

        private List<CatTreatMGCat> _mgCats = new List<CatTreatMGCat>();
        private List<TreatMGTreatBox> _treatBoxes = new List<TreatMGTreatBox>();
        private List<SkeletonAnimation> _catSkeletons = new List<SkeletonAnimation>();

        private UnityEngine.UI.Image _treatImage;
        private UnityEngine.RectTransform _treatsContainer;

        /// <summary>
        /// World-space offset added to the mouse point, so the dragged treat is drawn slightly
        /// above the cursor.
        /// </summary>
        public UnityEngine.Vector3 DRAGGABLE_TREAT_OFFSET = new UnityEngine.Vector3(0, 0.245f, 0);

        /// <summary>
        /// This class only ever clears DraggingTreat; it reads CurrentlyActiveTreatBox on each drop
        /// to compare that box's trait with the cat's trait.
        /// </summary>
        public bool DraggingTreat = false;
        public TreatMGTreatBox CurrentlyActiveTreatBox;

        //Number of satisfied cats required to satisfy this minigame
        private const int NUM_SATISFIED_CATS_REQUIRED_FOR_COMPLETION = 3;

        /// <summary>
        /// Raised at the end of every drag, with a null cat when the treat lands on no cat;
        /// Initialize subscribes this class's own HandleOnTreatDropped to it.
        /// </summary>
        public event OnTreatDroppedHandler OnTreatDropped;
        public delegate void OnTreatDroppedHandler(CatTreatMGCat cat, bool success);

        [Inject]
        private void Initialize(WorldManager worldManager, CatManager catManager, AudioManager audioManager, LocalizationManager localizationManager, ResourceManager resourceManager)
        {
            _worldManager = worldManager;
            _catManager = catManager;
            _audioManager = audioManager;
            _localizationManager = localizationManager;
            _resourceManager = resourceManager;

            OnTreatDropped += HandleOnTreatDropped;
        }

        private void Start()
        {
            //Localize stuffs for UI
            string titleText = _localizationManager.GetString("MINIGAME_CAT_TREAT_TITLE");
            string catName = _localizationManager.GetString(ReferenceData.Name);
            TitleText = string.Format(titleText, catName);
            SoftGuidenceText = "MINIGAME_CAT_TREAT_EXPLANATION";

            MinigameSuccessText.Add("MINIGAME_CAT_TREAT_FEEDBACK_1");
            MinigameSuccessText.Add("MINIGAME_CAT_TREAT_FEEDBACK_2");
            MinigameSuccessText.Add("MINIGAME_CAT_TREAT_FEEDBACK_3");

            var mainContainer = transform.SearchForNamedChild("MainContainer");
            var catContainer = mainContainer.SearchForNamedChild("CatContainer");
            _treatsContainer = mainContainer.SearchForNamedChild<UnityEngine.RectTransform>("TreatContainer");

            _mgCats = catContainer.GetComponentsInChildren<CatTreatMGCat>().ToList();
            _treatBoxes = _treatsContainer.GetComponentsInChildren<TreatMGTreatBox>().ToList();
            _catSkeletons = transform.SearchForNamedChild("CatSpineRoot").GetComponentsInChildren<SkeletonAnimation>().ToList();

            _treatImage = mainContainer.SearchForNamedChild<UnityEngine.UI.Image>("DraggableTreat");

            //Do setup and check for valid game
            bool validGame = DoCatInstanceSetup();
            // When the world has no cats, setup fails and the minigame completes at once, with no
            // intro.
            if (validGame)
            {
                MinigameIntroSequence();
            }
            else
            {
                CompletedTask();
            }
        }

        private void Update()
        {
            if (UnityEngine.Input.GetKeyUp(UnityEngine.KeyCode.Mouse0))
            {
                HandleMouseRelease();
            }

            // The drag image is shown only while dragging and is toggled every frame.
            _treatImage.gameObject.SetActive(DraggingTreat);

            if (DraggingTreat)
            {
                // The mouse point is converted through the base class's MainCamera, and z is
                // zeroed so the image sits at depth zero.
                var screenPos = MainCamera.ScreenToWorldPoint(UnityEngine.Input.mousePosition);
                screenPos.z = 0;
                _treatImage.transform.position = screenPos + DRAGGABLE_TREAT_OFFSET;
            }
        }

        /// <summary>
        /// Needs at least three cat slots, at least as many skeletons as slots, and no more treat
        /// boxes than slots. Slot 2 always holds the reference cat; slots 0 and 1 get cats picked
        /// from the world, preferring cats whose first trait differs from every trait picked so
        /// far. Returns false only when the world has no cats.
        /// </summary>
        private bool DoCatInstanceSetup()
        {
            //Assign default cat to position 2
            _mgCats[2].Instance = ReferenceInstance;

            //Pick cats other than reference
            var allCats = _worldManager.GetAllCats();
            if (allCats.Any() == false) return false;

            List<CatInstance> pickedInstances = new List<CatInstance>();
            List<Enums.CatTrait> pickedTraits = new List<Enums.CatTrait> { ReferenceData.Traits[0] };

            for (int i = 0; i < 2; i++)
            {
                // When one cat is left in the list, it fills the slot and is not removed, so a
                // world with a single cat puts that cat in both slots.
                if (allCats.Count == 1)
                {
                    pickedInstances.Add(allCats[0]);
                    continue;
                }

                List<CatInstance> catsWithDifferentTraits = new List<CatInstance>();
                foreach (var catInstance in allCats)
                {
                    var catData = catInstance.Data as CatItemData;
                    if (pickedTraits.Contains(catData.Traits[0]) == false)
                    {
                        catsWithDifferentTraits.Add(catInstance);
                    }
                }

                // Example: the reference cat's first trait is A and the world's cats have A, B and
                // C. The first pick comes from B or C, say B, and the second is then C. If no cat
                // with a different trait remains, any remaining cat is picked.
                var randomCat = (catsWithDifferentTraits.Any()) ? catsWithDifferentTraits.RandomItem() : allCats.RandomItem();
                pickedInstances.Add(randomCat);
                pickedTraits.Add((randomCat.Data as CatItemData).Traits[0]);
                // Removing the pick keeps it from filling both slots while more than one cat
                // remains.
                allCats.Remove(randomCat);
            }

            _mgCats[0].Instance = pickedInstances[0];
            _mgCats[1].Instance = pickedInstances[1];

            for (int i = 0; i < _mgCats.Count; i++)
            {
                _mgCats[i].Setup(_catSkeletons[i]);
            }

            //Setup treat boxes
            //Assign random traits for treat boxes based on cats
            List<TreatMGTreatBox> randomBoxes = _treatBoxes.ToList();
            // Each pass takes a random box still left in randomBoxes and gives it slot i's desired
            // trait, so each slot's trait lands on one box in shuffled screen order.
            for (int i = 0; i < _treatBoxes.Count; i++)
            {
                var box = randomBoxes.RandomItem();
                box.ProvideReferences(_resourceManager);
                box.SetCatTrait(_mgCats[i].DesiredTrait);
                randomBoxes.Remove(box);
            }

            return true;
        }

        /// <summary>
        /// Relies on three treat boxes. The local names are crossed: cat0 is slot 1 and cat1 is
        /// slot 0, and slot 2, the reference cat, does not slide in.
        /// </summary>
        private void MinigameIntroSequence()
        {
            //Start all cats running
            _mgCats[1].CatSkeletonAnimation.AnimationState.SetAnimation(0, "Run", true);
            _mgCats[0].CatSkeletonAnimation.AnimationState.SetAnimation(0, "Run", true);

            //Set up position endpoints to restore to
            RawImage cat0 = _mgCats[1].Image;
            RawImage cat1 = _mgCats[0].Image;

            var cat0EndPos = cat0.rectTransform.anchoredPosition;
            var cat1EndPos = cat1.rectTransform.anchoredPosition;
            var treatBox0EndPos = _treatBoxes[0].TreatContainer.rectTransform.anchoredPosition;
            var treatBox1EndPos = _treatBoxes[1].TreatContainer.rectTransform.anchoredPosition;
            var treatBox2EndPos = _treatBoxes[2].TreatContainer.rectTransform.anchoredPosition;

            Sequence seq = DOTween.Sequence();
            // Zero-length tweens jump the two cats 400 units to either side and move the boxes 305
            // units sideways or 200 units down before the slide back begins.
            seq.Append(cat0.rectTransform.DOAnchorPosX(-400, 0));
            seq.Join(cat1.rectTransform.DOAnchorPosX(400, 0));
            seq.Join(_treatBoxes[0].TreatContainer.rectTransform.DOAnchorPosX(-305, 0).SetEase(Ease.InOutSine));
            seq.Join(_treatBoxes[1].TreatContainer.rectTransform.DOAnchorPosY(-200, 0).SetEase(Ease.InOutSine));
            seq.Join(_treatBoxes[2].TreatContainer.rectTransform.DOAnchorPosX(305, 0).SetEase(Ease.InOutSine));

            seq.AppendInterval(0.15f);

            //Reset cats to original pos
            seq.Append(cat0.rectTransform.DOAnchorPos(cat0EndPos, 1).SetEase(Ease.InOutSine));
            seq.Join(cat1.rectTransform.DOAnchorPos(cat1EndPos, 1).SetEase(Ease.InOutSine));
            seq.AppendCallback(() =>
            {
                _mgCats[1].CatSkeletonAnimation.AnimationState.SetAnimation(0, "Minigame_Treat_Idle", true);
                _mgCats[0].CatSkeletonAnimation.AnimationState.SetAnimation(0, "Minigame_Treat_Idle", true);
            });

            //Reset treat boxes to original pos
            seq.AppendInterval(0.3f);
            // Join inserts at the start of the last appended item, so the boxes start sliding back
            // when the 0.3s interval begins, right after the idle callback, rather than after the
            // interval ends.
            seq.Join(_treatBoxes[0].TreatContainer.rectTransform.DOAnchorPos(treatBox0EndPos, 0.5f).SetEase(Ease.InSine));
            seq.Join(_treatBoxes[1].TreatContainer.rectTransform.DOAnchorPos(treatBox1EndPos, 0.5f).SetEase(Ease.InSine));
            seq.Join(_treatBoxes[2].TreatContainer.rectTransform.DOAnchorPos(treatBox2EndPos, 0.5f).SetEase(Ease.InSine));
        }

        private void SetPlayerInputAllowed(bool allowed)
        {
        }
        
        public void CompletedTask()
        {
            _audioManager.PlaySFX(Enums.AudioEvent.CatNoise);
            ExitMinigame();
        }

        public  void CheckForWin()
        {
            // Runs only after a successful drop and needs exactly three satisfied cats.
            if (GetNumSatisfiedCats() == NUM_SATISFIED_CATS_REQUIRED_FOR_COMPLETION) 
            {
                //WIN!
                CompletedTask();
            }
        }

        public void HandleOnTreatDropped(CatTreatMGCat cat, bool success)
        {
            // Records the result on the box the treat came from, including false when the treat
            // landed on no cat.
            CurrentlyActiveTreatBox.TreatGivenSuccessfully = success;

            if (cat != null)
            {
                //Only update progress after feedback has been played
                var sequence = DOTween.Sequence();
                // Waiting for the cat's feedback delay keeps the progress value and any exit from
                // changing before the feedback is shown.
                sequence.AppendInterval(CatTreatMGCat.SECOND_DELAY_BEFORE_FEEDBACK);
                sequence.OnComplete(() =>
                {
                    UpdateProgress();
                    if (success) CheckForWin();
                });
            }
        }

        public void HandleMouseRelease()
        {
            if (DraggingTreat == false) return;

            DraggingTreat = false;

            //Check if we should give the treat to a cat on mouse release
            CatTreatMGCat overlapCat = null;
            bool givenSuccessfully = false;

            ContactFilter2D filter = new ContactFilter2D();

            //Check proximity to all cats
            foreach (var overlapTestCat in _mgCats)
            {
                // A fresh 128-slot buffer per cat; OverlapCollider fills it from the start and
                // leaves the remaining slots null, which is why entries are null-checked.
                Collider2D[] results = new Collider2D[128];
                overlapTestCat.Collider.OverlapCollider(filter.NoFilter(), results);
                // The break leaves only the inner loop, so when the treat overlaps several cats,
                // the last of them in _mgCats is kept.
                for (int i = 0; i < results.Length; i++)
                {
                    if (results[i] != null && results[i].tag == "DraggableCatTreat")
                    {
                        overlapCat = overlapTestCat;
                        break;
                    }
                }
            }

            //If we have a cat, and it's not doing feedback
            if (overlapCat != null && overlapCat.IsRunningFeedback == false && overlapCat.Satisfied == false)
            {
                //Attempt to give the cat treat, with feedback for success
                bool success = TryGiveTreatToCat(overlapCat);
                if (success)
                {
                    // Satisfied is set before the feedback plays, so the check above ignores
                    // further drops on this cat; givenSuccessfully carries true into the event.
                    overlapCat.Satisfied = givenSuccessfully = true;
                    overlapCat.DoSuccessfulTreatFeedback();
                }
                else
                {
                    overlapCat.DoUnsuccessfulTreatFeedback();
                }
            }

            //Let all listeners respond to the event
            OnTreatDropped(overlapCat, givenSuccessfully);
        }

        private bool TryGiveTreatToCat(CatTreatMGCat cat)
        {
            // A match needs the dragged box's trait to equal the cat's desired trait;
            // CurrentlyActiveTreatBox must be set before any drop.
            return CurrentlyActiveTreatBox.BoxTrait == cat.DesiredTrait;
        }

        private void UpdateProgress()
        {
            // Example: two satisfied cats give 2 / 3.0 ≈ 0.67; the float cast stops integer
            // division from rounding this down to 0.
            CurrentProgress = GetNumSatisfiedCats() / (float)NUM_SATISFIED_CATS_REQUIRED_FOR_COMPLETION;
        }

        private int GetNumSatisfiedCats()
        {
            return _mgCats.Where(i => i.Satisfied).Count();
        }

        public class Factory : Factory<MinigameGiveCatTreat>
        {
            /// <summary>
            /// Sets ReferenceInstance before Start, which reads it for the title text and for slot
            /// 2.
            /// </summary>
            public MinigameGiveCatTreat Create(CatInstance instance)
            {
                var minigame = base.Create();
                minigame.ReferenceInstance = instance;
                return minigame;
            }
        }
    }
}
