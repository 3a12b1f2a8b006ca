/*
 * Serializable config row for generating a goal: goal type, the currency it counts, reward type,
 * and reward and target ranges.
 */
using System;
using CatCafe.Enums;

namespace CatCafe.Data
{
    [Serializable]
    public class GoalCreationItemData : ItemData
    {
        public GoalType GoalType;
        public Currency CollectType;
        public string RewardType;
        public int MinReward;
        public int MaxReward;
        public int MinTarget;
        public int MaxTarget;
    }
}
