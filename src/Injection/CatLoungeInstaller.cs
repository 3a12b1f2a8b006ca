/*
 * Zenject installer for this context; its binding step is routed entirely through
 * InstallFactories.
 */
using CatCafe.AI;
using CatCafe.Behaviours;
using CatCafe.Behaviours.EntityGroups;
using UnityEngine;
using Zenject;

namespace CatCafe.Injection
{
    public class CatLoungeInstaller : MonoInstaller<MainInstaller>
    {
        public override void InstallBindings()
        {
            InstallFactories();
        }

        private void InstallFactories()
        {
        }
    }
}
