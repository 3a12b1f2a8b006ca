using System;
using System.Collections.Generic;
using System.Linq;
using CatCafe.Injection;
using CatCafe.Instances;
using Unity.Notifications.Android;
using UnityEngine;
using Zenject;

namespace CatCafe.Managers
{
    /// <summary>
    /// Keeps the game's local notifications: when the game goes to the background it schedules
    /// one for each thing that will be ready while the player is away (the customers' sessions
    /// all done, each started basket open, the next free basket), and when the game comes back it
    /// cancels them. Nothing is scheduled before Setup has registered the player for
    /// notifications, when GlobalSettings.Notifications is off, or for a kind the player turned
    /// off in the settings. The player's choices are kept in PlayerPrefs.
    /// </summary>
    public class PushNotificationManager
    {
        private const string REGISTERED_KEY = "NotificationsRegistered";
        private const string ALLOW_CUSTOMER_KEY = "AllowCustomerNotifications";
        private const string ALLOW_BASKET_KEY = "AllowBasketNotifications";
        private const string ALLOW_FREE_BASKET_KEY = "AllowFreeBasketNotifications";

        private const string CUSTOMERS_DONE_MESSAGE = "NOTIFICATION_CUSTOMERS_DONE";
        private const string BASKET_READY_MESSAGE = "NOTIFICATION_BASKET_READY";
        private const string FREE_BASKET_READY_MESSAGE = "NOTIFICATION_FREE_BASKET_READY";

        private const string CHANNEL_ID = "catcafe";

        public enum NotificationType
        {
            CustomersDone,
            BasketReady,
            FreeBasketReady
        }

        /// <summary>
        /// What the device is told to show, and when (device local time).
        /// </summary>
        public class LocalNotification
        {
            public NotificationType Type;
            public string Message;
            public DateTime FireTime;
        }

        private readonly List<LocalNotification> _scheduled = new List<LocalNotification>();

        private GlobalSettings _globalSettings;
        private WorldManager _worldManager;
        private DeliveryManager _deliveryManager;
        private LocalizationManager _localizationManager;

        public bool AllowCustomerNotifications { get; private set; }
        public bool AllowBasketNotifications { get; private set; }
        public bool AllowFreeBasketNotifications { get; private set; }

        public IList<LocalNotification> ScheduledNotifications { get { return _scheduled.AsReadOnly(); } }

        [Inject]
        private void Initialise(GlobalSettings globalSettings, WorldManager worldManager, DeliveryManager deliveryManager,
            LocalizationManager localizationManager, GamePauseManager gamePauseManager)
        {
            _globalSettings = globalSettings;
            _worldManager = worldManager;
            _deliveryManager = deliveryManager;
            _localizationManager = localizationManager;

            AllowCustomerNotifications = PlayerPrefs.GetInt(ALLOW_CUSTOMER_KEY, 1) == 1;
            AllowBasketNotifications = PlayerPrefs.GetInt(ALLOW_BASKET_KEY, 1) == 1;
            AllowFreeBasketNotifications = PlayerPrefs.GetInt(ALLOW_FREE_BASKET_KEY, 1) == 1;

            gamePauseManager.OnGamePaused += ScheduleNotifications;
            gamePauseManager.OnGameResumed += CancelAllNotifications;
        }

        private bool IsRegistered
        {
            get { return PlayerPrefs.GetInt(REGISTERED_KEY, 0) == 1; }
        }

        /// <summary>
        /// Registers the player for notifications, once they have seen what a basket takes; from
        /// then on every trip to the background schedules them. scheduleNow schedules at once as
        /// well.
        /// </summary>
        public void Setup(bool scheduleNow)
        {
            if (!_globalSettings.Notifications)
            {
                return;
            }

            PlayerPrefs.SetInt(REGISTERED_KEY, 1);
            PlayerPrefs.Save();
            AndroidNotificationCenter.RegisterNotificationChannel(new AndroidNotificationChannel(CHANNEL_ID, "Notifications", "", Importance.Default));

            if (scheduleNow)
            {
                ScheduleNotifications();
            }
        }

        public void CancelAllNotifications()
        {
            _scheduled.Clear();
            AndroidNotificationCenter.CancelAllScheduledNotifications();
        }

        public void ToggleCustomerNotifications(bool allow)
        {
            AllowCustomerNotifications = allow;
            SaveChoice(ALLOW_CUSTOMER_KEY, NotificationType.CustomersDone, allow);
        }

        public void ToggleBasketNotifications(bool allow)
        {
            AllowBasketNotifications = allow;
            SaveChoice(ALLOW_BASKET_KEY, NotificationType.BasketReady, allow);
        }

        public void ToggleFreeBasketNotifications(bool allow)
        {
            AllowFreeBasketNotifications = allow;
            SaveChoice(ALLOW_FREE_BASKET_KEY, NotificationType.FreeBasketReady, allow);
        }

        private void SaveChoice(string key, NotificationType type, bool allow)
        {
            PlayerPrefs.SetInt(key, allow ? 1 : 0);
            PlayerPrefs.Save();
            if (!allow)
            {
                _scheduled.RemoveAll(n => n.Type == type);
            }
        }

        /// <summary>
        /// Replaces whatever was scheduled with one notification per thing that is still to come.
        /// The waits are measured on the game's clock and counted from the device's time now.
        /// </summary>
        private void ScheduleNotifications()
        {
            CancelAllNotifications();
            if (!_globalSettings.Notifications || !IsRegistered)
            {
                return;
            }

            if (AllowCustomerNotifications)
            {
                // One notification when the last customer's session ends.
                List<CatInteractionInstance> running = _worldManager.GetAllCatInteractions().Where(i => !i.InteractionHasConcluded).ToList();
                if (running.Count > 0)
                {
                    Schedule(NotificationType.CustomersDone, CUSTOMERS_DONE_MESSAGE, running.Max(i => i.GetTimeLeftInInteraction()));
                }
            }

            if (AllowBasketNotifications)
            {
                foreach (DeliveryInstance delivery in _deliveryManager.EarnedDeliveries.Where(d => d.TimerIsCountingDown))
                {
                    Schedule(NotificationType.BasketReady, BASKET_READY_MESSAGE, _deliveryManager.GetTimeRemainingForDelivery(delivery));
                }
            }

            if (AllowFreeBasketNotifications && _deliveryManager.IsPlayerEligibleForFreeDeliveries)
            {
                Schedule(NotificationType.FreeBasketReady, FREE_BASKET_READY_MESSAGE, _deliveryManager.GetTimeUntilNextFreeDelivery());
            }
        }

        private void Schedule(NotificationType type, string messageKey, TimeSpan wait)
        {
            // Something already due needs no notification: the player sees it on return.
            if (wait <= TimeSpan.Zero)
            {
                return;
            }

            var notification = new LocalNotification
            {
                Type = type,
                Message = _localizationManager.GetString(messageKey),
                FireTime = DateTime.Now + wait
            };
            _scheduled.Add(notification);
            AndroidNotificationCenter.SendNotification(new AndroidNotification { Text = notification.Message, FireTime = notification.FireTime }, CHANNEL_ID);
        }
    }
}
