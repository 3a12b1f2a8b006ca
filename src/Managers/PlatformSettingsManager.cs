/*
 * Answers platform-dependent settings questions from a settings data object assigned through Data
 * and a GlobalSettings instance injected by Zenject. Calendar queries route a game to its own
 * calendar list and compare the current Unix time against each item's start and end times.
 * Version, store and DLC lookups first check the Amazon build flag and then the running platform.
 * Data must be assigned and Initialize must have run before members that read them are used.
 */
using System.Collections.Generic;
using System.Linq;
using CatCafe.Data;
using CatCafe.Enums;
using CatCafe.Injection;
using UnityEngine;
using Zenject;

namespace CatCafe.Managers
{
    public class PlatformSettingsManager
    {
        /// <summary>
        /// Stays null until Data is set; the lookups below dereference it directly.
        /// </summary>
        private CatCafe.Data.PlatformSettingsData _platformSettingsData;
        private GlobalSettings _globalSettings;
        public PlatformSettingsData Data
        {
            get
            {
                return _platformSettingsData;
            }

            set
            {
                _platformSettingsData = value;
            }
        }
        /// <summary>
        /// Called by Zenject during injection; supplies the build number and Amazon flag used by
        /// the DLC and version lookups.
        /// </summary>
        [Inject]
        void Initialize(GlobalSettings globalSettings)
        {
            _globalSettings = globalSettings;
        }
        
        public int ServerVersion
        {
            get
            {
                return Data.version;
            }
        }
        
        /// <summary>
        /// A version of 0 or below counts as missing, e.g. 0 gives false and 3 gives true.
        /// </summary>
        public bool ServerVersionHasValue
        {
            get
            {
                return Data.version > 0;
            }
        }
        
        /// <summary>
        /// Scans the calendar in order and returns the type of the first item whose window contains
        /// now; the window includes startTime and excludes endTime, so at exactly endTime the item
        /// no longer matches. Returns None for a null or empty calendar, or when no item is
        /// current.
        /// </summary>
        public CalendarEventType GetActiveEventTypeForGame(RunawayGame game)
        {
            IList<CatCafe.Data.CalendarItem> items = GetCalendarForGame(game);

            if( items != null && items.Count > 0)
            {

                foreach( CatCafe.Data.CalendarItem item in items )
                {
                    // convert current time into epoch time
                    long now = TimeManager.GetUnixTimeStampNow();

                    // compare current time against start and end times of event
                    if( now >= item.startTime && now < item.endTime)
                    {
                        // Only "weekendBonus" maps to Bonus; "event", any other string and a null
                        // type all reach the default and map to Event.
                        switch( item.type )
                        {
                            case "event":
                            default:
                                return CalendarEventType.Event;
                            
                            case "weekendBonus":
                                return CalendarEventType.Bonus;
                        }
                    }
                }
            }
            
            return CalendarEventType.None;
        }
        
        
        /// <summary>
        /// Uses the same window test as GetActiveEventTypeForGame but ignores the item type, so a
        /// current weekend bonus also counts as an active event.
        /// </summary>
        public bool IsEventActiveForGame(RunawayGame game)
        {
            IList<CatCafe.Data.CalendarItem> items = GetCalendarForGame(game);

            if( items != null && items.Count > 0)
            {

                foreach( CatCafe.Data.CalendarItem item in items )
                {
                    // convert current time into epoch time
                    long now = TimeManager.GetUnixTimeStampNow();
                    
                    // compare current time against start and end times of event
                    if( now >= item.startTime && now < item.endTime)
                        return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Games not named in the switch get null, which both callers above treat like an empty
        /// calendar.
        /// </summary>
        public List<CatCafe.Data.CalendarItem> GetCalendarForGame(RunawayGame game)
        {
            switch(game)
            {
                case RunawayGame.Flutter:
                    return GetFlutterCalendar();
                
                case RunawayGame.Splash:
                    return GetSplashCalendar();
                
                case RunawayGame.Starlight:
                    return GetStarlightCalendar();
                
                case RunawayGame.CatCafe:
                    return GetCatCafeCalendar();
            }
            
            return null;
        }

        /// <summary>
        /// Each per-game getter returns null when that game's entry is absent from
        /// platformSettings, while Data, settings and platformSettings themselves are dereferenced
        /// without checks.
        /// </summary>
        public List<CatCafe.Data.CalendarItem> GetSplashCalendar()
        {
            if( Data.settings.platformSettings.Splash != null )
                return Data.settings.platformSettings.Splash.calendar;
            
            return null;
        }

        public List<CatCafe.Data.CalendarItem> GetFlutterCalendar()
        {
            if( Data.settings.platformSettings.Flutter != null )
                return Data.settings.platformSettings.Flutter.calendar;
            
            return null;
        }
        
        public List<CatCafe.Data.CalendarItem> GetStarlightCalendar()
        {
            if( Data.settings.platformSettings.Starlight != null )
                return Data.settings.platformSettings.Starlight.calendar;
            
            return null;
        }
        
        public List<CatCafe.Data.CalendarItem> GetCatCafeCalendar()
        {
            if( Data.settings.platformSettings.CatCafe != null )
                return Data.settings.platformSettings.CatCafe.calendar;
            
            return null;
        }

        /// <summary>
        /// Appends the version string directly to the base URL, e.g. a base ending in "/dlc/" and
        /// version "12" give a URL ending in "/dlc/12"; returns null when either part is missing.
        /// </summary>
        public string GetDLCEndPoint()
        {
            var version = GetDLCVersion();
            if (Data.dlc_url != null && version != null)
            {
                return Data.dlc_url + version;
            }
            return null;
        }
        
        /// <summary>
        /// Picks the entry with the largest maxBuild that the current build number has reached.
        /// With entries at 100, 200 and 300 and build 250, the filter keeps 100 and 200, ordering
        /// puts 200 last, and its dlcVersion is returned; with build 50 nothing matches,
        /// LastOrDefault gives null and the null-conditional yields a null version.
        /// </summary>
        public string GetDLCVersion()
        {
            var bn = _globalSettings.BuildNumber;
            var bvs = BuildVersionList
                .Where(bv => bn >= bv.maxBuild)
                .OrderBy(bv => bv.maxBuild)
                .LastOrDefault();

            var rv = bvs?.dlcVersion;
            
            Debug.LogFormat("BuildVersion: {0} <==requires==> DLC version: {1}", bn, rv);
            
            return rv;
        }

        /// <summary>
        /// Amazon builds use the Amazon list on any platform; otherwise iOS and Android use their
        /// own lists, and every other runtime, such as the editor, uses the iOS list.
        /// </summary>
        private List<DLCBuildVersionPair> BuildVersionList {
            get
            {
                List<DLCBuildVersionPair> dlcVersions;
                if (_globalSettings.AmazonBuild)
                {
                    dlcVersions = Data.settings.dlcVersionsAmazon;
                }
                else
                {
                    switch (Application.platform)
                    {
                        //iOS
                        case RuntimePlatform.IPhonePlayer:
                            dlcVersions = Data.settings.dlcVersionsiOS;
                            break;
                        case RuntimePlatform.Android:
                            dlcVersions = Data.settings.dlcVersionsAndroid;
                            break;
                        default:
                            dlcVersions = Data.settings.dlcVersionsiOS;
                            break;
                    }
                }

                return dlcVersions;
            }
        }

        /// <summary>
        /// Every branch assigns a value, so the -1 start value is never returned;
        /// RecommendedVersion and MaxAnalyticsBuild use the same Amazon-then-platform choice, with
        /// iOS values as the fallback.
        /// </summary>
        public float MinVersion
        {
            get
            {
                var minVersion = -1f;
                
                if(_globalSettings.AmazonBuild)
                {
                    minVersion = Data.min_version_amazon;
                }
                else 
                {
                    switch(Application.platform)
                    {
                        //iOS
                        case RuntimePlatform.IPhonePlayer:
                            minVersion = Data.min_version_ios;
                            break;

                        case RuntimePlatform.Android:
                            minVersion = Data.min_version_android;
                            break;

                        default:
                            minVersion = Data.min_version_ios;
                            break;
                    }
                }
                
                return minVersion;
            }
        }
        
        public float RecommendedVersion
        {
            get
            {
                var recVersion = -1f;
                
                if(_globalSettings.AmazonBuild)
                {
                    recVersion = Data.recommended_version_amazon;
                }
                else
                {
                    switch(Application.platform)
                    {
                        //iOS
                        case RuntimePlatform.IPhonePlayer:
                            recVersion = Data.recommended_version_ios;
                            break;

                        case RuntimePlatform.Android:
                            recVersion = Data.recommended_version_android;
                            break;

                        default:
                            recVersion = Data.recommended_version_ios;
                            break;
                    }
                }
                
                return recVersion;
            }
        }
        
        public float MaxAnalyticsBuild
        {
            get
            {
                var maxBuild = -1f;
                
                if(_globalSettings.AmazonBuild)
                {
                    maxBuild = Data.max_analytics_version_amazon;
                }
                else
                {
                    switch(Application.platform)
                    {
                        //iOS
                        case RuntimePlatform.IPhonePlayer:
                            maxBuild = Data.max_analytics_version_ios;
                            break;

                        case RuntimePlatform.Android:
                            maxBuild = Data.max_analytics_version_android;
                            break;

                        default:
                            maxBuild = Data.max_analytics_version_ios;
                            break;
                    }
                }
                
                return maxBuild;
            }
        }

        /// <summary>
        /// Unlike the version getters, runtimes other than iOS and Android fall back to the web
        /// store URL rather than the iOS one; Amazon builds always use the Amazon URL.
        /// </summary>
        public string StoreURL
        {
            get
            {
                var sURL = "";

                if(_globalSettings.AmazonBuild)
                {
                    sURL = Data.store_url_amazon;
                }
                else
                {
                    switch(Application.platform)
                    {
                        //iOS
                        case RuntimePlatform.IPhonePlayer:
                            sURL = Data.store_url_ios;
                            break;

                        case RuntimePlatform.Android:
                            sURL = Data.store_url_android;
                            break;
                        default:
                            sURL = Data.store_url_web;
                            break;
                    }
                }
                
                return sURL;
            }
        }
    }
}
