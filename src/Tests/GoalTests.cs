/*
 * Gives a scene object one public call that asks the Zenject-injected goal manager for new goals.
 */
using UnityEngine;

using CatCafe.Data;
using CatCafe.Enums;
using CatCafe.Instances;
using CatCafe.Interfaces;
using CatCafe.Managers;
using CatCafe.UI;
using CatCafe.UIControllers;
using Zenject;

namespace CatCafe.Tests
{
    public class GoalTests : MonoBehaviour
    {
        [Inject] private GoalManager _goalManager;

        /// <summary>
        /// Injection must run before this call; until then _goalManager is null and the call
        /// throws.
        /// </summary>
        public void ForceNewGoals()
        {
            _goalManager.GetNewGoals(true);
        }
    }
}
