/*
 * Creates minigame initiators through the injected Zenject factory. When an item instance is
 * supplied, the new initiator is moved to a random free navigation point inside the world bounds.
 */
using CatCafe.Behaviours;
using CatCafe.Instances;
using UnityEngine;
using Zenject;

namespace CatCafe.Managers
{
    public class MinigameInitiatorManager
    {
        private CatCafe.Behaviours.MinigameInitiator.Factory _minigameInitiatorFactory;
        private WorldBounds _worldBounds;
        private NavigationManager _navManager;

        [Inject]
        void Initialize(CatCafe.Behaviours.MinigameInitiator.Factory minigameInitiatorFactory, WorldBounds worldBounds, NavigationManager navManager)
        {
            _minigameInitiatorFactory = minigameInitiatorFactory;
            _worldBounds = worldBounds;
            _navManager = navManager;
        }

        public MinigameInitiator CreateMinigameInitiator(ItemInstance instance = null)
        {
            var minigameInitiator = _minigameInitiatorFactory.Create(instance);
            // Without an instance, the initiator keeps whatever position the factory gave it.
            if(instance != null)
            {
                minigameInitiator.transform.position = _navManager.FindRandomFreePointInBounds(_worldBounds.Bounds);
            }
            return minigameInitiator;
        }
    }
}
