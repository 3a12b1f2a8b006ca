/*
 * Schedules and launches minigames by type from a settings list. Each type has a countdown timer
 * that Tick lowers every frame, and when the timer drops below zero the type joins a pending list.
 * A pending type is attempted only when no minigame is active or waiting and, except for
 * OpenCompartments, some instance has registered for it. A successful attempt resets the timer to
 * the full cadence and starts a coroutine that waits a short per-type delay before handing off to
 * a cat's or customer's AI or to the initiator manager. The waiting and active flags stop Tick
 * from starting another one until DestroyMinigame clears them. InitializeMinigameStates must run
 * once before Tick, registration or the play check, because they index the dictionaries it fills.
 */
using CatCafe.AI;
using CatCafe.Enums;
using CatCafe.Instances;
using CatCafe.Minigames;
using CatCafe.UIControllers;
using Runaway.Extensions;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Zenject;
using static CatCafe.Managers.InventoryManager;

namespace CatCafe.Managers
{
    public class MinigameManager : ITickable
    {
        private TimeManager                  _timeManager;
        private InputBlockerManager          _inputBlockerManager;
        private MinigameController           _minigameController;
        private DataManager                  _dataManager;
        private InventoryManager             _inventoryManager;
        private MinigameInitiatorManager     _minigameInitiatorManager;
        private WorldManager                 _worldManager;
        private List<MinigameSettings> _minigameSettings = new List<MinigameSettings>();

        // Available instances to use to play minigames
        Dictionary<MinigameType, TimeSpan> _minigameTimers = new Dictionary<MinigameType, TimeSpan>();
        /// <summary>
        /// Per-type list of instances that registered as able to host that minigame;
        /// RegisterForMinigame keeps each instance at most once, and StartMinigame picks one at
        /// random.
        /// </summary>
        Dictionary<MinigameType, List<ItemInstance>> _minigameAvailableInstances = new Dictionary<MinigameType, List<ItemInstance>>();
        /// <summary>
        /// Types whose timer went below zero, in the order they expired; Tick retries each one
        /// every frame until AttemptToStartMinigame succeeds and removes it.
        /// </summary>
        List<MinigameType> _pendingMinigames = new List<MinigameType>();

        /// <summary>
        /// Set by CheckIfPlayerEligibleForMinigames when the player level is below
        /// strictMinigameLevelReq; while true, Tick returns at once, so every timer freezes and
        /// nothing starts.
        /// </summary>
        public bool StopMinigames;
        public  bool IsMinigameWaitingToStart { get; private set; }
        public bool IsMinigameActive { get; private set; }
        
        /// <summary>
        /// Seconds kept as the shortest randomised timer: GetRandomReduceTime never cuts more than
        /// Cadence minus this value.
        /// </summary>
        private float minResetCooldown = 30f;
        /// <summary>
        /// Compared with GetPlayerLevel as a float, so a level of 2 is below it and 3 is not.
        /// </summary>
        private float strictMinigameLevelReq = 2.5f;
        
        [Inject]
        public void Initialise(TimeManager           timeManager,
                               InputBlockerManager          inputBlockerManager,
                               MinigameController           minigameController,
                               DataManager                  dataManager,
                               InventoryManager             inventoryManager,
                               MinigameInitiatorManager     minigameInitiatorManager,
                               WorldManager                 worldManager)
        {
            _timeManager = timeManager;
            _inputBlockerManager = inputBlockerManager;
            _minigameController = minigameController;
            _dataManager = dataManager;
            _inventoryManager = inventoryManager;
            _minigameInitiatorManager = minigameInitiatorManager;
            _worldManager = worldManager;
            // Subscribed here so every XP change reruns the level checks.
            _inventoryManager.OnCurrencyModified += HandleCurrencyModified;
        }

        #region Minigame State

        /// <summary>
        /// Also set by AttemptToStartMinigame and StartMinigame; while true, Tick neither counts
        /// down timers nor starts another minigame.
        /// </summary>
        public void SetMinigameWaitingToStart(bool isWaiting)
        {
            IsMinigameWaitingToStart = isWaiting;
        }

        #endregion
        
        #region Timers

        /// <summary>
        /// Must run once, after the settings database is loaded and before Tick: Dictionary.Add
        /// throws on a second call for a type already present, and Tick, registration and the play
        /// check index these dictionaries by type.
        /// </summary>
        public void InitializeMinigameStates()
        {
            _minigameSettings = _dataManager.MinigameSettingsDB.Items.ToList();

            foreach (var minigameSetting in _minigameSettings)
            {
                // Computed for every type but only used by the else branch.
                TimeSpan resetTimeDecrease = GetRandomReduceTime(minigameSetting.Cadence);

                if (minigameSetting.Type == MinigameType.OpenCompartments)
                {
                    // Last play time minus now is negative once that time has passed, so the
                    // cooldown is the cadence minus the elapsed seconds: with a cadence of 600 and
                    // a last play 590 seconds ago, the timer starts at 10 seconds. The int cast
                    // drops fractional seconds.
                    TimeSpan timeDiff = _worldManager.GetLastVideoMinigamePlayTime().Subtract(_timeManager.GetTime());
                    TimeSpan cooldown = TimeSpan.FromSeconds((int)timeDiff.TotalSeconds) + TimeSpan.FromSeconds(_dataManager.MinigameSettingsDB.Items.FirstOrDefault(i => i.Type == MinigameType.OpenCompartments).Cadence);
                    _minigameTimers.Add(minigameSetting.Type, cooldown);
                }
                else
                {
                    // The random cut spreads first triggers apart: a cadence of 120 gives a timer
                    // anywhere from 30 to 120 seconds.
                    _minigameTimers.Add(minigameSetting.Type, TimeSpan.FromSeconds(minigameSetting.Cadence) - resetTimeDecrease);
                }
                
                // Every loaded type gets an empty list, so the indexers elsewhere always find a
                // key for it.
                _minigameAvailableInstances.Add(minigameSetting.Type, new List<ItemInstance>());
            }
        }

        /// <summary>
        /// Re-randomises every timer as at start-up without touching registered instances; the
        /// OpenCompartments entry is then overwritten with the value derived from its last play
        /// time.
        /// </summary>
        public void ResetMinigameTimers()
        {
            foreach (var minigameSetting in _minigameSettings)
            {
                TimeSpan resetTimeDecrease = GetRandomReduceTime(minigameSetting.Cadence);
                _minigameTimers[minigameSetting.Type] = TimeSpan.FromSeconds(minigameSetting.Cadence) - resetTimeDecrease;

                if (minigameSetting.Type == MinigameType.OpenCompartments)
                {
                    TimeSpan timeDiff = _worldManager.GetLastVideoMinigamePlayTime().Subtract(_timeManager.GetTime());
                    TimeSpan cooldown = TimeSpan.FromSeconds((int)timeDiff.TotalSeconds) + TimeSpan.FromSeconds(_dataManager.MinigameSettingsDB.Items.FirstOrDefault(i => i.Type == MinigameType.OpenCompartments).Cadence);
                    _minigameTimers[minigameSetting.Type] = cooldown;
                }
            }
        }

        /// <summary>
        /// Returns a random cut between zero and Cadence minus minResetCooldown seconds; a cadence
        /// of 20 gives -10, clamped to 0, so Range(0, 0) returns 0 and the timer keeps its full 20
        /// seconds.
        /// </summary>
        private TimeSpan GetRandomReduceTime(float minigameCadence)
        {
            float remainingCadence = minigameCadence - minResetCooldown;
              if (remainingCadence < 0f)
              {
                  remainingCadence = 0f;
              }
              return TimeSpan.FromSeconds(UnityEngine.Random.Range(0f, remainingCadence));
        }
        #endregion

        #region Create

        /// <summary>
        /// Marks a minigame as running and adds an input-blocking layer over HUD and world; every
        /// CreateMinigame overload goes through here before showing the menu.
        /// </summary>
        private void ActivateMinigame()
        {
            IsMinigameActive = true;
            _inputBlockerManager.CreateBlockingLayer(BlockerLayer.HUDandWorld, true);
        }

        public void CreateMinigame(CustomerInstance customerInstance, MinigameType type)
        {
            ActivateMinigame();
            _minigameController.ShowMenu(customerInstance, type);
        }

        public void CreateMinigame(CatInstance catInstance, MinigameType type)
        {
           ActivateMinigame();
            _minigameController.ShowMenu(catInstance, type);
        }

        public void CreateMinigame(MinigameInitiatorInstance initiatorInstance)
        {
            ActivateMinigame();
            _minigameController.ShowMenu(initiatorInstance);
        }
        #endregion

        #region Destroy

        /// <summary>
        /// Clears both the active and waiting flags, so Tick can count down and start minigames
        /// again on the next frame; giveReward picks whether the controller grants the reward
        /// before closing.
        /// </summary>
        public void DestroyMinigame(bool giveReward = true)
        {
            IsMinigameActive = false;
            SetMinigameWaitingToStart(false);

            if (giveReward)
            {
                _minigameController.GiveRewardAndKill();
            }
            else
            {
                _minigameController.KillNoReward();
            }
        }

        #endregion

        #region Tasks

        /// <summary>
        /// Only reached from Tick, for types already in the pending list.
        /// </summary>
        private void AttemptToStartMinigame(MinigameType minigameType)
        {
            if (CheckIfMinigameCanBePlayed(minigameType))
            {
                // Set before the delay so Tick and CheckIfMinigameCanBePlayed block other attempts
                // while this one waits.
                SetMinigameWaitingToStart(true);

                // The new timer is the full cadence, without the random cut used at start-up, and
                // the type leaves the pending list so it is not attempted again.
                _minigameTimers[minigameType] = GetCadenceForMinigameType(minigameType);
                _pendingMinigames.Remove(minigameType);

                TimeSpan delay = GetDelayForMinigameType(minigameType);
                UnityTaskManager.Task.Create(StartMinigameWithDelay(minigameType, delay), addToStartOfList: true);
            }
        }

        /// <summary>
        /// Sets the waiting flag again and dispatches by type: cat and customer types each pick a
        /// random registered instance and pass the type to its AI, while OpenCompartments asks the
        /// initiator manager for an initiator.
        /// </summary>
        public void StartMinigame(MinigameType minigameType)
        {
            SetMinigameWaitingToStart(true);
            
            switch (minigameType)
            {
                case MinigameType.Brush:
                case MinigameType.CleanPawPrints:
                case MinigameType.GiveCatTreat:
                case MinigameType.CatToy:
                case MinigameType.ThrowCatTreat:
                StartMinigame(_minigameAvailableInstances[minigameType].RandomItem() as CatInstance, minigameType);
                    break;
                case MinigameType.OpenCompartments:
                    StartOpenCompartmentsMinigame();
                    break;
                case MinigameType.Coffee:
                case MinigameType.MakeSalad:
                case MinigameType.MakeSundae:
                case MinigameType.MakeSmoothie:
                case MinigameType.MakeWaffles:
                StartMinigame(_minigameAvailableInstances[minigameType].RandomItem() as CustomerInstance, minigameType);
                    break;
                // Nothing starts for ScrubHairball or other types, so the waiting flag is cleared.
                case MinigameType.ScrubHairball:
                default:
                    SetMinigameWaitingToStart(false);
                    break;
            }
        }

        public void StartOpenCompartmentsMinigame()
        {
            _minigameInitiatorManager.CreateMinigameInitiator();
        }

        /// <summary>
        /// These overloads without a type call the AI's parameterless StartWaitingForMinigame; the
        /// dispatch in StartMinigame(MinigameType) uses the typed overloads below.
        /// </summary>
        public void StartMinigame(CatInstance cat)
        {
            (cat.Behaviour.AI as CatAI).StartWaitingForMinigame();
        }

        public void StartMinigame(CustomerInstance customer)
        {
            (customer.Behaviour.AI as CustomerAI).StartWaitingForMinigame();
        }

        public void StartMinigame(CatInstance cat, MinigameType minigameType)
        {
            (cat.Behaviour.AI as CatAI).StartWaitingForMinigame(minigameType);
            
        }

        public void StartMinigame(CustomerInstance customer, MinigameType minigameType)
        {
            (customer.Behaviour.AI as CustomerAI).StartWaitingForMinigame(minigameType);
        }

        /// <summary>
        /// Waits in TimeManager time, checked once per frame: a 3 second delay ends on the first
        /// frame where the game time is at least 3 seconds past the start.
        /// </summary>
        public IEnumerator StartMinigameWithDelay(MinigameType minigameType, TimeSpan delay)
        {
            var targetTime = _timeManager.GetTime() + delay;

            while (_timeManager.GetTime() < targetTime )
        {
            yield return 0;
        }

        // After waiting the required time, we double check there is still an instance available (otherwise we reset the cadence time)
        if(_minigameAvailableInstances[minigameType].Count > 0 || minigameType == MinigameType.OpenCompartments)
        {
            StartMinigame(minigameType);
        }
        else
        {
            // Clearing the flag lets Tick run again, but the timer was already reset to the full
            // cadence, so this type waits a whole cadence before its next try.
            SetMinigameWaitingToStart(false);
        }
    }

        #endregion

        #region Registration

        /// <summary>
        /// A level below 2.5 halts all scheduling through StopMinigames; otherwise each setting's
        /// MinPlayerLevel decides whether Tick handles it. The flag is written onto the setting
        /// objects taken from the settings database.
        /// </summary>
        public void CheckIfPlayerEligibleForMinigames()
        {
            float playerLevel = _inventoryManager.GetPlayerLevel();
            StopMinigames = playerLevel < strictMinigameLevelReq;

            foreach (var minigame in _minigameSettings)
            {
                minigame.PlayerMeetsLevelRequirement = playerLevel >= minigame.MinPlayerLevel;
            }
        }

        public void RegisterForMinigame(MinigameType minigameType, ItemInstance instance)
        {
            // The Contains check keeps an instance listed once per type, so repeated registration
            // does not raise its chance of being picked.
            if(!_minigameAvailableInstances[minigameType].Contains(instance))
            {
                _minigameAvailableInstances[minigameType].Add(instance);
            }
        }

        /// <summary>
        /// Removes the instance from every type's list in one pass; lists that lack it are left as
        /// they are.
        /// </summary>
        public void DeregisterForAllMinigames(ItemInstance itemInstance)
        {
            foreach (var kvp in _minigameAvailableInstances)
            {
                if (kvp.Value.Contains(itemInstance))
                {
                    kvp.Value.Remove(itemInstance);
                }
            }
        }

        public void DeregisterForMinigame(MinigameType minigameType, ItemInstance instance)
        {
            // List.Remove returns false and changes nothing if the instance is not listed.
            _minigameAvailableInstances[minigameType].Remove(instance);
        }

        #endregion

        /// <summary>
        /// All three conditions must hold; OpenCompartments needs no registered instance because
        /// its initiator comes from the initiator manager.
        /// </summary>
        public bool CheckIfMinigameCanBePlayed(MinigameType minigameType)
        {
            bool noMinigameActive   = !IsMinigameActive;
            bool noMinigameToStart  = !IsMinigameWaitingToStart;
            bool hasInstances       = _minigameAvailableInstances[minigameType].Count > 0;

            if (minigameType == MinigameType.OpenCompartments)
                hasInstances = true;

            return noMinigameActive &&
                noMinigameToStart &&
                hasInstances;
        }

        /// <summary>
        /// FirstOrDefault finds the matching setting; callers pass only types from
        /// _pendingMinigames, which Tick fills from this same settings list, so a match exists.
        /// </summary>
        private TimeSpan GetCadenceForMinigameType(MinigameType minigameType)
        {
            return TimeSpan.FromSeconds
            (
                _minigameSettings.Where
                (
                    i => i.Type == minigameType
                ).FirstOrDefault().Cadence
            );
        }

        /// <summary>
        /// Seconds to wait after an attempt: 1 to 4 for Brush, GiveCatTreat, Coffee, MakeSalad,
        /// MakeSmoothie and MakeWaffles, 5 to 10 for OpenCompartments and MakeSundae, and 0 for
        /// CleanPawPrints and every other type.
        /// </summary>
        private TimeSpan GetDelayForMinigameType(MinigameType minigameType)
        {
            float seconds = 0f;

            switch (minigameType)
            {
                case MinigameType.Brush:
                case MinigameType.GiveCatTreat:
                    seconds = UnityEngine.Random.Range(1f, 4f);
                    break;
                case MinigameType.Coffee:
                case MinigameType.MakeSalad:
                case MinigameType.MakeSmoothie:
                case MinigameType.MakeWaffles:
                    seconds = UnityEngine.Random.Range(1f, 4f);
                    break;
                case MinigameType.OpenCompartments:
                    seconds = UnityEngine.Random.Range(5f, 10f);
                    break;
                case MinigameType.MakeSundae:
                    seconds = UnityEngine.Random.Range(5f, 10f);
                    break;
                case MinigameType.CleanPawPrints:
                    break;
                default:
                    seconds = 0f;
                    break;
            }

            return TimeSpan.FromSeconds(seconds);
        }

        /// <summary>
        /// Only XP transactions matter here, since player level drives the eligibility flags.
        /// </summary>
        private void HandleCurrencyModified(TransactionReceiptInstance receipt)
        {
            var currency = receipt.TransactionInstance.Currency;

            switch (currency)
            {
                case Currency.XP:
                    CheckIfPlayerEligibleForMinigames();
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Runs every frame through Zenject. Timers move only for enabled, level-eligible types,
        /// and only while no minigame is waiting or active.
        /// </summary>
        public void Tick()
        {
            if (StopMinigames)
            {
                return;
            }
            foreach (var minigameSetting in _minigameSettings)
            {
                if(minigameSetting.Enabled && minigameSetting.PlayerMeetsLevelRequirement)
                {
                    if(!IsMinigameWaitingToStart && !IsMinigameActive)
                    {
                        // While any minigame is pending, a type's timer pauses unless instances
                        // are registered for it, so only types that could start keep counting.
                        if (!_pendingMinigames.Any() || _minigameAvailableInstances[minigameSetting.Type].Any())
                        {
                            if (minigameSetting.Type == MinigameType.OpenCompartments)
                            {
                                // OpenCompartments is never counted down; its timer is recomputed
                                // from the last play time each frame, so it expires once Cadence
                                // seconds have passed since that play.
                                TimeSpan timeDiff = _worldManager.GetLastVideoMinigamePlayTime().Subtract(_timeManager.GetTime());
                                TimeSpan newTimer = TimeSpan.FromSeconds((int)timeDiff.TotalSeconds) + TimeSpan.FromSeconds(_dataManager.MinigameSettingsDB.Items.FirstOrDefault(i => i.Type == MinigameType.OpenCompartments).Cadence);
                                _minigameTimers[minigameSetting.Type] = newTimer;
                            }
                            else
                            {
                                // Time.deltaTime is the frame's scaled duration, so these timers
                                // follow Unity time while OpenCompartments follows TimeManager.
                                _minigameTimers[minigameSetting.Type] -= TimeSpan.FromSeconds(Time.deltaTime);
                            }
                        }
                    }
                    // Checked even while a minigame is waiting or active, so an expired type is
                    // queued once and stays queued until an attempt succeeds.
                    if (!_pendingMinigames.Contains(minigameSetting.Type) && _minigameTimers[minigameSetting.Type] < TimeSpan.Zero)
                    {
                        _pendingMinigames.Add(minigameSetting.Type);
                    }
                }
            }
            // Each pending type is tried in order; the first that starts sets the waiting flag,
            // which makes CheckIfMinigameCanBePlayed refuse the rest this frame.
            for (int i = 0; i < _pendingMinigames.Count; i++)
            {
                AttemptToStartMinigame(_pendingMinigames[i]);
            }
        }
    }
}
