/*
 * Serializable counter for one tracked event type; the count starts at 0 and rises by one on each
 * increment.
 */
using System;
using CatCafe.Enums;

namespace CatCafe.Instances
{
    [Serializable]
    public class TrackedStatisticInstance
    {
        public TrackedEvent TrackedEvent;
        public int EventCount;

        public TrackedStatisticInstance(TrackedEvent trackedEvent)
        {
            TrackedEvent = trackedEvent;
        }

        public void IncrementEventCount()
        {
            EventCount++;
        }
    }
}
