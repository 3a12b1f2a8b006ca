/*
 * Front end for spawning pickups. Each create method asks CollectibleBehaviour.Factory for the
 * object and then places it at a given world position. The class also keeps the list of customer
 * notes, dropping duplicates and limiting it to maxCustomerNotes. After a load,
 * InitializeLoadedCollectibleInstances rebuilds a pickup for each collectible instance that
 * WorldManager holds.
 */
using System;
using System.Collections.Generic;
using CatCafe.AI;
using CatCafe.Behaviours;
using CatCafe.Enums;
using CatCafe.Instances;
using CatCafe.UI.Delivery;
using Zenject;
using UnityEngine;
using Runaway.Extensions;
using CatCafe.Animators;

namespace CatCafe.Managers
{
    public class CollectibleManager
    {
        public bool AutoLoot;
        private WorldManager _worldManager;
        /// <summary>
        /// Notes are kept in the order they were added, so index 0 is the oldest.
        /// </summary>
        public List<CustomerNote> CustomerNotes = new List<CustomerNote>();
        /// <summary>
        /// Once the list holds more notes than this, the oldest note is turned into its
        /// collectible.
        /// </summary>
        private int maxCustomerNotes = 10;
        private CatCafe.Behaviours.CollectibleBehaviour.Factory _collectableBehaviourFactory;

        [Inject]
        private void Initialise(WorldManager worldManager, DataManager dataManager, CatCafe.Behaviours.CollectibleBehaviour.Factory collectableBehaviourFactory, ResourceManager ResourceManager)
        {
            _worldManager = worldManager;
            _collectableBehaviourFactory = collectableBehaviourFactory;
        }

        public void AddNewNoteToList(CustomerNote note)
        {
            bool shouldAdd = true;
            // Two notes count as duplicates when they share the same noteBehaviour reference; the
            // duplicate is killed rather than added.
            foreach (CustomerNote n in CustomerNotes)
            {
                if (n.noteBehaviour == note.noteBehaviour)
                {
                    shouldAdd = false;
                    break;
                }
            }

            if (shouldAdd)
            {
                CustomerNotes.Add(note);
                // For example, with 10 notes stored, adding an 11th makes Count 11, so 10 >= 10
                // holds and the note at index 0 creates its collectible and is killed.
                if (CustomerNotes.Count - 1 >= maxCustomerNotes)
                {
                    CustomerNote n = CustomerNotes[0];
                    n.CreateCollectibleWithoutAnimationPlaying();
                    n.Kill();
                }
            }
            else
            {
                note.Kill();
            }
        }

        public CatCafe.Behaviours.CollectibleBehaviour CreateRewardCollectible(string reward, Sprite icon, Vector2 spawnLocation, int Quantity, bool autoCollect = true)
        {
            // The icon argument is not passed on; the pickup uses the reward instance's own look,
            // and the position is applied after creation.
            CatCafe.Behaviours.CollectibleBehaviour collectibleBehaviour = _collectableBehaviourFactory.CreateReward(reward, Quantity, autoCollect, false);
            collectibleBehaviour.transform.position = spawnLocation;
            return collectibleBehaviour;
        }

        public CatCafe.Behaviours.CollectibleBehaviour CreateCustomCollectible(Sprite icon, Vector2 spawnLocation, int Quantity)
        {
            return _collectableBehaviourFactory.CreateCustomCollectible(icon, spawnLocation, Quantity);
        }

        public CatCafe.Behaviours.CollectibleBehaviour CreateCollectible(Currency currency, long currencyAmount, Vector2 spawnLocation, bool autoCollect = true)
        {
            // Forwards with isFake false.
            return CreateCollectible(currency, currencyAmount, spawnLocation, autoCollect, false);
        }

        public CatCafe.Behaviours.CollectibleBehaviour CreateCollectible(Currency currency, long currencyAmount, Vector2 spawnLocation, bool autoCollect, bool isFake)
        {
            CatCafe.Behaviours.CollectibleBehaviour collectibleBehaviour = _collectableBehaviourFactory.Create(currency, currencyAmount, autoCollect, isFake);
            collectibleBehaviour.transform.position = spawnLocation;
            return collectibleBehaviour;
        }

        public GhostCollectibleBehaviour CreateGhostCollectible(Currency currency, long currencyAmount, Vector2 spawnLocation, bool autoCollect)
        {
            // Ghosts are positioned the same way but are never registered with the world.
            GhostCollectibleBehaviour collectibleBehaviour = _collectableBehaviourFactory.CreateGhost(currency, currencyAmount, autoCollect);
            collectibleBehaviour.transform.position = spawnLocation;
            return collectibleBehaviour;
        }

        public CatCafe.Behaviours.CollectibleBehaviour CreateCollectible(Currency currency, long currencyAmount, Vector2 spawnLocation, bool autoCollect, List<CustomerComponentInstance> customerComponents, string catID, string customerName, TimeSpan timeTaken, bool shouldDisplayBonusRibbon = false)
        {
            CatCafe.Behaviours.CollectibleBehaviour collectibleBehaviour = _collectableBehaviourFactory.Create(currency, currencyAmount, autoCollect, customerComponents, catID, customerName, timeTaken, shouldDisplayBonusRibbon);
            collectibleBehaviour.transform.position = spawnLocation;
            return collectibleBehaviour;
        }

        public CatCafe.Behaviours.CollectibleBehaviour CreateCollectibleFromSave(CollectibleInstance collectibleInstance, Vector2 spawnLocation, bool autoCollect, bool instant = false)
        {
            // The save path keeps the passed instance and lets the caller choose instant loading.
            CatCafe.Behaviours.CollectibleBehaviour collectibleBehaviour = _collectableBehaviourFactory.CreateFromSave(collectibleInstance, autoCollect, instant);
            collectibleBehaviour.transform.position = spawnLocation;
            return collectibleBehaviour;
        }

        public void InitializeLoadedCollectibleInstances()
        {
            // Each saved pickup is rebuilt at its stored position as tap-to-collect with instant
            // loading.
            foreach (CollectibleInstance collectibleInstance in _worldManager.GetAllCollectables())
            {
                // Initialize the saved collectable instance
                CreateCollectibleFromSave(collectibleInstance, new Vector2(collectibleInstance.PositionX, collectibleInstance.PositionY), false, true);
            }
        }
    }
}
