// Stand-in for the device's local notification service (Unity Mobile Notifications, Android): nothing is shown;
// prints what is scheduled, when, and each cancel.
using System;

namespace Unity.Notifications.Android
{
    public enum Importance
    {
        /// <summary>
        /// Only Default here; the Unity package also has None, Low and High.
        /// </summary>
        Default = 3,
    }

    public class AndroidNotificationChannel
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public Importance Importance { get; set; }

        public AndroidNotificationChannel(string id, string name, string description, Importance importance)
        {
            Id = id;
            Name = name;
            Description = description;
            Importance = importance;
        }
    }

    public struct AndroidNotification
    {
        public string Text { get; set; }
        public DateTime FireTime { get; set; }
    }

    public static class AndroidNotificationCenter
    {
        static int s_LastId;

        public static void RegisterNotificationChannel(AndroidNotificationChannel channel)
        {
            UnityEngine.Debug.Log("[Notifications stand-in] channel " + channel.Id + " (" + channel.Name + ")");
        }

        /// <summary>
        /// Schedules nothing and numbers ids from 1; the Unity package schedules a device
        /// notification.
        /// </summary>
        public static int SendNotification(AndroidNotification notification, string channelId)
        {
            s_LastId++;
            UnityEngine.Debug.Log("[Notifications stand-in] scheduled #" + s_LastId + " on " + channelId + " at " +
                notification.FireTime.ToString("yyyy-MM-dd HH:mm:ss") + ": " + notification.Text);
            return s_LastId;
        }

        public static void CancelAllScheduledNotifications()
        {
            UnityEngine.Debug.Log("[Notifications stand-in] all scheduled notifications cancelled");
        }
    }
}
