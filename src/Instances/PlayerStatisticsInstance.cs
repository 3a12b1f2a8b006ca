/*
 * Serializable per-event counters held in a list. Both reading and incrementing go through one
 * lookup that creates a missing counter on demand.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CatCafe.Behaviours.EntityGroups;
using CatCafe.Data;
using CatCafe.Enums;
using UnityEngine;

namespace CatCafe.Instances
{
    [Serializable]
    public class PlayerStatisticsInstance
    {
        public List<TrackedStatisticInstance> TrackedStatistics = new List<TrackedStatisticInstance>();
        
        private TrackedStatisticInstance GetTrackedStatisticInstanceForEvent(TrackedEvent trackedEvent)
        {
            // Takes the first entry for the event, so if duplicates were present only the first
            // one would be read or incremented.
            TrackedStatisticInstance trackedStatisticInstance = TrackedStatistics.Where(i => i.TrackedEvent == trackedEvent).FirstOrDefault();

            if (trackedStatisticInstance == null)
            {
                // Creating on lookup means GetStatistic for an unseen event returns 0 but also
                // adds an entry to the saved list.
                trackedStatisticInstance = new TrackedStatisticInstance(trackedEvent);
                TrackedStatistics.Add(trackedStatisticInstance);
            }

            return trackedStatisticInstance;
        }

        public void IncrementStatistic(TrackedEvent trackedEvent)
        {
            GetTrackedStatisticInstanceForEvent(trackedEvent).IncrementEventCount();
        }

        public int GetStatistic(TrackedEvent trackedEvent)
        {
            return GetTrackedStatisticInstanceForEvent(trackedEvent).EventCount;
        }
    }
}
