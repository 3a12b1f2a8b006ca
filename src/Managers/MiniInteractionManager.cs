/*
 * Schedules small cat interactions at random gaps of 15 to 25 seconds, running as a Zenject
 * tickable. Each tick checks an enable flag driven by the player's XP events. Once the scheduled
 * time passes, it picks a free in-world cat whose AI is not busy with an excluded action, picks an
 * interaction, tells that cat's AI to wait for it, and then sets the next time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CatCafe.AI;
using CatCafe.Enums;
using CatCafe.Events;
using CatCafe.Instances;
using Runaway.Extensions;
using Zenject;

namespace CatCafe.Managers
{
    public class MiniInteractionManager : ITickable
    {
        public readonly float MinimumMiniInteractionInterval = 15f;
        public readonly float MaximumMiniInteractionInterval = 25f;

        public bool MiniInteractionsEnabled;
        private DateTime _nextMiniInteractionTime;
        
        private CatManager _catManager;
        private InventoryManager _inventoryManager;

        [Inject]
        private void Initialize(CatManager catManager, InventoryManager inventoryManager)
        {
            _catManager = catManager;
            _inventoryManager = inventoryManager;

            // The first time is set at injection, so it may already be past when interactions get
            // enabled.
            _nextMiniInteractionTime = DateTime.Now + GetIntervalUntilNextInteraction();
            _inventoryManager.OnPlayerGainedXP += CheckIfPlayerEligibleForMiniInteractions;
        }

        public void Tick()
        {
            // Returning here skips rescheduling, so a time that lapsed while disabled fires on the
            // first tick after enabling.
            if (!MiniInteractionsEnabled)
                return;

            if(DateTime.Now >= _nextMiniInteractionTime)
            {
                TriggerNewMiniInteraction();
                _nextMiniInteractionTime = DateTime.Now + GetIntervalUntilNextInteraction();
            }
        }

        private TimeSpan GetIntervalUntilNextInteraction()
        {
            // Uses float Random.Range, so the gap can be any fractional number of seconds from 15
            // to 25.
            return TimeSpan.FromSeconds(UnityEngine.Random.Range(MinimumMiniInteractionInterval, MaximumMiniInteractionInterval));
        }

        public void CheckIfPlayerEligibleForMiniInteractions(float level)
        {
            // Level 2.9 disables and level 3 or above enables; the flag is set again on every XP
            // event.
            if (level < 3f)
            {
                MiniInteractionsEnabled = false;
                return;
            }

            MiniInteractionsEnabled = true;
        }

        public void TriggerNewMiniInteraction()
        {
            var interactionType = MiniInteraction.CatKnead;

            var freeCatsInWorld =
                _catManager.GetAllFreeCats().Where(i => i.IsInWorld).ToList();
            
            List<CatInstance> appropriateCats = new List<CatInstance>();

            List<MiniInteraction> applicableMiniInteractions = new List<MiniInteraction>
            {
                MiniInteraction.CatKnead,
                MiniInteraction.CatStretch
            };
            
            var inappropriateActions = new List<CatAction>
            {
                CatAction.WaitForMinigame,
                CatAction.WaitForMiniInteraction,
                CatAction.SleepOnFurniture,
                CatAction.InteractWithFurniture,
                CatAction.ScratchPost
            };

            foreach (var cat in freeCatsInWorld)
            {
                // Assumes each such cat's AI is a CatAI; any other AI gives null here and throws
                // on the next line.
                var catAI = cat.Behaviour.AI as CatAI;
                if (!inappropriateActions.Contains(catAI.CurrentAction))
                {
                    appropriateCats.Add(cat);
                }
            }

            var chosenCat = appropriateCats.RandomItem();
            // With no eligible cat nothing starts, but Tick still schedules the next attempt.
            if (chosenCat == null)
                return;

            // Post scratching is offered only while an object tagged Scratch_Post exists in the
            // scene.
            if (UnityEngine.GameObject.FindGameObjectWithTag("Scratch_Post") != null)
            {
                applicableMiniInteractions.Add(MiniInteraction.PostScratch);
            }

            interactionType = applicableMiniInteractions.RandomItem();

            (chosenCat.Behaviour.AI as CatAI).StartWaitingForMiniInteraction(interactionType);
            freeCatsInWorld.Clear();
            appropriateCats.Clear();
        }
    }
}
