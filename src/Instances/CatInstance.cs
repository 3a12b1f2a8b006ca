/*
 * Serializable state for one cat: lifetime hearts, hearts toward the current level, the level, two
 * flags and a match time. DateTime is not serialized here, so the callbacks round-trip MatchTime
 * through a long using ToBinary and FromBinary.
 */
using CatCafe.AI;
using CatCafe.Data;
using CatCafe.Enums;
using CatCafe.Managers;
using System;
using UnityEngine;

namespace CatCafe.Instances
{
    [Serializable]
    public class CatInstance : ItemInstance
    {
        /// <summary>
        /// The field is public so the serializer stores it; the property's private setter only
        /// limits writes made through the property.
        /// </summary>
        public long _totalHeartsEarned = 0L;
        public long TotalHeartsEarned
        {
            get
            {
                return _totalHeartsEarned;
            }
            private set
            {
                _totalHeartsEarned = value;
            }
        }

        public long _heartsForLevel = 0L;

        public long HeartsForLevel
        {
            get
            {
                return _heartsForLevel;
            }
            private set
            {
                _heartsForLevel = value;
            }
        }

        public int Level = 1;

        public bool IsExcessCat;

        public bool IsPinned;

        [NonSerialized]
        public DateTime MatchTime;
        public long MatchTimeProxy;

        public CatInstance()
        {
        }

        public CatInstance(CatItemData catItemData) : base(catItemData)
        {
        }

        public override void OnBeforeSerialize()
        {
            base.OnBeforeSerialize();
            MatchTimeProxy = MatchTime.ToBinary();
        }

        public override void OnAfterDeserialize()
        {
            base.OnAfterDeserialize();
            MatchTime = DateTime.FromBinary(MatchTimeProxy);
        }

        public void IncrementTotalHeartsEarned(long increment)
        {
            // Both counters rise together, while UpdateHeartsForLevel overwrites only the
            // per-level one and leaves the lifetime total intact.
            TotalHeartsEarned += increment;
            HeartsForLevel += increment;
        }

        public void UpdateHeartsForLevel(long newValue)
        {
            HeartsForLevel = newValue;
        }

        /// <summary>
        /// Orders cats by ascending Level and can serve as a Comparison for List.Sort; levels 3 and
        /// 5 give -1, and equal levels give 0.
        /// </summary>
        public static int CompareLevel(CatInstance a, CatInstance b)
        {
            if (a.Level > b.Level) return 1;
            if (a.Level < b.Level) return -1;

            return 0;
        }


    }
}
