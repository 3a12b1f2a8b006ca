/*
 * Tracks a timed membership state and its daily currency rewards, keeping dates in WorldManager
 * and reading the clock from TimeManager. Initialize registers the manager for startup and
 * per-tick calls and subscribes its own handlers to its events, then GameStarted caches the
 * unclaimed-day count, the days remaining and the current state. Each Tick does nothing until the
 * shop reports IAP ready, then compares fresh values with those caches, raises events on change
 * and ends membership once less than a day remains. Daily rewards are the DailyRewards amounts
 * multiplied by the whole days since the stored last-claimed date.
 */
using System.Collections.Generic;
using CatCafe.Enums;
using CatCafe.Instances;
using CatCafe.Interfaces;
using Zenject;
using UnityEngine;
using System;

namespace CatCafe.Managers
{
    public class FCMManager : IGameTickable, IGameStartable
    {
        /* Public Vars */

        public readonly List<ItemInfoInstance> DailyRewards = new List<ItemInfoInstance>
        {
            new ItemInfoInstance(Currency.HC, 10),
            new ItemInfoInstance(Currency.SC, 50),
            new ItemInfoInstance(Currency.Tokens, 100)
        };

        public readonly List<ItemInfoInstance> InstantRewards = new List<ItemInfoInstance>
        {
            new ItemInfoInstance(Currency.HC, 100),
            new ItemInfoInstance(Currency.SC, 500),
            new ItemInfoInstance(Currency.Tokens, 1000)
        };

        public readonly string RewardCatID = "CAT_027";
        public readonly int HoursOfFCMRenewal = 24;

        /* Private Vars */

        private TimeManager _timeManager;
        private WorldManager _worldManager;
        private StartableManager _startableManager;
        private ItemManager _itemManager;
        private CatManager _catManager;
        private DataManager _dataManager;
        private ShopManager _shopManager;
        private CollectibleManager _collectibleManager;

        /// <summary>
        /// Whole days since the last claim, as last seen; Tick raises a reward update only when the
        /// live count rises above this value.
        /// </summary>
        private long _daysCurrencyRewardLeftUnclaimed;
        /// <summary>
        /// Seeded in GameStarted from the truncated TimeSpan.Days, but Tick compares it with the
        /// rounded-up count: with 2.5 days left this holds 2, the tick sees 3, and a day tick-over
        /// event fires on the first tick.
        /// </summary>
        private int _fcmDaysRemaining;
        /// <summary>
        /// Changed only by HandleFCMStatusChanged, so it follows the OnFCMStatusChanged event.
        /// </summary>
        private FCMState _fcmState;
        
        /* events */

        public event CurrencyRewardStatusUpdatedHandler OnCurrencyRewardStatusUpdated;
        
        public event FCMDayTickOverHandler OnFCMDayTickOver;

        public event FCMEndedHandler OnFCMEnded;

        public event FCMStatusChangedHandler OnFCMStatusChanged;

        [Inject]
        private void Initialize(TimeManager timeManager, WorldManager worldManager, StartableManager startableManager,
            ItemManager itemManager, CatManager catManager, DataManager dataManager, ShopManager shopManager, CollectibleManager collectibleManager)
        {
            _timeManager = timeManager;
            _worldManager = worldManager;
            _startableManager = startableManager;
            _itemManager = itemManager;
            _catManager = catManager;
            _dataManager = dataManager;
            _shopManager = shopManager;
            _collectibleManager = collectibleManager;

            // Without these registrations GameStarted and Tick are never called and no caches or
            // events update.
            _startableManager.RegisterForStartup(this);
            _startableManager.RegisterForTickUpdates(this);

            // The events are raised without null checks; these subscriptions give each one a
            // handler before any raise, and they keep the cached fields in step.
            OnCurrencyRewardStatusUpdated += HandleNewCurrencyRewardAvailable;
            OnFCMDayTickOver += HandleOnFCMDayTickOver;
            OnFCMEnded += HandleFCMEnded;
            OnFCMStatusChanged += HandleFCMStatusChanged;
        }

        public void GameStarted()
        {
            _daysCurrencyRewardLeftUnclaimed = GetNumDaysBonusCurrencyLeftUnclaimed();
            _fcmDaysRemaining = GetRemainingFCMTime().Days;
            // Raising this event also refreshes _daysCurrencyRewardLeftUnclaimed through
            // HandleNewCurrencyRewardAvailable.
            OnCurrencyRewardStatusUpdated(GetUnclaimedCurrencyRewards());
            _fcmState = GetCurrentFCMState();
        }

        #region Public Methods

        public void RenewFCMForDays(int days)
        {
            _worldManager.SetFCMActiveStatus(true);
            // The -1 day offset backdates the last-claimed date, so a new member can have a day of
            // rewards waiting at once rather than after the first midnight.
            UpdateBonusCurrencyClaimedDate(_timeManager.GetLocalisedTime(), -1);
            UpdateFCMStartedDate(_timeManager.GetLocalisedTime());
            // Stores the day count only; the expiry is later derived as the renewal date plus this
            // many days.
            _worldManager.RenewFCMForDays(days);
            OnCurrencyRewardStatusUpdated(GetUnclaimedCurrencyRewards());
            _shopManager.ForceReloadShop();
        }

        public void AppendDaysToFCM(int days)
        {
            Debug.LogFormat("Appending days: {0}", days);
            
            // A current member keeps the original renewal date and gains days on top: 30 days
            // renewed plus 7 appended stores 37. Anyone else starts a fresh term of just the
            // appended days.
            if(IsPlayerFCM())
                _worldManager.RenewFCMForDays(_worldManager.GetFCMDaysRenewedFor() + days);
            else
                RenewFCMForDays(days);
        }

        public void EndFCM()
        {
            _worldManager.SetFCMActiveStatus(false);
            // Starts the renewal window that GetCurrentFCMState reports as AwaitingRenewal for
            // HoursOfFCMRenewal hours.
            _worldManager.SetFCMRenewalCountdownDate(_timeManager.Midnight(_timeManager.GetLocalisedTime()));
            
            // Accrued rewards are paid out before the claimed date is reset below, so ending
            // membership does not drop them; GiveItem gets false here, where
            // ClaimInstantCurrencyReward passes true.
            List<ItemInfoInstance> rewardsToSoftGive = GetUnclaimedCurrencyRewards();

            foreach (ItemInfoInstance item in rewardsToSoftGive)
            {
                _itemManager.GiveItem(item, false);
            }
            
            UpdateCurrencyClaimedDate();
            OnFCMEnded();
        }

        public void WipeFCM()
        {
            // Unlike EndFCM, this pays out no accrued rewards and sets no renewal countdown date.
            _worldManager.WipeFCM();
            OnFCMEnded();
        }

        #endregion

        #region Events

        private void HandleNewCurrencyRewardAvailable(List<ItemInfoInstance> availableRewards)
        {
            _daysCurrencyRewardLeftUnclaimed = GetNumDaysBonusCurrencyLeftUnclaimed();
        }

        private void HandleFCMEnded() { }

        private void HandleFCMStatusChanged(FCMState newState)
        {
            _fcmState = newState;
        }

        public void HandleOnFCMDayTickOver(int daysLeft) { }

        #endregion

        #region Util Methods

        public void UpdateCurrencyClaimedDate()
        {
            UpdateBonusCurrencyClaimedDate(_timeManager.GetLocalisedTime());
            // Set directly rather than recomputed, so the event raised next reports zero-quantity
            // rewards.
            _daysCurrencyRewardLeftUnclaimed = 0;
            OnCurrencyRewardStatusUpdated(GetUnclaimedCurrencyRewards());
        }

        public void ClaimInstantCurrencyReward()
        {
            foreach(ItemInfoInstance item in InstantRewards) 
            {
                // Grants the full InstantRewards list on every call; nothing here limits how often
                // it runs.
                _itemManager.GiveItem(item, true);
            }
        }

        public void UpdateBonusCurrencyClaimedDate(DateTime date, int dayOffset = 0)
        {
            // Dates are stored through TimeManager.Midnight, so the day counts computed from them
            // are measured from that value rather than from the exact claim time.
            _worldManager.SetFCMLastBonusCurrencyClaimedDate(_timeManager.Midnight(date, dayOffset));
        }

        public void UpdateFCMStartedDate(DateTime time, int dayOffset = 0)
        {
            _worldManager.SetFCMLastRenewalDate(_timeManager.Midnight(time, dayOffset));
        }

        public DateTime GetFCMExpirationDate()
        {
            // Expiry is the stored renewal date plus the renewed day count, for example a renewal
            // date plus 30 days.
            return _worldManager.GetFCMLastRenewalDate() + TimeSpan.FromDays(_worldManager.GetFCMDaysRenewedFor());
        }

        public TimeSpan GetRemainingFCMTime()
        {
            return GetFCMExpirationDate() - _timeManager.GetLocalisedTime();
        }

        public int GetPortionalDaysOfMembershipRemaining()
        {
            TimeSpan timeRemaining = GetRemainingFCMTime();
            if (timeRemaining <= TimeSpan.Zero)
                return 0;

            // Rounds any partial day up: 0.2 days left gives 1, 4.7 gives 5, and an exact 2.0
            // gives 3. Zero or negative time gives 0.
            return (int) timeRemaining.TotalDays + 1;
        }

        public long GetNumDaysBonusCurrencyLeftUnclaimed()
        {
            // TimeSpan.Days drops the fraction, so 47 hours counts as 1 day; a claimed date later
            // than now gives a negative count.
            return (_timeManager.GetLocalisedTime() - _worldManager.GetFCMLastBonusCurrencyClaimedDate()).Days;
        }

        public List<ItemInfoInstance> GetUnclaimedCurrencyRewards()
        {
            List<ItemInfoInstance> rewards = new List<ItemInfoInstance>();
            foreach (ItemInfoInstance item in DailyRewards)
            {
                // Scales each daily amount by the unclaimed days: 3 days gives 30 HC, 150 SC and
                // 300 Tokens. Zero days yields entries with quantity 0, not an empty list.
                rewards.Add(new ItemInfoInstance(item.Currency, item.Quantity * (int)GetNumDaysBonusCurrencyLeftUnclaimed()));
            }
            return rewards;
        }

        public bool DailyCurrencyIsAvailable()
        {
            bool hasAvailable = false;
            // Non-members always get false, even if unclaimed quantities are positive.
            if (IsPlayerFCM())
            {
                var rewards = GetUnclaimedCurrencyRewards();
                foreach(var reward in rewards)
                {
                    if (reward.Quantity > 0)
                        hasAvailable = true;
                }
            }
            return hasAvailable;
        }

        public bool IsPlayerFCM()
        {
            return _worldManager.GetIsPlayerFCM();
        }

        public FCMState GetCurrentFCMState()
        {
            if (IsPlayerFCM())
                return FCMState.Member;
            
            // After membership ends the player counts as AwaitingRenewal until the countdown date
            // plus 24 hours, and as NonMember after that.
            if (_timeManager.GetLocalisedTime() < _worldManager.GetFCMRenewalCountdownDate() + TimeSpan.FromHours(HoursOfFCMRenewal))
                return FCMState.AwaitingRenewal;
            
            return FCMState.NonMember;
        }

        #endregion

        #region Interfaces

        public void Tick()
        {
            // Prevent Updates until IAP is ready
            if (!_shopManager.IAPManagerIsInitialised())
                return;

            // Are we fcm?
            int remainingFCMDaysRounded = GetPortionalDaysOfMembershipRemaining();
            // Read before any EndFCM call below, so on the tick that ends membership this still
            // says Member.
            FCMState currentFcmState = GetCurrentFCMState();
           
            // Have we got new rewards
            if (GetNumDaysBonusCurrencyLeftUnclaimed() > _daysCurrencyRewardLeftUnclaimed)
            {
                OnCurrencyRewardStatusUpdated(GetUnclaimedCurrencyRewards());
            }

            if (remainingFCMDaysRounded != _fcmDaysRemaining)
            {
                _fcmDaysRemaining = remainingFCMDaysRounded;
                OnFCMDayTickOver(remainingFCMDaysRounded);
            }

            // If days gone by, but player is still FCM, trigger expiry
            if (remainingFCMDaysRounded < 1 && IsPlayerFCM())
            {
                // On this tick currentFcmState and _fcmState both still say Member, so the status
                // change to AwaitingRenewal is raised on the following tick.
                EndFCM();
            }

            if (currentFcmState != _fcmState)
            {
                OnFCMStatusChanged(currentFcmState);
            }
        }

        #endregion

        
        /// <summary>
        /// Signatures for the four events above; each one is also handled inside this class.
        /// </summary>
        public delegate void CurrencyRewardStatusUpdatedHandler(List<ItemInfoInstance> availableRewards);
        public delegate void FCMDayTickOverHandler(int daysRemaining);
        public delegate void FCMEndedHandler();
        public delegate void FCMStatusChangedHandler(FCMState newState);
    }
}
