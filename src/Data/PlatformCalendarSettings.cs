/*
 * Serializable shapes for platform settings data. Per-store lists pair a maximum build with a DLC
 * version, and per-game calendars list timed items with start and end times. Field names are the
 * serialized keys, so their lowercase casing must match the data.
 */
using System;
using System.Collections.Generic;

namespace CatCafe.Data
{
    [Serializable]
    public class CalendarItem
    {
        public string id;
        public string name;
        public string type;
        public string desc;
        public string gameDesc;
        public long startTime;
        public long endTime;
        public string buffIcon;
    }

    [Serializable]
    public class RunawayGameCalendar
    {
        /// <summary>
        /// The type strings for calendar items: "event" for events and "weekendBonus" for sales.
        /// </summary>
        public const string EVENT_TYPE_EVENT = "event";
        public const string EVENT_TYPE_SALE = "weekendBonus";
        public List<CalendarItem> calendar;
    }

    [Serializable]
    public class InnerPlatformSettings
    {
        /// <summary>
        /// One calendar per game; each field name must match a key in the data.
        /// </summary>
        public RunawayGameCalendar Splash;
        public RunawayGameCalendar Starlight;
        public RunawayGameCalendar Flutter;
        public RunawayGameCalendar CatCafe;
    }

    [Serializable]
    public class DLCBuildVersionPair
    {
        public float maxBuild;
        public string dlcVersion;
    }

    [Serializable]
    public class InnerSettings
    {
        /// <summary>
        /// There is one build-to-DLC-version list per store.
        /// </summary>
        public List<DLCBuildVersionPair> dlcVersionsiOS;
        public List<DLCBuildVersionPair> dlcVersionsAndroid;
        public List<DLCBuildVersionPair> dlcVersionsAmazon;
        public InnerPlatformSettings platformSettings;
    }
}
