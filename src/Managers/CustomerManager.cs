/*
 * Manages the cafe's customers: when they arrive, how they are put into the world, and when they
 * leave. Tick polls on a timer, ShouldCustomerArrive decides whether a customer may arrive, and
 * DoCustomerArrival picks a VIP, unique or randomly generated customer. That customer goes to the
 * TryToSpawnCustomer coroutine, which creates the behaviour, waits for its parts to load, then
 * places it and registers it with the world manager. A customer leaves once their cat
 * interaction's session time has run out: the interaction is destroyed, a hearts collectible is
 * made if they have not paid, and RemoveCustomer destroys or resets them. After a load or a long
 * pause, saved customers are restored and the waiting area may be refilled, while the
 * _puttingCustomerIntoWorld flag holds off timed arrivals during a spawn.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Runaway.Extensions;
using UnityEngine;
using CatCafe.AI;
using CatCafe.Animators;
using CatCafe.Behaviours;
using CatCafe.Data;
using CatCafe.Enums;
using CatCafe.Instances;
using CatCafe.Interfaces;
using CatCafe.Managers.UnityTaskManager;
using Zenject;

namespace CatCafe.Managers
{
    /// <summary>
    /// Implements Zenject's ITickable, so Tick is called every frame, but arrivals only start once
    /// CheckForCustomerArrival is set to true by other code.
    /// </summary>
    public class CustomerManager : ITickable
    {
        /// <summary>
        /// Zenject calls this through method injection. It stores every dependency before any other
        /// member runs, because almost every method reads these fields.
        /// </summary>
        [Inject]
        void Initialise(WorldManager worldManager, DataManager dataManager, CustomerBehaviour.Factory customerBehaviourFactory, CatManager catManager,
            TimeManager timeManager, NavigationManager navigationManager, CollectibleManager collectableManager, VIPManager vipManager,
            StartableManager startableManager, WaitingAreaBounds waitingAreaBounds, ExpansionManager expansionManager,
            InventoryManager inventoryManager, InteractionManager interactionManager, MinigameManager minigameManager,
            LocalizationManager localizationManager, GamePauseManager gamePauseManager)
        {
            _worldManager = worldManager;
            _dataManager = dataManager;
            _customerBehaviourFactory = customerBehaviourFactory;
            _catManager = catManager;
            _timeManager = timeManager;
            _navigationManager = navigationManager;
            _collectableManager = collectableManager;
            _vipManager = vipManager;
            _startableManager = startableManager;
            _waitingAreaBounds = waitingAreaBounds;
            _expansionManager = expansionManager;
            _inventoryManager = inventoryManager;
            _interactionManager = interactionManager;
            _minigameManager = minigameManager;
            _localizationManager = localizationManager;
            _gamePauseManager = gamePauseManager;

            // Subscribes to the resume event, so OnGameUnpaused runs each time the game comes back
            // from a pause.
            _gamePauseManager.OnGameResumed += OnGameUnpaused;
        }

        public void OnGameUnpaused()
        {
            // Before the game has started there is no world state to check, so the customer
            // cleanup and the refill below are both skipped.
            if (_startableManager.IsGameStarted())
            {
                CheckAllCustomersShouldBeInGame(false);
            }

            // Stops any refill coroutine left over from before the pause, so that two refill
            // passes never run at once.
            if (_customerLoadRoutine != null)
                _customerLoadRoutine.Stop();

            // _isSpawningVIPCustomer is still true only if a VIP spawn began but never finished
            // its part load. Setting the VIP manager's flag makes the next timed arrival try a VIP
            // again.
            if (_isSpawningVIPCustomer)
            {
                _vipManager.NextCustomerShouldBeVIP = true;
            }

            // A coroutine stopped mid-spawn never reaches the line that clears this flag. Without
            // this reset, ShouldCustomerArrive would keep returning false.
            _puttingCustomerIntoWorld = false;

            // Refills only after pauses longer than PopulateWaitingAreaAfterPauseLength (two
            // minutes) and for players above level 5.
            if (_startableManager.IsGameStarted() && _gamePauseManager.PauseDuration > PopulateWaitingAreaAfterPauseLength
                                                  && _inventoryManager.GetPlayerLevel() > 5f)
            {
                _customerLoadRoutine = new Task(PopulateWaitingArea());
            }
        }

        /// <summary>
        /// Coroutine that adds unpaired (waiting) customers until the world reaches the target
        /// count, limited by the free waiting spots. With spawnCustomersInPlace, each new customer
        /// is moved straight into the queue. Otherwise they walk in, one second apart.
        /// </summary>
        public IEnumerator PopulateWaitingArea(bool spawnCustomersInPlace = false)
        {
            // Set while refilling so that Tick's timed arrivals do not add customers at the same
            // time.
            _puttingCustomerIntoWorld = true;
            
            var currentCustomers = _worldManager.GetAllCustomers().Where(i => i.IsInWorld).ToList();
            
            int customerCount = currentCustomers.Count();
            int targetCount = GetTargetCustomerCount();
            
            if (customerCount < targetCount)
            {
                int customersToGenerate = targetCount - customerCount;

                // Despite its name, this holds the number of free waiting slots:
                // MaxWaitingCustomerCount minus the unpaired customers already in the world,
                // floored at 0.
                int customersCurrentlyWaiting = Math.Max(0, MaxWaitingCustomerCount - currentCustomers.Where(i => !i.HasPaired).Count());
                // One slot is kept free. For example, with a target of 5, 2 customers in the world
                // and 1 of them unpaired: customersToGenerate is 3, free slots are max(0, 3 - 1) =
                // 2, minus 1 gives 1, and the loop spawns min(3, 1) = 1. If the value goes
                // negative, the loop does not run.
                int spotsFreeForWaitingCustomer = customersCurrentlyWaiting - NumberOfWaitingAreaSpotsToLeaveFreeAfterPause;

                int waitingCustomersToGenerate = Math.Min(customersToGenerate, spotsFreeForWaitingCustomer);

                for (int i = 0; i < waitingCustomersToGenerate; i++)
                {
                    // Yielding the nested coroutine waits until that customer's parts have loaded
                    // or timed out, so the customer exists before the queue positions are
                    // recomputed.
                    yield return TryToSpawnCustomer();
                    if (spawnCustomersInPlace)
                    {
                        // Recomputes positions for every waiting customer, so adding one also
                        // shifts the ones already queued.
                        SetWaitingCustomerPosition(true);
                    }
                    else
                    {
                        SetWaitingCustomerPosition();
                        yield return new WaitForSeconds(DelayBetweenCustomersEnteringAfterResume);
                    }
                }
            }
            
            _puttingCustomerIntoWorld = false;
        }

        /// <summary>
        /// Coroutine that restores customers from saved state after loading. A customer is skipped
        /// if they are unpaired and waited past MaxWaitTime, or if their cat session has already
        /// ended, in which case a collectible is created in their place. Any other customer in the
        /// world is spawned instantly at their stored position.
        /// </summary>
        public IEnumerator CreateLoadedCustomerInstancesInWorld()
        {
            var customersInWorld = _worldManager.GetAllCustomers();
            var customersToRemove = new List<CustomerInstance>();
            
            foreach (var customer in customersInWorld)
            {
                if (customer.IsInWorld)
                {
                    // timeInWorld compares game time against the arrival time that was saved, so
                    // time spent while the game was closed counts too.
                    var timeInWorld = _timeManager.GetTime() - customer.ArriveTime;
                    if (!customer.HasPaired && timeInWorld > customer.MaxWaitTime)
                    {
                        customersToRemove.Add(customer);
                        continue; //found that these customers were respawning in multiple places, due to how not-interacted with cats
                                  //will continue to respawn customers until one is deemed paired with a cat
                    }

                    // gameFreshlyLoaded is true, so a finished interaction is only destroyed, not
                    // reverted, and any unpaid reward is added to the world as data.
                    if (!CreateCollectibleIfCustomerShouldLeave(customer, true))
                    {
                        yield return TryToSpawnCustomer(customer, true);

                        // Paired customers briefly show their timer widget for 4 seconds after
                        // being restored, so the remaining session time is visible.
                        if (customer.HasPaired)
                        {
                            var customerBehaviour = customer.Behaviour as CustomerBehaviour;
                            customerBehaviour.CustomerTimer.PeekAtWidget(4f);
                        }

                    }
                    else
                    {
                        customersToRemove.Add(customer);
                    }

                    // Yields one frame per restored customer, which spreads the spawning work
                    // across frames.
                    yield return null;
                }
            }

            // Removal is deferred until the loop has finished, so RemoveCustomer does not run
            // while the customers are still being enumerated.
            foreach (var customer in customersToRemove)
            {
                RemoveCustomer(customer);
            }

            // Restarts the arrival-check interval from now, so Tick does not schedule a new
            // arrival right after the restore.
            _lastCustomerArrivalCheckTime = _timeManager.GetTime();
        }

        /// <summary>
        /// Picks the VIP to arrive: the pending VIP if there is one, otherwise a random VIP
        /// unlocked at the player's level. This returns null if that VIP is already in the world.
        /// StartLoadingCustomer then treats null as a request for a regular random customer.
        /// </summary>
        public VIPCustomerInstance ArriveVIPCustomer()
        {
            // Read before VIPCustomerHasArrived is called, so the value used is the one pending at
            // the time of this call.
            var pendingVip = _vipManager.PendingVIP;

            _vipManager.VIPCustomerHasArrived();

            if (pendingVip == null)
            {
                var vipsUnlocked = _dataManager.VIPCustomerDB.Items.Where(i => _inventoryManager.GetPlayerLevel() >= i.LevelUnlocked).ToList();
                return GetVIPCustomerInstance(vipsUnlocked.RandomItem());
            }
            
            return GetVIPCustomerInstance(pendingVip);
        }

        /// <summary>
        /// Removes customers whose session has ended, and paired customers whose cat interaction no
        /// longer exists. Called after a resume with gameFreshlyLoaded false, so finished
        /// interactions are reverted and collectibles are created in the scene.
        /// </summary>
        public void CheckAllCustomersShouldBeInGame(bool gameFreshlyLoaded)
        {
            var customers = _worldManager.GetAllCustomers();
            var customersToRemove = new List<CustomerInstance>();

            var catInteractions = _worldManager.GetAllCatInteractions();
            foreach (var customer in customers)
            {
                // By C# precedence this reads A || (B && C). The collectible check always runs
                // first and has side effects. A customer with no matching interaction is removed
                // only if HasPaired is set.
                if (CreateCollectibleIfCustomerShouldLeave(customer, gameFreshlyLoaded) || catInteractions.Where(i => i.CustomerID == customer.InstanceID).FirstOrDefault() == null && customer.HasPaired)
                {
                    customersToRemove.Add(customer);
                }
            }

            foreach (var customer in customersToRemove)
            {
                RemoveCustomer(customer);
            }
        }

        /// <summary>
        /// Returns true when the customer's cat interaction has reached its end. It returns false
        /// when there is no interaction. If several interactions share the customer ID, the last
        /// one found in the loop is used.
        /// </summary>
        private bool ShouldCustomerLeave(CustomerInstance customerInstance)
        {
            var catInteractions = _worldManager.GetAllCatInteractions();


            CatInteractionInstance catInteractionInstance = null;
            foreach (var catInteraction in catInteractions)
            {
                if (catInteraction.CustomerID == customerInstance.InstanceID)
                {
                    catInteractionInstance = catInteraction;
                }
            }

            if (catInteractionInstance == null)
            {
                return false; //No cat interacting with this customer, be will about his business
            }

            // Despite the name, this value is the interaction's start time.
            var endTime = catInteractionInstance.InteractionStartTime;
            var pauseTimeLength = catInteractionInstance.InteractionSuspendDuration;
            var sessionTime = catInteractionInstance.SessionTime;

            // Remaining time = start + session + suspended time - now. For example, a session that
            // started at 10:00 with a 20-minute session and 5 minutes suspended ends at 10:25, so
            // at 10:26 the result is negative and the customer should leave.
            var interactionDuration = endTime + sessionTime + pauseTimeLength - _timeManager.GetTime();

            return interactionDuration <= TimeSpan.Zero;
        }

        /// <summary>
        /// Returns true when the customer should leave, and in that case also ends the interaction
        /// and, if the customer is unpaid, creates their hearts reward. Callers use a true result
        /// to remove the customer.
        /// </summary>
        private bool CreateCollectibleIfCustomerShouldLeave(CustomerInstance customerInstance, bool gameFreshlyLoaded)
        {
            if (ShouldCustomerLeave(customerInstance))
            {
                // ShouldCustomerLeave returned true, so an interaction with this customer ID
                // exists here.
                var catInteractionInstance = _worldManager.GetAllCatInteractions().Where(i => i.CustomerID == customerInstance.InstanceID).FirstOrDefault();
                var sessionTime = catInteractionInstance.SessionTime;

                // sessionDB is looked up by desired level but is not read further in this method.
                var sessionDB = _dataManager.CatSessionDB.Items.Where(i => i.Level == customerInstance.DesiredLevel).FirstOrDefault();

                var catData = _dataManager.CatsDB.GetByID(catInteractionInstance.CatID);

                var catInstance = _worldManager.GetCatForItemID(catInteractionInstance.CatID);

                // On a fresh load the interaction is only destroyed. During play it is first
                // marked concluded and its behaviour status is reverted, so the live cat and
                // customer return to normal before it is destroyed.
                if (gameFreshlyLoaded)
                {
                    _interactionManager.DestroyCatInteractionInstance(catInteractionInstance);
                }
                else
                {
                    catInteractionInstance.InteractionHasConcluded = true;
                    catInteractionInstance.RevertBehaviourStatus();
                    _interactionManager.DestroyCatInteractionInstance(catInteractionInstance);
                }

                if (customerInstance.Paid == false) //Some customers get added after their cat leaves, so they dont get added to the world and 'paid' is false
                {
                    // The reward comes from the interaction manager using this customer and the
                    // cat instance. The session length is passed along as the collectible's
                    // duration.
                    var finalBaseReward = _interactionManager.GetFinalBaseRewardForInteraction(customerInstance, catInstance);
                    var duration = sessionTime;

                    if (gameFreshlyLoaded)
                    {
                        // On a fresh load the collectible is added to the world state directly at
                        // the customer's saved coordinates, instead of through CollectibleManager.
                        var collectibleInstance = new CollectibleInstance(Currency.Hearts, finalBaseReward, GetCustomerParts(customerInstance), catData.ID, GetCustomerName(customerInstance), duration, ShouldAwardDoubleBonusHearts(customerInstance))
                        {
                            PositionX = customerInstance.PositionX,
                            PositionY = customerInstance.PositionY
                        };
                        _worldManager.AddCollectibleToWorld(collectibleInstance);
                    }
                    else
                    {
                        // The live customer's stored coordinates become the spawn position of the
                        // collectible.
                        var position = new Vector2(customerInstance.PositionX, customerInstance.PositionY);
                        // Like the fresh-load branch, this goes through GetCustomerParts and
                        // GetCustomerName so VIPs get their own parts and name.
                        _collectableManager.CreateCollectible(Currency.Hearts, finalBaseReward, position, false, GetCustomerParts(customerInstance), catData.ID, GetCustomerName(customerInstance), duration, ShouldAwardDoubleBonusHearts(customerInstance));
                    }
                }

                return true;
            }

            return false;
        }

        /// <summary>
        /// Picks a desired level between 1 and the highest level of a free cat that no waiting
        /// customer has already claimed. For each free cat, it searches for an unpaired customer
        /// wanting that cat's level or any lower level down to 2. A customer who is found is
        /// removed from the pool, and a cat with no match adds its own level as a candidate.
        /// </summary>
        public int GetRandomLevelRequiredForNewCustomer()
        {
            var availableCats = _catManager.GetAllFreeCats();
            var customers = _worldManager.GetAllCustomersInWorld().Where(i => !i.HasPaired).ToList();


            List<int> availableLevels = new List<int>();
            // Always adds 1, so Max has a value even with no free cats or with every cat already
            // matched.
            availableLevels.Add(1); //Add 1 as initial so there are only unpaired customers

            foreach (var cat in availableCats)
            {
                CustomerInstance customerOfThisLevel = null;
                int catTestLevel = cat.Level;
                // The loop stops before testing level 1, so a customer wanting level 1 never
                // claims a cat here.
                while (customerOfThisLevel == null && catTestLevel > 1)
                {
                    customerOfThisLevel = customers.Where(i => i.DesiredLevel == catTestLevel).FirstOrDefault();
                    catTestLevel = catTestLevel - 1;
                }

                if (customerOfThisLevel != null)
                {
                    customers.Remove(customerOfThisLevel);
                }
                else
                {
                    availableLevels.Add(cat.Level);
                }
            }

            // For example, free cats at levels 3 and 2 with one waiting customer wanting 3: the
            // level-3 cat claims that customer, the level-2 cat finds nobody at level 2 and adds
            // 2, so the candidates are {1, 2} and the maximum is 2.
            var highestLevelCat = availableLevels.Max();

            // The integer overload of Random.Range excludes its upper bound, so the +1 makes the
            // range 1 to highestLevelCat inclusive.
            return UnityEngine.Random.Range(1, highestLevelCat + 1);
        }

        /// <summary>
        /// Picks uniformly from every value of the CatTrait enum, whatever the player's level.
        /// </summary>
        public CatTrait GetRandomTrait()
        {
            var traits = Enum.GetValues(typeof(CatTrait));
            var rand = UnityEngine.Random.Range(0, traits.Length);
            return (CatTrait)traits.GetValue(rand);
        }

        public CatTrait GetRandomTraitAvailableAtCurrentLevel()
        {
            if (_inventoryManager.GetPlayerLevel() < 3)
            {
                //This Level is when cat level 2 becomes avaialble so only a describable trait can be unlocked
                return CatTrait.Friendly;
            }
            
            //Use this one cat to generate the random trait from
            var availableTraits = _catManager.GetCatsAvailableAtCurrentLevel().RandomItem().Traits;

            return availableTraits.ElementAtOrDefault(UnityEngine.Random.Range(0, availableTraits.Length - 1));
        }

        /// <summary>
        /// This and the following getters share one pattern: VIP data comes from the VIP manager by
        /// ItemID, and regular data comes from the customer's RandomCustomerInstance.
        /// </summary>
        public CatTrait[] GetDesiredTraitsForCustomer(CustomerInstance customer)
        {
            if (customer.IsVIPInstance)
            {
                return _vipManager.GetDesiredTraitsForVIPCustomer(customer.ItemID);
            }
            else
            {
                return customer.DesiredTraits;
            }
        }

        public bool GetCustomerIsMale(CustomerInstance customer)
        {
            if (customer.IsVIPInstance)
            {
                return _vipManager.GetIsMaleForVIPCustomer(customer.ItemID);
            }
            else
            {
                return customer.RandomCustomerInstance.IsMale;
            }
        }

        public List<CustomerComponentInstance> GetCustomerParts(CustomerInstance customer)
        {
            if (customer.IsVIPInstance)
            {
                return _vipManager.GetPartsForVIPCustomer(customer.ItemID);
            }
            else
            {
                return customer.RandomCustomerInstance.Components;
            }
        }

        public string GetCustomerName(CustomerInstance customer)
        {
            if (customer.IsVIPInstance)
            {
                // VIP names are localization keys, so they are translated here. Regular first
                // names are returned as they are stored.
                return _localizationManager.GetString(_vipManager.GetNameForVIPCustomer(customer.ItemID));
            }
            else
            {
                return customer.RandomCustomerInstance.FirstName;
            }
        }

        /// <summary>
        /// Returns the occupation text ready for display. It is empty for a non-VIP customer with
        /// no random instance. Unique-customer occupations are translated only when ShouldLocalise
        /// is set. Regular occupations fall back to a random entry if the ID is not found, and are
        /// always translated.
        /// </summary>
        public string GetDisplayableCustomerOccupation(CustomerInstance customer)
        {
            if (customer.IsVIPInstance)
            {
                return _localizationManager.GetString(_vipManager.GetOccupationForVIPCustomer(customer.ItemID));
            }
            else
            {
                if (customer.RandomCustomerInstance == null)
                {
                    return string.Empty;
                }
                
                var occupation = string.Empty;

                OccupationData occupationData;
                if (customer.RandomCustomerInstance.IsUniqueCustomer)
                {
                    occupationData = _dataManager.UniqueCustomerOccupationDB.GetByID(customer.RandomCustomerInstance.OccupationID);
                    if (occupationData.ShouldLocalise)
                    {
                        return _localizationManager.GetString(occupationData.Occupation);
                    }
                    else
                    {
                        return occupationData.Occupation;
                    }
                }
                else
                {
                    occupationData = _dataManager.CustomerOccupationDB.GetByID(customer.RandomCustomerInstance.OccupationID);
                    if (occupationData != null)
                    {
                        occupation = occupationData.Occupation;
                    }
                    else
                    {
                        occupation = _dataManager.CustomerOccupationDB.GetRandomItem().Occupation;
                    }
                }

                return _localizationManager.GetString(occupation);
            }
        }

        /// <summary>
        /// Returns the occupation key without translation. Unlike the display version, both unique
        /// and regular customers fall back to a random regular occupation when the ID is not found.
        /// </summary>
        public string GetCustomerOccupation(CustomerInstance customer)
        {
            if (customer.IsVIPInstance)
            {
                return _vipManager.GetOccupationForVIPCustomer(customer.ItemID);
            }
            else
            {
                if (customer.RandomCustomerInstance == null)
                {
                    return string.Empty;
                }
                
                var occupation = string.Empty;

                OccupationData occupationData;
                if (customer.RandomCustomerInstance.IsUniqueCustomer)
                {
                    occupationData = _dataManager.UniqueCustomerOccupationDB.GetByID(customer.RandomCustomerInstance.OccupationID);
                }
                else
                {
                    occupationData = _dataManager.CustomerOccupationDB.GetByID(customer.RandomCustomerInstance.OccupationID);
                }

                if (occupationData != null)
                {
                    occupation = occupationData.Occupation;
                }
                else
                {
                    occupation = _dataManager.CustomerOccupationDB.GetRandomItem().Occupation;
                }

                return occupation;
            }
        }

        /// <summary>
        /// Checks, in order: no spawn in progress, no active kitten event, fewer customers than the
        /// target count, fewer waiting customers than MaxWaitingCustomerCount, at least one free
        /// cat, more free cats than waiting customers, and a free point in the waiting area.
        /// Arrival is allowed only if all of them pass.
        /// </summary>
        private bool ShouldCustomerArrive()
        {
            if (_puttingCustomerIntoWorld)
                return false;

            var kittenEvent = _worldManager.GetTimedEventInstanceForEventType(TimedEventType.KittenEvent);
            if (kittenEvent != null)
            {
                if (kittenEvent.IsEventActive)
                {
                    //don't add customers if a kitten event is running
                    return false;
                }
            }

            var customers = _worldManager.GetAllCustomersInWorld();
            if (customers.Count >= GetTargetCustomerCount())
            {
                //Max customers added
                return false;
            }

            var waitingCustomers = customers.Where(i => !i.HasPaired).Count();
            if (waitingCustomers >= MaxWaitingCustomerCount)
            {
                //Max waiting customers added
                return false;
            }

            var availableCats = _catManager.GetAllFreeCats();
            if (availableCats.Any() == false)
            {
                //No cats available
                return false;
            }

            // Each waiting customer needs a free cat, so a new one arrives only if a cat would
            // still be left for it.
            if (waitingCustomers >= availableCats.Count())
            {
                //There are more waiting customers than cats available
                return false;
            }

            if (_navigationManager.DoesFreePointInWaitingAreaBoundsExist() == false)
            {
                //The waiting bounds have reached max customers for this space
                return false;
            }

            return true;
        }

        /// <summary>
        /// Three customers plus one for each unlocked expansion beyond the first. For example, 3
        /// unlocked expansions give 3 + 2 = 5.
        /// </summary>
        public int GetTargetCustomerCount()
        {
            var expansionCount = _expansionManager.GetNumberOfUnlockedExpansions() - 1;
            var targetCount = 3 + expansionCount;
            return targetCount;
        }

        /// <summary>
        /// Takes the first VIP in database order whose unlock level is at or below the world
        /// inventory level. It returns null if that VIP is already in the world.
        /// </summary>
        CustomerInstance GetVIPCustomerForPlayerLevel()
        {
            var availableVips = _dataManager.VIPCustomerDB.Items.Where(i => i.LevelUnlocked <= _worldManager.GetInventory().Level);
            var availableVip = availableVips.FirstOrDefault();

            return GetVIPCustomerInstance(availableVip);
        }

        /// <summary>
        /// Chooses a unique customer. A PendingUniqueCustomer is used once and then cleared.
        /// Otherwise the choice prefers one whose ID is not used by any current customer, falling
        /// back to the full list when every one is taken. The arrival time is recorded, which
        /// restarts NextCustomerShouldBeUnique's 32-hour wait.
        /// </summary>
        private CustomerInstance ArriveUniqueCustomer()
        {
            // Cleared here, so a forced unique customer applies to a single arrival only.
            ForceUniqueCustomer = false;

            UniqueCustomerData customerData;
            if (PendingUniqueCustomer != null)
            {
                customerData = PendingUniqueCustomer;
                PendingUniqueCustomer = null;
            }
            else
            {
                var customers = _worldManager.GetAllCustomers();
                var availableCustomers = _dataManager.UniqueCustomerDB.Items.ToList();

                // The loop walks a copy, so removing entries from availableCustomers does not
                // disturb the iteration.
                var allCustomers = availableCustomers.ToList();
                for (int i = 0; i < allCustomers.Count; i++)
                {
                    var customerData1 = allCustomers[i];
                    if (customers.FirstOrDefault(j => j.ItemID == customerData1.ID) != null)
                    {
                        availableCustomers.Remove(customerData1);
                    }
                }

                customerData = availableCustomers.Count > 0 ? availableCustomers.RandomItem() : allCustomers.RandomItem();
            }

            _worldManager.SetLastUniqueCustomerArrivalTime(_timeManager.GetTime());

            return GetNewCustomerInstanceFromUniqueCustomerData(customerData);
        }

        /// <summary>
        /// Builds a regular CustomerInstance from unique data, with a single desired trait, a
        /// 30-minute MaxWaitTime and a RandomCustomerInstance filled from the data's name, sex,
        /// occupation and parts, plus fixed region, personality and star sign.
        /// </summary>
        public CustomerInstance GetNewCustomerInstanceFromUniqueCustomerData(UniqueCustomerData data)
        {
            var customerInstance = new CustomerInstance();
            customerInstance.ItemID = data.ID;
            customerInstance.DesiredTraits = new[] { data.DesiredTrait };
            customerInstance.DesiredLevel = GetDesiredLevelForUniqueCustomer(data.ID);
            customerInstance.MaxWaitTime = TimeSpan.FromMinutes(30);
            customerInstance.RandomCustomerInstance = new RandomCustomerInstance(data.IsMale, _localizationManager.GetString(data.Name), 0, data.Occupation, Region.AmericaEurope, PersonalityType.ENFJ, StarSign.Aquarius, data.Parts, true);
            customerInstance.HasRandomInstanceGenerated = true;
            return customerInstance;
        }

        private int GetDesiredLevelForUniqueCustomer(string customerID)
        {
            // For this one ID, the level requested is the level of the CAT_010 cat in the cafe,
            // when that cat exists and its level is set. Every other case falls back to the random
            // level.
            if (customerID == "CUST_004")
            {
                //Make sure this customer asks for this cat's level if the cat is in the cafe
                var cat = _worldManager.GetAllCats().FirstOrDefault(i => i.ItemID == "CAT_010");
                if (cat != null && cat.Level != default)
                {
                    return cat.Level;
                }
            }

            return GetRandomLevelRequiredForNewCustomer();
        }

        /// <summary>
        /// Returns a new VIP instance when the VIP is not tracked by the world, the existing
        /// instance when it is tracked but not in the world (so its saved progress is reused), and
        /// null when data is null or the VIP is already present.
        /// </summary>
        VIPCustomerInstance GetVIPCustomerInstance(VIPCustomerData data)
        {
            if (data == null)
            {
                return null;
            }

            var vipCustomerInWorld = _worldManager.GetVIPCustomerFromID(data.ID);
            if (vipCustomerInWorld != null)
            {
                return vipCustomerInWorld.IsInWorld == true ? null : vipCustomerInWorld;
            }
            else
            {
                return new VIPCustomerInstance(data);
            }
        }

        /// <summary>
        /// Fills a new or given instance with a random level, one trait available at the current
        /// level, and a 30-minute wait. It may then turn the customer into a picky customer or one
        /// who asks for a specific cat.
        /// </summary>
        CustomerInstance InitializeNewCustomerInstance(CustomerInstance instance = null)
        {
            if (instance == null)
            {
                instance = new CustomerInstance();
            }

            instance.DesiredLevel = GetRandomLevelRequiredForNewCustomer();
            instance.DesiredTraits = new[] { GetRandomTraitAvailableAtCurrentLevel() };
            instance.MaxWaitTime = TimeSpan.FromMinutes(30);

            //Picky customers
            if (_dataManager.MiscConfigData.PickyCustomersEnabled == 1)
            {
                bool traitRequirementUnlocked = _inventoryManager.GetPlayerLevel() >= _dataManager.MiscConfigData.TraitRequirementLevel;
                bool specificCatRequirementUnlocked = _inventoryManager.GetPlayerLevel() >= _dataManager.MiscConfigData.SpecificCatRequirementLevel;
                // Both random values are drawn every time, but the trait check goes first, so a
                // customer is never both picky and a specific-cat customer.
                float traitRequirementRand = UnityEngine.Random.value;
                float specificCatRequirementRand = UnityEngine.Random.value;
                if (traitRequirementUnlocked && traitRequirementRand < _dataManager.MiscConfigData.TraitRequirementChance)
                {
                    instance.IsPicky = true;
                    // Level 1 lets any cat's level qualify. CustomerDesiresDraggingCat then
                    // matches picky customers by the cat's first trait alone.
                    instance.DesiredLevel = 1;
                }
                else if (specificCatRequirementUnlocked && specificCatRequirementRand < _dataManager.MiscConfigData.SpecificCatRequirementChance)
                {
                    // Despite its name, this picks any free cat at random. The customer then asks
                    // for that cat's ID, level and first trait.
                    CatInstance randomLevelFiveCat = _catManager.GetAllFreeCats().RandomItem();
                    instance.DesiredCatID = randomLevelFiveCat.ItemID;
                    instance.DesiredLevel = randomLevelFiveCat.Level;
                    CatItemData randomCatData = randomLevelFiveCat.Data as CatItemData;
                    instance.DesiredTraits = new CatTrait[] { randomCatData.Traits[0] };
                }
            }
            return instance;
        }

        public bool NextCustomerShouldBeUnique()
        {
            var lastUniqueCustomerArrivalTime = _worldManager.GetLastUniqueCustomerArrivalTime();
            // True once at least HOURS_BETWEEN_UNIQUE_CUSTOMERS (32) hours of game time have
            // passed since the last unique arrival. For example, a unique customer at 08:00 makes
            // the next one due from 16:00 the following day.
            return lastUniqueCustomerArrivalTime + TimeSpan.FromHours(HOURS_BETWEEN_UNIQUE_CUSTOMERS) - _timeManager.GetTime() <= TimeSpan.Zero;
        }

        /// <summary>
        /// Takes the customer out of the world state first. A regular customer's objects are then
        /// destroyed, while a VIP goes through VIPCustomerLeft so its instance can return later.
        /// </summary>
        public void RemoveCustomer(CustomerInstance customer)
        {
            _worldManager.RemoveCustomer(customer);
            var behaviour = customer.Behaviour as CustomerBehaviour;

            if (customer.IsVIPInstance == false)
            {
                if (behaviour != null)
                {
                    UnityEngine.Object.Destroy(behaviour.ThoughtBubble.gameObject);
                    UnityEngine.Object.Destroy(behaviour.gameObject);
                }
            }
            else
            {
                VIPCustomerLeft(customer as VIPCustomerInstance);
            }
        }

        /// <summary>
        /// Resets the VIP's visit flags so that GetVIPCustomerInstance can reuse this instance on a
        /// later visit. The VIP's objects are deregistered from the startable manager before they
        /// are destroyed, so no callbacks reach destroyed objects.
        /// </summary>
        public void VIPCustomerLeft(VIPCustomerInstance customer)
        {
            customer.IsInWorld = false;
            customer.Arrived = false;
            customer.HasPaired = false;
            customer.Paid = false;
            customer.PaidBonus = false;
            // A VIP with any unlocked paragraphs counts as having had a first session, which
            // VIPCustomerShouldAppearAsVIP requires.
            if (customer.NoParagraphsUnlocked > 0)
            {
                customer.HasDoneFirstSession = true;
            }
            var behaviour = customer.Behaviour as CustomerBehaviour;
            if (behaviour != null)
            {
                _startableManager.DeregisterForStartup(behaviour);
                _startableManager.DeregisterForStartup(behaviour.AI.Animator as IGameStartable);
                _startableManager.UnregisterForTickUpdates(behaviour.AI.Animator as IGameTickable);
                UnityEngine.Object.Destroy(behaviour.ThoughtBubble.gameObject);
                UnityEngine.Object.Destroy(behaviour.gameObject);
            }
        }

        /// <summary>
        /// Gets one distributed point per waiting customer and assigns them by list index. The
        /// customers are either moved there instantly and turned to face right, or sent walking to
        /// their points.
        /// </summary>
        public void SetWaitingCustomerPosition(bool moveCustomersToPositionsImmediately = false)
        {
            var waitingCustomers = _worldManager.GetAllCustomersInWorld().Where(i => !i.HasPaired).ToList();
            var positions = _waitingAreaBounds.GetLeftHorizontalDistributedPoints(waitingCustomers.Count);

            for (int i = 0; i < waitingCustomers.Count; ++i)
            {
                if (moveCustomersToPositionsImmediately)
                {
                    waitingCustomers[i].Behaviour.transform.position = positions[i];
                    (waitingCustomers[i].Behaviour.AI as CustomerAI).Animator.SetFaceLeft(faceLeft: false);
                }
                else
                {
                    (waitingCustomers[i].Behaviour.AI as CustomerAI).BeginWalkToPoint(positions[i], true, true, false);
                }
            }
        }

        /// <summary>
        /// Restarts the CustomerCadence wait, so the next timed arrival is at least 7 seconds away.
        /// </summary>
        public void ResetCustomerArrivalDelay()
        {
            _lastCustomerArrivalTime = _timeManager.GetTime();
        }

        /// <summary>
        /// True only for a VIP that has at least one unlocked trait and has done a first session.
        /// </summary>
        public bool VIPCustomerShouldAppearAsVIP(CustomerInstance customer)
        {
            if (customer.IsVIPInstance)
            {
                var instance = customer as VIPCustomerInstance;
                if (instance.UnlockedTraits.Length != 0)
                {
                    if (instance.HasDoneFirstSession)
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Double bonus hearts apply only to a VIP with exactly 4 unlocked paragraphs.
        /// </summary>
        public bool ShouldAwardDoubleBonusHearts(CustomerInstance customer)
        {
            if (customer.IsVIPInstance)
            {
                var vipInstance = customer as VIPCustomerInstance;
                if (vipInstance.NoParagraphsUnlocked == 4)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// A customer already marked as in the world is placed at their saved position, and a new
        /// customer at the door. Only after that is IsInWorld set and the instance registered with
        /// the world manager. The widget, blink and navigation routines start after the object is
        /// activated.
        /// </summary>
        private void SpawnCustomer(CustomerInstance instance)
        {
            var behaviour = instance.Behaviour as CustomerBehaviour;

            if (instance.IsInWorld)
            {
                behaviour.transform.position = new Vector2(instance.PositionX, instance.PositionY);
            }
            else
            {
                behaviour.transform.position = _navigationManager.GetDoorPosition();
            }

            instance.IsInWorld = true;
            if (instance.IsVIPInstance)
            {
                _worldManager.AddVIPCustomer(instance as VIPCustomerInstance);
            }
            else
            {
                _worldManager.AddCustomer(instance);
            }

            behaviour.gameObject.SetActive(true);

            (behaviour.AI as CustomerAI).StartWidgetRoutines();
            ((behaviour.AI.Animator) as CustomerAnimator).StartBlinkRoutine();
            behaviour.RefreshWidgetStatus();
            behaviour.RefreshNavigation();
        }

        /// <summary>
        /// True only while a VIP's parts are loading. OnGameUnpaused reads it to queue the VIP
        /// again if that load is interrupted.
        /// </summary>
        private bool _isSpawningVIPCustomer;
        /// <summary>
        /// Coroutine that creates a behaviour for the instance, or for a newly generated one when
        /// none is given. It waits up to SpawnTimeoutInSeconds for the parts to load, and spawns
        /// the customer only if they finish; a timeout just logs and leaves the instance unspawned.
        /// </summary>
        private IEnumerator TryToSpawnCustomer(CustomerInstance providedInstance = null, bool loadInstantly = false)
        {
            _puttingCustomerIntoWorld = true;

            if (providedInstance == null)
            {
                providedInstance = InitializeNewCustomerInstance();
            }

            var newBehaviour = _customerBehaviourFactory.Create(providedInstance, loadInstantly);
            // Without loadInstantly the object stays inactive until SpawnCustomer activates it, so
            // a customer with half-loaded parts is never shown.
            newBehaviour.gameObject.SetActive(loadInstantly);

            if (providedInstance.IsVIPInstance)
            {
                _isSpawningVIPCustomer = true;
            }

            // Counts down scaled frame time, so the 10-second timeout passes more slowly when
            // Time.timeScale is lowered.
            for (var currentSpawnTimeoutInSeconds = SpawnTimeoutInSeconds; !newBehaviour.PartsAreSetUp && currentSpawnTimeoutInSeconds > 0; currentSpawnTimeoutInSeconds -= Time.deltaTime)
            {
                yield return null;
            }

            if (newBehaviour.PartsAreSetUp)
            {
                _isSpawningVIPCustomer = false;
                SpawnCustomer(providedInstance);
                // A successful spawn also stops the pause-refill routine tracked in
                // _customerLoadRoutine, which OnGameUnpaused started.
                if (_customerLoadRoutine != null)
                    _customerLoadRoutine.Stop();
            }
            else
            {
                UnityEngine.Debug.LogWarningFormat("<color='red'>Did not spawn customer. Reason: Part load timed out.</color>");
            }

            _puttingCustomerIntoWorld = false;
        }

        /// <summary>
        /// Starts the spawn as a fire-and-forget task. A null instance produces a regular random
        /// customer.
        /// </summary>
        public void StartLoadingCustomer(CustomerInstance instance = null, bool loadInstantly = false)
        {
            Task.Create(TryToSpawnCustomer(instance, loadInstantly));
        }

        /// <summary>
        /// Counted in Tick calls, not seconds, so the first arrival waits 120 ticks after
        /// CheckForCustomerArrival becomes true.
        /// </summary>
        private int _firstTimeWait = 120;

        public readonly int MaxWaitingCustomerCount = 3;
        public readonly float RandomTraitChance = 0.2f;

        /// <summary>
        /// The minimum time between two customer arrivals.
        /// </summary>
        public readonly TimeSpan CustomerCadence = TimeSpan.FromSeconds(7);
        /// <summary>
        /// How often Tick runs the full arrival check once the first wait is over.
        /// </summary>
        public readonly TimeSpan CustomerCheckInterval = TimeSpan.FromSeconds(3);
        public readonly TimeSpan PopulateWaitingAreaAfterPauseLength = TimeSpan.FromMinutes(2);
        public readonly int NumberOfWaitingAreaSpotsToLeaveFreeAfterPause = 1;
        public readonly float DelayBetweenCustomersEnteringAfterResume = 1f;

        public readonly float SpawnTimeoutInSeconds = 10f;
        
        private const int HOURS_BETWEEN_UNIQUE_CUSTOMERS = 32;

        /// <summary>
        /// Arrival priority is a queued VIP first, then a due or forced unique customer, then a
        /// random customer. The arrival time is recorded even if the VIP lookup returned null or
        /// the part load later times out.
        /// </summary>
        private void DoCustomerArrival(DateTime currentTime)
        {
            if (_vipManager.NextCustomerShouldBeVIP)
            {
                StartLoadingCustomer(ArriveVIPCustomer());
            }
            else if (NextCustomerShouldBeUnique() || ForceUniqueCustomer)
            {
                StartLoadingCustomer(ArriveUniqueCustomer());
            }
            else
            {
                StartLoadingCustomer();
            }

            _lastCustomerArrivalTime = currentTime;
        }
        
        public AnimationMode GetReactionForDraggingCat(CustomerInstance customer, CatInstance cat)
        {
            if (!CustomerDesiresDraggingCat(customer, cat))
            {
                return AnimationMode.Idle;
            }
            return AnimationMode.Excited;
        }
        
        /// <summary>
        /// False when either argument is null. A picky customer wants any cat whose first trait
        /// equals their first desired trait. Other customers want any cat, or only their
        /// DesiredCatID when they ask for a specific cat.
        /// </summary>
        public bool CustomerDesiresDraggingCat(CustomerInstance customer, CatInstance cat)
        {
            if (customer == null || cat == null)
            {
                return false;
            }
            if (customer.IsPicky)
            {
                return (cat.Data as CatItemData).Traits[0] == GetDesiredTraitsForCustomer(customer)[0];
            }
            else
            {
                return !customer.DesiresSpecificCat || cat.ItemID == customer.DesiredCatID;
            }
        }

        /// <summary>
        /// After the first wait, the checks are throttled to every 3 seconds and further held back
        /// until 7 seconds after the last arrival. For example, with an arrival at 12:00:00, checks
        /// at 12:00:03 and 12:00:06 return early and the one at 12:00:09 may trigger the next
        /// arrival.
        /// </summary>
        public void Tick()
        {
            if (CheckForCustomerArrival)
            {
                if (_firstTimeWait > 0)
                {
                    _firstTimeWait--;
                    return;
                }

                var currentTime = _timeManager.GetTime();
                if (currentTime <= _lastCustomerArrivalCheckTime + CustomerCheckInterval)
                    return;

                // The check time is updated before the cadence test, so the 3-second interval
                // restarts even when no arrival happens.
                _lastCustomerArrivalCheckTime = currentTime;

                if (currentTime <= _lastCustomerArrivalTime + CustomerCadence)
                    return;

                if (ShouldCustomerArrive())
                {
                    DoCustomerArrival(currentTime);
                }
            }
        }

        public bool CheckForCustomerArrival { get; set; }

        /// <summary>
        /// The pause-refill coroutine. It is stopped by OnGameUnpaused and by a successful spawn.
        /// </summary>
        private Task _customerLoadRoutine;

        /// <summary>
        /// True while a spawn or refill is in progress. ShouldCustomerArrive returns false while it
        /// is set.
        /// </summary>
        private bool _puttingCustomerIntoWorld;

        private WorldManager _worldManager;
        private DataManager _dataManager;
        private CustomerBehaviour.Factory _customerBehaviourFactory;
        private CatManager _catManager;
        private TimeManager _timeManager;
        private NavigationManager _navigationManager;
        private CollectibleManager _collectableManager;
        private VIPManager _vipManager;
        private StartableManager _startableManager;
        private WaitingAreaBounds _waitingAreaBounds;
        private ExpansionManager _expansionManager;
        private InventoryManager _inventoryManager;
        private InteractionManager _interactionManager;
        private MinigameManager _minigameManager;
        private LocalizationManager _localizationManager;
        private GamePauseManager _gamePauseManager;

        /// <summary>
        /// Game time of the last timed arrival, used for the cadence check.
        /// </summary>
        private DateTime _lastCustomerArrivalTime;
        /// <summary>
        /// Game time of the last arrival check, used for the check-interval throttle.
        /// </summary>
        private DateTime _lastCustomerArrivalCheckTime;

        /// <summary>
        /// When set, the next unique arrival uses this customer, and the field is then cleared.
        /// </summary>
        public UniqueCustomerData PendingUniqueCustomer;
        /// <summary>
        /// Makes the next timed arrival a unique customer even before the 32 hours have passed.
        /// ArriveUniqueCustomer clears it.
        /// </summary>
        public bool ForceUniqueCustomer;
    }
}
