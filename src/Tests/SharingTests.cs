/*
 * Debug hooks that turn the injected ShareIncentiveManager's snapshot-share reward on or off, with
 * one manager call per method.
 */
using UnityEngine;
using Zenject;
using CatCafe.Managers;
using CatCafe.Data;
using CatCafe.Enums;
using CatCafe.Instances;
using Facebook.Unity;

namespace CatCafe.Tests
{
    public class SharingTests : MonoBehaviour
    {
        [Inject]
        private ShareIncentiveManager _shareInventiveManager;

        public void AddShapshotShareIncentive()
        {
            _shareInventiveManager.ForceIncentivisedShareRewardActive();
        }

        public void RemoveSnapshotShareIncentive()
        {
            _shareInventiveManager.EndShapshotShareIncentive();
        }
    }
}
