/*
 * Serializable list of goals whose rewards have not been claimed yet.
 */
using System;
using System.Collections.Generic;

namespace CatCafe.Instances
{
    [Serializable]
    public class UnclaimedGoalRewardsInstance
    {
        public List<GoalInstance> UnclaimedRewardList = new List<GoalInstance>();
    }
}
