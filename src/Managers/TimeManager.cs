using System;
using System.Collections.Generic;
using Zenject;

namespace CatCafe.Managers
{
    /// <summary>
    /// The game's clock. Every time the game reads goes through here so the cheat offset kept in
    /// the world's schedule (dev menu, src/Tests) moves all of them at once. GetTime is UTC and
    /// matches the Unix timestamps of the data; GetLocalisedTime is the device's local time, used
    /// for daily resets at local midnight.
    /// </summary>
    public class TimeManager
    {
        private static readonly DateTime UNIX_EPOCH = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        private WorldManager _worldManager;

        [Inject]
        private void Initialise(WorldManager worldManager)
        {
            _worldManager = worldManager;
        }

        public DateTime GetTime()
        {
            return DateTime.UtcNow + _worldManager.GetCheatedTime();
        }

        public DateTime GetLocalisedTime()
        {
            return DateTime.Now + _worldManager.GetCheatedTime();
        }

        /// <summary>
        /// Seconds since the Unix epoch of the game's clock, cheat offset included.
        /// </summary>
        public long GetUnixTime()
        {
            return (long)(GetTime() - UNIX_EPOCH).TotalSeconds;
        }

        /// <summary>
        /// Moves the game's clock forward (or back, for a negative span). The offset is stored in
        /// the world, so it is saved with the game.
        /// </summary>
        public void CheatTime(TimeSpan cheatTime)
        {
            _worldManager.CheatTime(cheatTime);
        }

        /// <summary>
        /// The midnight that starts the day of the given time, moved by dayOffset days; for
        /// example 15:30 on the 3rd with an offset of 1 gives 00:00 on the 4th.
        /// </summary>
        public DateTime Midnight(DateTime time, int dayOffset = 0)
        {
            return time.Date.AddDays(dayOffset);
        }

        /// <summary>
        /// Real time, without the cheat offset, as the server and platform settings use it.
        /// </summary>
        public static long GetUnixTimeStampNow()
        {
            return (long)(DateTime.UtcNow - UNIX_EPOCH).TotalSeconds;
        }

        public static DateTime GetDateTimeFromUnixTimestamp(long timestamp)
        {
            return UNIX_EPOCH.AddSeconds(timestamp);
        }

        /// <summary>
        /// The units that are not zero, for example "1d 2h 5m", with the seconds as well when
        /// showSeconds is set ("1h 7s"). A zero or negative span gives an empty string.
        /// </summary>
        public static string GetFriendlyTimeString(TimeSpan time, bool showSeconds = false)
        {
            List<string> parts = new List<string>();
            if (time <= TimeSpan.Zero)
            {
                return string.Empty;
            }

            if (time.Days > 0) parts.Add(time.Days + "d");
            if (time.Hours > 0) parts.Add(time.Hours + "h");
            if (time.Minutes > 0) parts.Add(time.Minutes + "m");
            if (showSeconds && time.Seconds > 0) parts.Add(time.Seconds + "s");

            return string.Join(" ", parts);
        }

        /// <summary>
        /// The event label: "2d 5h" while a day or more is left, then a running clock "05:04:03".
        /// </summary>
        public static string GetEventCountdownTimeString(TimeSpan time)
        {
            if (time < TimeSpan.Zero)
            {
                time = TimeSpan.Zero;
            }

            if (time.Days >= 1)
            {
                return string.Format("{0}d {1}h", time.Days, time.Hours);
            }

            return string.Format("{0:00}:{1:00}:{2:00}", time.Hours, time.Minutes, time.Seconds);
        }
    }
}
