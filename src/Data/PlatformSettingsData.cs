/*
 * A serialisable record of platform settings: store links, per-store version thresholds, a
 * maintenance flag, nested settings and a list of error codes that the two HasErrors methods
 * inspect.
 */
using System.Collections.Generic;

namespace CatCafe.Data
{
    [System.Serializable]
    public class PlatformSettingsData
    {
        public string dlc_url;

        public List<int> errors;

        public int id;

        public bool maintenance;

        public string name;

        public int version;

        public long updated_on;

        public string update_desc;

        public string store_url_amazon;

        public string store_url_android;

        public string store_url_ios;
		
        public string store_url_web;

        public long time;

        public float max_analytics_version_amazon;

        public float max_analytics_version_android;
        
        public float max_analytics_version_ios;

        public float min_version_amazon;

        public float min_version_android;

        public float min_version_ios;

        public float recommended_version_amazon;

        public float recommended_version_android;

        public float recommended_version_ios;

        public InnerSettings settings;

        public bool HasErrors()
        {
            return (this.errors.Count != 0);
        }

        /// <summary>
        /// In offline mode, codes 41 and 43 are removed from errors before the check. The list
        /// stays changed for later calls to either overload, and List.Remove drops only the first
        /// occurrence of each code.
        /// </summary>
        public bool HasErrors(bool inOfflineMode)
        {
            if (inOfflineMode && this.HasErrors())
            {
                this.errors.Remove(41);
                this.errors.Remove(43);
            }

            return (this.errors.Count != 0);
        }
    }
}
