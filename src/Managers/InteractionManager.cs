/*
 * Creates, reloads, suspends and removes the cat interactions held by WorldManager, and records
 * the latest CatInteractionState for each one. Zenject first calls Initialise, which builds the
 * animation-name tables and the state dictionary. InitializeLoadedCatInteractionInstances then
 * rewires saved interactions and restarts their coroutines. New interactions go through
 * CreateNewCatInteraction, which starts the coroutine on the customer's behaviour and records the
 * interaction in the world. Heart rewards come from CatSessionDB rows and are doubled for cats at
 * level 10 or higher. A trait match adds a 10% bonus rounded up, and each Final variant doubles
 * its value again when CustomerManager allows it.
 */
using CatCafe.AI;
using CatCafe.Behaviours;
using CatCafe.Data;
using CatCafe.Enums;
using CatCafe.Instances;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Zenject;

namespace CatCafe.Managers
{
    public class InteractionManager : ITickable
    {
        /// <summary>
        /// This is set to true after the loading pass, even when some saved interactions were
        /// skipped because their customer or cat was not found.
        /// </summary>
        public bool InteractionsLoaded;

        private WorldManager _worldManager;
        private DataManager _dataManager;
        private TimeManager _timeManager;
        private FurnitureManager _furnitureManager;
        private ItemSelectionScrollViewManager _scrollView;
        private CustomerManager _customerManager;
        private WorldBounds _worldBounds;
        private CollectibleManager _collectibleManager;
        private AudioManager _audioManager;
        private NavigationManager _nagivationManager;
        private StatisticsManager _statsManager;

        /// <summary>
        /// Keys are interaction objects. InteractionEnteredState adds or updates an entry, and
        /// DestroyCatInteractionInstance removes it.
        /// </summary>
        public Dictionary<InteractionInstance, CatInteractionState> InteractionStates;
        public Dictionary<string, string[]> DefaultAnimationPairs;
        public Dictionary<string, string[]> ChairSitAnimationPairs;
        public Dictionary<string, string[]> DefaultToChairTransitionAnimationPairs;
        public Dictionary<string, string[]> PattingAnimationPairs;
        public Dictionary<string, string[]> PattingPreAnimationPairs;
        public Dictionary<string, string[]> PattingPostAnimationPairs;
        public Dictionary<string, string[]> PickUpAnimationPairs;
        public Dictionary<string, string[]> PutDownAnimationPairs;
        public Dictionary<string, string[]> HeldAnimationPairs;
        public Dictionary<string, string[]> HeldDefaultAnimation;
        public Dictionary<string, string[]> HoldSleepAnimationPairs;
        public Dictionary<string, string[]> FloorPickUpAnimationPairs;
        public Dictionary<string, string[]> FloorHoldAnimationPairs;
        public Dictionary<string, string[]> FloorTickAnimationPairs;
        public Dictionary<string, string[]> FloorPutDownAnimationPairs;
        public Dictionary<string, string[]> FloorSleepAnimationPairs;
        public Dictionary<string, string[]> ChairAnimationPairs;
        public Dictionary<string, string[]> ChairTickAnimationPairs;
        public Dictionary<string, string[]> ChairSleepAnimationPairs;
        public Dictionary<string, string[]> PerfectMatchAnimationPairsFemale;
        public Dictionary<string, string[]> PerfectMatchAnimationPairsMale;
        public Dictionary<string, string[]> NormalMatchAnimationPairs;
        public Dictionary<string, string[]> ChairPutDownAnimationPairs;
        public Dictionary<string, string[]> SnobbyAnimationPairs;

        public List<string> CatIsFreeAnimations = new List<string> { "Chair_Sit_Look_Down" };

        /// <summary>
        /// Zenject calls this injection method. Every dictionary it assigns is null until it has
        /// run.
        /// </summary>
        [Inject]
        private void Initialise(WorldManager worldManager, DataManager dataManager, TimeManager timeManager, FurnitureManager furnitureManager, CollectibleManager collectibleManager, ItemSelectionScrollViewManager scrollView, CustomerManager customerManager, WorldBounds worldBounds, AudioManager audioManager, NavigationManager nagivationManager, StatisticsManager statsManager)
        {
            _worldManager = worldManager;
            _dataManager = dataManager;
            _timeManager = timeManager;
            _collectibleManager = collectibleManager;
            _scrollView = scrollView;
            _customerManager = customerManager;
            _worldBounds = worldBounds;
            _audioManager = audioManager;
            _furnitureManager = furnitureManager;
            _statsManager = statsManager;

            _nagivationManager = nagivationManager;

            // Each table maps an animation name to an array of related animation names. Most
            // arrays hold the key itself, but some hold a different name, such as Stand_Pick_Up
            // mapping to Stand_Hold_Pick_Up.
            ChairSitAnimationPairs = new Dictionary<string, string[]>
            {
                { "Chair_Sit_Look_Down", new string[] { "Sit_Idle"} },
            };

            DefaultToChairTransitionAnimationPairs = new Dictionary<string, string[]>
            {
                { "Chair_Hold_Pick_Up", new string[] { "Chair_Hold_Pick_Up"} },
            };

            PattingAnimationPairs = new Dictionary<string, string[]>
            {
                { "Stand_Pat", new string[] { "Stand_Pat"}},
                { "Stand_Pat_2", new string[] { "Stand_Pat_2"}},
            };

            PattingPreAnimationPairs = new Dictionary<string, string[]>
            {
                { "Stand_Pat_Pre", new string[] { "Stand_Pat_Pre"}},
            };

            PattingPostAnimationPairs = new Dictionary<string, string[]>
            {
                { "Stand_Pat_Post", new string[] { "Stand_Pat_Post"}},
            };

            PickUpAnimationPairs = new Dictionary<string, string[]>
            {
                { "Stand_Pick_Up", new string[] { "Stand_Hold_Pick_Up"}},
            };

            PutDownAnimationPairs = new Dictionary<string, string[]>
            {
                { "Stand_Hold_Set_Down", new string[] { "Stand_Hold_Set_Down"}},
            };

            HeldAnimationPairs = new Dictionary<string, string[]>
            {
                { "Stand_Hold_Hug", new string[] { "Stand_Hold_Hug"}},
            };

            HeldDefaultAnimation = new Dictionary<string, string[]>
            {
                { "Stand_Hold", new string[] { "Stand_Hold"} },
            };

            HoldSleepAnimationPairs = new Dictionary<string, string[]>
            {
                { "Stand_Hold_Sleep", new string[] { "Stand_Hold_Sleep"}},
            };

            FloorPickUpAnimationPairs = new Dictionary<string, string[]>
            {
                { "Floor_Hold_Pick_Up", new string[] { "Floor_Hold_Pick_Up"}},
            };

            FloorHoldAnimationPairs = new Dictionary<string, string[]>
            {
                { "Floor_Hold", new string[] { "Floor_Hold"}},
            };

            FloorTickAnimationPairs = new Dictionary<string, string[]>
            {
                { "Floor_Hold_Hug", new string[] { "Floor_Hold_Hug"}},
            };

            FloorPutDownAnimationPairs = new Dictionary<string, string[]>
            {
                { "Floor_Hold_Set_Down", new string[] { "Floor_Hold_Set_Down"}},
            };

            FloorSleepAnimationPairs = new Dictionary<string, string[]>
            {
                { "Floor_Hold_Sleep", new string[] { "Floor_Hold_Sleep"}},
            };

            ChairAnimationPairs = new Dictionary<string, string[]>
            {
                { "Chair_Hold", new string[] { "Chair_Hold" } },
            };

            ChairTickAnimationPairs = new Dictionary<string, string[]>
            {
                { "Chair_Hold_Hug", new string[] { "Chair_Hold_Hug"}},
            };

            // Here the key Chair_Hold maps to a different name, Chair_Hold_Sleep, unlike
            // ChairAnimationPairs, where Chair_Hold maps to itself.
            ChairSleepAnimationPairs = new Dictionary<string, string[]>
            {
                { "Chair_Hold", new string[] { "Chair_Hold_Sleep"}},
            };

            ChairPutDownAnimationPairs = new Dictionary<string, string[]>
            {
                { "Chair_Hold_Set_Down", new string[] { "Chair_Hold_Set_Down"}},
            };

            // This starts empty and holds only interactions that have reported a state through
            // InteractionEnteredState.
            InteractionStates = new Dictionary<InteractionInstance, CatInteractionState>();


            // Several keys in these match tables map to the same single-name array.
            PerfectMatchAnimationPairsFemale = new Dictionary<string, string[]>
            {
                { "Pair_Success", new string[]{"Pair_Succes" } },
                { "Pair_Success2", new string[]{"Pair_Succes" } },
            };

            PerfectMatchAnimationPairsMale = new Dictionary<string, string[]>
            {
                { "Pair_Success_10", new string[]{"Pair_Succes" } },
            };

            NormalMatchAnimationPairs = new Dictionary<string, string[]>
            {
                { "Pair_Success3", new string[]{"Pair_Succes" } },
                { "Pair_Success_3", new string[]{"Pair_Succes" } },
            };

            SnobbyAnimationPairs = new Dictionary<string, string[]>
            {
                { "Stand_Hold_Hug_Snobby", new string[] { "Stand_Hold_Hug_Snobby"}},
            };
        }

        /// <summary>
        /// For each saved interaction, this looks up the customer by CustomerID and the cat by
        /// CatID. If either is missing, the interaction is left in the world list without managers
        /// or a running coroutine. Both SetManagersAndObjects overloads run before the coroutine
        /// starts, so the interaction has its references when it first runs.
        /// </summary>
        public void InitializeLoadedCatInteractionInstances()
        {
            foreach (var instance in _worldManager.GetAllCatInteractions())
            {
                var customerInstance = _worldManager.GetCustomerForInstanceID(instance.CustomerID);
                var catInstance = _worldManager.GetCatForItemID(instance.CatID);

                if (customerInstance != null && catInstance != null)
                {
                    instance.SetManagersAndObjects(customerInstance, this, _nagivationManager, _timeManager, _furnitureManager, _dataManager, _worldBounds);
                    instance.SetManagersAndObjects(customerInstance, catInstance, _scrollView, _customerManager);

                    var customerAI = (CustomerAI)customerInstance.Behaviour.AI;
                    var catAI = (CatAI)catInstance.Behaviour.AI;

                    if (!instance.InteractionHasConcluded)
                    {
                        // Only unfinished interactions are linked back to the cat's AI, so a
                        // concluded interaction does not claim the cat again.
                        catAI.InteractionInstance = instance;
                    }

                    // The coroutine belongs to the customer's MonoBehaviour, so Unity stops it if
                    // that object is destroyed or deactivated.
                    customerInstance.Behaviour.StartCoroutine(instance.RunInteraction());
                }
            }

            InteractionsLoaded = true;
        }

        public void SuspendAllCatInteractions()
        {
            SetCatInteractionsActive(false);
        }

        public void ResumeAllCatInteractions()
        {
            SetCatInteractionsActive(true);
        }

        /// <summary>
        /// This acts on every interaction in WorldManager's list, including ones that never entered
        /// InteractionStates.
        /// </summary>
        private void SetCatInteractionsActive(bool active)
        {
            foreach (var instance in _worldManager.GetAllCatInteractions())
            {
                if (active)
                {
                    instance.ResumeInteraction();
                }
                else
                {
                    instance.SuspendInteraction();
                }
            }
        }

        /// <summary>
        /// At most one interaction exists per customer: if one already matches the customer's
        /// InstanceID, it is returned unchanged, whatever cat was passed, and no sound or
        /// statistics event is produced. Otherwise the customer is marked as paired, and the
        /// coroutine starts before the interaction is added to the world list.
        /// </summary>
        public CatInteractionInstance CreateNewCatInteraction(CustomerInstance customer, CatInstance cat)
        {
            var interactions = _worldManager.GetAllCatInteractions();

            var existingInteraction = _worldManager.GetAllCatInteractions().FirstOrDefault(i => i.CustomerID == customer.InstanceID);
            if (existingInteraction != null)
            {
                return existingInteraction;
            }
            else
            {
                customer.HasPaired = true;
                var interaction = new CatInteractionInstance(this, _nagivationManager, _timeManager, _furnitureManager, _dataManager, _worldBounds, customer, _scrollView, _customerManager, cat);
                customer.Behaviour.StartCoroutine(interaction.RunInteraction());
                _worldManager.AddCatInteraction(interaction);

                var catData = (CatItemData)cat.Data;
                // This needs the cat to have at least one trait. It counts a perfect match when
                // any of the customer's desired traits equals the cat's first trait, even where
                // DetermineTraitMatch would compare only the first desired trait.
                var perfectMatch = _customerManager.GetDesiredTraitsForCustomer(customer).Contains(catData.Traits[0]);
                _audioManager.PlaySFX(perfectMatch ? AudioEvent.GirlHappy : AudioEvent.GirlNotHappy);

                // The tracked event carries the cat's ID and its first trait as text.
                Dictionary<string, string> eventParams = new Dictionary<string, string>() { { "CatID", catData.ID }, { "CatTrait", catData.Traits[0].ToString() } };
                _statsManager.SendEvent(TrackedEvent.CustomerInteraction, eventParams);

                return interaction;
            }
        }

        /// <summary>
        /// Dictionary.Remove returns false for a key that is not there, so this also works for
        /// interactions that never reported a state.
        /// </summary>
        public void DestroyCatInteractionInstance(CatInteractionInstance instance)
        {
            InteractionStates.Remove(instance);

            _worldManager.RemoveCatInteraction(instance);
        }

        private void GiveReward()
        {
            var interactions = _worldManager.GetAllCatInteractions();
            if (interactions.Count == 0)
            {
                return;
            }
            var interaction = interactions[UnityEngine.Random.Range(0, interactions.Count)];

            // Give the player a reward for all their hard work
            // if kitten give catnip, otherwise give money
            if (_worldManager.GetInventory().KittenCurrency < _dataManager.MiscConfigDB.Items[0].KittenModeTarget)
            {
                var money = _dataManager.MiscConfigDB.Items[0].KittenCurrencyRewardBasic;
                var type = _dataManager.MiscConfigDB.Items[0].KittenModeEnabled == 1 ? Currency.Catnip : Currency.GBP;
                _collectibleManager.CreateCollectible(type, money, interaction.GetInteractionLocation(), false);
            }
        }

        /// <summary>
        /// Adds or overwrites the entry, so each interaction keeps only its most recent state.
        /// </summary>
        public void InteractionEnteredState(InteractionInstance interaction, CatInteractionState interactionState)
        {
            if (InteractionStates.ContainsKey(interaction))
            {
                InteractionStates[interaction] = interactionState;
            }
            else
            {
                InteractionStates.Add(interaction, interactionState);
            }
        }

        /// <summary>
        /// Copies every entry except the given interaction, then checks whether any of the
        /// remaining values equals the state. For example, with A in Patting and B in Holding,
        /// asking for A and Holding gives true, while asking for A and Patting gives false because
        /// A's own entry is left out.
        /// </summary>
        public bool OtherInteractionIsInState(InteractionInstance interaction, CatInteractionState interactionState)
        {
            Dictionary<InteractionInstance, CatInteractionState> otherCats = new Dictionary<InteractionInstance, CatInteractionState>();

            foreach (KeyValuePair<InteractionInstance, CatInteractionState> otherCat in InteractionStates)
            {
                if (otherCat.Key != interaction)
                {
                    otherCats.Add(otherCat.Key, otherCat.Value);
                }
            }

            return otherCats.ContainsValue(interactionState);
        }

        /// <summary>
        /// Looks only at the last entry of each tracked interaction's AnimationHistory. It expects
        /// every key to be a CatInteractionInstance and skips histories that are null or empty.
        /// </summary>
        public bool AnimationIsPlaying(string animation)
        {
            foreach (var state in InteractionStates.Keys)
            {
                var catInteractionInstance = state as CatInteractionInstance;
                if (catInteractionInstance.AnimationHistory != null && catInteractionInstance.AnimationHistory.Any() && catInteractionInstance.AnimationHistory.Last() == animation)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// A customer who appears as VIP matches when any desired trait equals the cat's first
        /// trait; any other customer matches only on the first desired trait. For example, with
        /// desired traits [Playful, Lazy] and a cat whose first trait is Lazy, the first case gives
        /// true and the second gives false.
        /// </summary>
        public bool DetermineTraitMatch(CustomerInstance customer, CatItemData catData)
        {
            if (_customerManager.VIPCustomerShouldAppearAsVIP(customer))
            {
                return _customerManager.GetDesiredTraitsForCustomer(customer).Contains(catData.Traits[0]);
            }

            return _customerManager.GetDesiredTraitsForCustomer(customer)[0] == catData.Traits[0];
        }

        /// <summary>
        /// The bonus is 10% of the base reward, rounded up through Mathf.Ceil, and only on a trait
        /// match. For example, a base of 25 gives 2.5, which becomes 3; a base of 0 gives 0.
        /// </summary>
        public int GetBonusRewardForInteraction(CustomerInstance customer, CatInstance cat)
        {
            var catData = cat.Data as CatItemData;

            var baseReward = GetBaseRewardForInteraction(customer, cat);

            var bonus = 0;

            if (DetermineTraitMatch(customer, catData))
            {
                bonus = (int)Mathf.Ceil(baseReward * 0.1f);
            }

            return bonus;
        }

        /// <summary>
        /// The bonus can be doubled on top of the base computation, so a bonus of 3 becomes 6.
        /// </summary>
        public int GetFinalBonusRewardForInteraction(CustomerInstance customer, CatInstance cat)
        {
            var bonusReward = GetBonusRewardForInteraction(customer, cat);

            if (_customerManager.ShouldAwardDoubleBonusHearts(customer))
            {
                bonusReward *= 2;
            }

            return bonusReward;
        }

        /// <summary>
        /// Chooses the session row as follows. A VIP who appears as VIP always uses the level-10
        /// row's common hearts. A VIP who does not appear as VIP, or a picky customer, uses the row
        /// for the cat's level. Anyone else uses the row for the customer's desired level. Those
        /// last three cases take the hearts for the cat's rarity. FirstOrDefault gives null when no
        /// row has that level, which then throws, so CatSessionDB needs a row for every level
        /// looked up. The long is cast to int without an overflow check.
        /// </summary>
        public int GetBaseRewardForInteraction(CustomerInstance customer, CatInstance cat)
        {
            var level = 10;
            var catData = cat.Data as CatItemData;

            var reward = 0;

            if (customer.IsVIPInstance)
            {
                if (_customerManager.VIPCustomerShouldAppearAsVIP(customer))
                {
                    reward = (int)_dataManager.CatSessionDB.Items.FirstOrDefault(i => i.Level == 10).CommonHeartRewards;
                }
                else
                {
                    reward = (int)_dataManager.CatSessionDB.Items.FirstOrDefault(i => i.Level == cat.Level).GetHeartsForRarity(catData.Rarity);
                }
            }
            else if (customer.IsPicky)
            {
                reward = (int)_dataManager.CatSessionDB.Items.FirstOrDefault(i => i.Level == cat.Level).GetHeartsForRarity(catData.Rarity);
            }
            else
            {
                reward = (int)_dataManager.CatSessionDB.Items.FirstOrDefault(i => i.Level == customer.DesiredLevel).GetHeartsForRarity(catData.Rarity);
            }

            // For example, a common-hearts value of 20 for a level-10 cat becomes a reward of 40.
            if (cat.Level >= level)
            {
                reward *= 2;
            }

            return reward;
        }

        /// <summary>
        /// The base reward, which may already be doubled for the cat's level, can be doubled again
        /// here, so 40 becomes 80.
        /// </summary>
        public int GetFinalBaseRewardForInteraction(CustomerInstance customer, CatInstance cat)
        {
            var reward = GetBaseRewardForInteraction(customer, cat);

            if (_customerManager.ShouldAwardDoubleBonusHearts(customer))
            {
                reward *= 2;
            }

            return reward;
        }

        /// <summary>
        /// Zenject calls this every frame through ITickable, and it does no work.
        /// </summary>
        public void Tick()
        {
        }
    }
}
