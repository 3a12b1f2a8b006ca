/*
 * Passes a collect tap to the goal card set by SetGoalCard, which must be called before the first
 * tap.
 */
using CatCafe.UI.Goal;
using UnityEngine;

namespace CatCafe.UI.UIButton
{
	public class GoalCollectButton : MonoBehaviour
	{
		private GoalCardBase _goalCardBase;

		public void SetGoalCard(GoalCardBase goalCardBase)
		{
			this._goalCardBase = goalCardBase;
		}

		public void CollectReward()
		{
			this._goalCardBase.GiveReward();
		}
	}
}
