/*
 * Runs a chest minigame in which compartments are opened one at a time for rewards. Start draws a
 * random data set and gives each compartment a distinct reward slot and diagram position. It then
 * hooks the container's video and close buttons and pops the lid off after a second. Each opening
 * reported through OnCompartmentOpened counts up, brings the lid back and dims the reward;
 * depending on the count it also shows the close button, a hint and a video button priced from the
 * data, and the fourth opening closes the game. A video press raises CanOpenCompartment and lifts
 * the lid again.
 */
using CatCafe.Data;
using CatCafe.Managers;
using DG.Tweening;
using Runaway.Extensions;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Zenject;
using CatCafe.Enums;

namespace CatCafe.UI.Minigame
{
    public class MinigameOpenCompartments : MinigameBase
    {
        public class Factory : Factory<MinigameOpenCompartments>
        {
            private DataManager _dataManager;

            [Zenject.Inject]
            public void Initialise(DataManager dataManager)
            {
                _dataManager = dataManager;
            }

            public MinigameOpenCompartments Create()
            {
                MinigameOpenCompartments newMinigame = base.Create();
                return newMinigame;
            }
        }

        /// <summary>
        /// Openings currently allowed; it starts at 1 and rises with each video press or
        /// AllowAnotherOpening call.
        /// </summary>
        public int CanOpenCompartment = 1;
        
        public delegate void CompartmentOpened(int index);
        public CompartmentOpened OnCompartmentOpened;
      
        private MGCompartment[] _compartments;

        private DataManager _dataManager;
        private StatisticsManager _statisticsManager;

        public MinigameContainer MGContainer;

        private ParticleSystem _ps;
        private GameObject Lid;
        private Vector3 _lidStartingPos;
        private bool _lidMoved = false;
        private Sequence currentSequence;

        private int _compartmentsOpened = 0;
        private CompartmentMGData _compartmentData;
  
        [Zenject.Inject]
        public void Initialise(DataManager dataManager, StatisticsManager statisticsManager)
        {
            _dataManager = dataManager;
            _statisticsManager = statisticsManager;

            // Subscribed at injection, so the handler is in place before Start sets up the
            // compartments.
            OnCompartmentOpened += OnCompartmentOpenedHandler;
            _compartments = transform.GetComponentsInChildren<MGCompartment>();
            
            Lid = transform.SearchForNamedChild("ChestHolder/Lid").gameObject;
            // The lid's resting position is the anchor for every offset MoveLid applies.
            _lidStartingPos = Lid.transform.localPosition;
            _ps = transform.SearchForNamedChild<ParticleSystem>("ChestHolder/DustParticles");

            // Formatted with an empty argument list, so the title text takes no values.
            TitleText = string.Format(_localizationManager.GetString("MINIGAME_COMPARTMENT_TITLE"), new string[] { } );
            SoftGuidenceText = "MINIGAME_COMPARTMENT_EXPLANATION_1";
        }

        private void Start()
        {
            _compartmentData = _dataManager.CompartmentMinigameDataDB.GetRandomItem();

            int index = 0;
            // Each deck holds four indexes, and each draw removes its card, so up to four
            // compartments get distinct reward slots and diagram positions.
            List<int> rewardsDeck = new List<int> { 0, 1, 2, 3 };
            List<int> diagramOrderDeck = new List<int> { 0, 1, 2, 3 };
            foreach (var item in _compartments)
            {
                int randomRewardCard = rewardsDeck.RandomItem();
                rewardsDeck.Remove(randomRewardCard);
                int randomDiagramOrderCard = diagramOrderDeck.RandomItem();
                diagramOrderDeck.Remove(randomDiagramOrderCard);
                // Special is compared with the slot plus one, so it is 1-based. For example,
                // Special 3 marks the compartment given Rewards[2].
                item.SetupCompartment(_compartmentData.Rewards[randomRewardCard], this, randomRewardCard, index, randomDiagramOrderCard, randomRewardCard + 1 == _compartmentData.Special);
                index += 1;
            }

            // These subscriptions are removed in OnDestroy.
            MGContainer.OnVideoButtonPressed += OnVideoButtonPressedHandler;
            MGContainer.OnCloseButtonPressed += OnCloseButtonPressedHandler;
            MGContainer.SetupExtraUIRewards(_compartments);
            MGContainer.ShowExtraUI();

            StartCoroutine(PopOffLidFirstTime());
        }

        private IEnumerator PopOffLidFirstTime()
        {
            yield return new WaitForSeconds(1f);
            MoveLid(true);
        }

        private void OnVideoButtonPressedHandler()
        {
            // A video press grants one more opening and lifts the lid again for it.
            CanOpenCompartment++;
            MoveLid(true);
            _minigameContainer.UpdateSoftGuidanceText("MINIGAME_COMPARTMENT_EXPLANATION_1");
        }

        private void OnCloseButtonPressedHandler()
        {
            _minigameContainer.HideVideoMGExtraUI();
            ExitMinigame(true);
        }

        public override void ExitMinigame(bool giveReward = true)
        {
            // This skips the base exit and simply destroys the minigame, passing the reward flag on.
            _minigameManager.DestroyMinigame(giveReward);
        }

        private void OnDestroy()
        {
            // The container outlives this minigame, so the next session does not run these too.
            if (MGContainer == null) return;
            MGContainer.OnVideoButtonPressed -= OnVideoButtonPressedHandler;
            MGContainer.OnCloseButtonPressed -= OnCloseButtonPressedHandler;
        }

        private void OnCompartmentOpenedHandler(int index)
        {
            // The count drives both the progress fraction and the stage chosen in
            // ChangeMGContainerFromCompartmentOpened.
            _compartmentsOpened++;
            MoveLid(false);
            MGContainer.DimCollectedReward(index);

            ChangeMGContainerFromCompartmentOpened();
            // For example, two openings out of four compartments give a progress of 0.5.
            CurrentProgress = (float)_compartmentsOpened / (float)_compartments.Length;

            _statisticsManager.SendEvent(TrackedEvent.OpenAdCompartment, null);
        }

        private void ChangeMGContainerFromCompartmentOpened()
        {
            switch (_compartmentsOpened)
            {
                // After the first opening, the hint depends on whether a video is available. The
                // button costs come from ButtonCost entries 0, 1 and 2 for openings one to three,
                // so the data needs at least three costs.
                case 1:
                    MGContainer.ShowCloseButton();
                    if (MGContainer._videoPlayer.IsVideoAvailable == false)
                    {
                        SoftGuidenceText = "MINIGAME_COMPARTMENT_EXPLANATION_3";
                        _minigameContainer.UpdateSoftGuidanceText("MINIGAME_COMPARTMENT_EXPLANATION_3");
                    } else
                    {
                        SoftGuidenceText = "MINIGAME_COMPARTMENT_EXPLANATION_2";
                        _minigameContainer.UpdateSoftGuidanceText("MINIGAME_COMPARTMENT_EXPLANATION_2");
                    }
                    MGContainer.ShowVideoButton(_compartmentData.ButtonCost[0]);
                    break;
                case 2:
                    MGContainer.ShowCloseButton();
                    SoftGuidenceText = "MINIGAME_COMPARTMENT_EXPLANATION_3";
                    _minigameContainer.UpdateSoftGuidanceText("MINIGAME_COMPARTMENT_EXPLANATION_3");
                    MGContainer.ShowVideoButton(_compartmentData.ButtonCost[1]);
                    break;
                case 3:
                    MGContainer.ShowCloseButton();
                    SoftGuidenceText = "MINIGAME_COMPARTMENT_EXPLANATION_3";
                    _minigameContainer.UpdateSoftGuidanceText("MINIGAME_COMPARTMENT_EXPLANATION_3");
                    MGContainer.ShowVideoButton(_compartmentData.ButtonCost[2]);                    
                    break;
                // With all four open, the feedback shrinks to a single message and the container's
                // close path ends the game.
                case 4:
                    MinigameSuccessText.Clear();
                    MinigameSuccessText.Add("YOU_HAVE_COLLECTED_IT_ALL");
                    _minigameContainer.OnCloseButtonPressed();
                    break;
            }
        }

        public void AllowAnotherOpening()
        {
            CanOpenCompartment++;
        }

        public void MoveLid(bool away)
        {
            // The previous lid sequence is stopped so two sequences never drive the lid at once;
            // the new sequence is stored for the next call.
            DG.Tweening.TweenExtensions.Kill(currentSequence);
            Sequence seq;
            if (away)
            {
                seq = DOTween.Sequence();
                currentSequence = seq;
                seq.OnStart(() =>
                {
                    // The lid first nudges up 20 units in 0.1 seconds as dust plays. After one
                    // second it slides 400 up and 400 right over 0.75 seconds, and the first hint
                    // comes back.
                    Lid.transform.DOLocalMoveY(_lidStartingPos.y + 20f, 0.1f);
                    _ps.Play();
                });
                seq.AppendInterval(1.0f);
                seq.AppendCallback(() =>
                {
                    Lid.transform.DOLocalMoveY(_lidStartingPos.y + 400f, 0.75f);
                    Lid.transform.DOLocalMoveX(_lidStartingPos.x + 400f, 0.75f);
                    
                    SoftGuidenceText = "MINIGAME_COMPARTMENT_EXPLANATION_1";
                    _minigameContainer.UpdateSoftGuidanceText("MINIGAME_COMPARTMENT_EXPLANATION_1");
                });
            } else
            {
                seq = DOTween.Sequence();
                currentSequence = seq;
                seq.OnStart(() =>
                {

                });
                // Closing waits 2.2 seconds and slides back to 20 above rest. After another 1.1
                // seconds it drops to rest in 0.1 seconds with dust.
                seq.AppendInterval(2.2f);
                seq.AppendCallback(() =>
                {
                    // Unity's null check is also true for destroyed objects, so these delayed
                    // callbacks skip a lid or particle system that is already gone.
                    if (Lid != null)
                    {
                        Lid.transform.DOLocalMoveY(_lidStartingPos.y + 20f, 0.75f).SetEase(Ease.OutCubic);
                        Lid.transform.DOLocalMoveX(_lidStartingPos.x, 0.75f).SetEase(Ease.OutCubic);
                    }


                });
                seq.AppendInterval(1.1f);
                seq.AppendCallback(() =>
                {
                    if (Lid != null)
                    {
                        Lid.transform.DOLocalMoveY(_lidStartingPos.y, 0.1f);
                    } 
                    if (_ps != null)
                        _ps.Play();
                });
            }
        }
    }
}
