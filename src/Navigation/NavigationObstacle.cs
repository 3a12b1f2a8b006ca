using CatCafe.Enums;
using CatCafe.Managers;
using UnityEngine;
using Zenject;

namespace CatCafe.Navigation
{
    /// <summary>
    /// Makes the grid cells under a placed object an obstacle. The footprint is a whole number of
    /// cells centred on the object, and the obstacle stays where it was made until it is cleared,
    /// even if the object moves meanwhile.
    /// </summary>
    public class NavigationObstacle : MonoBehaviour
    {
        private NavigationManager _navigationManager;

        private int _tilesX = 1;
        private int _tilesY = 1;

        private bool _obstacleActive;
        private Bounds _activeBounds;

        [Inject]
        private void Initialise(NavigationManager navigationManager)
        {
            _navigationManager = navigationManager;
        }

        private int Owner
        {
            get { return gameObject.GetInstanceID(); }
        }

        public void SetupHitboxInfo(int tilesX, int tilesY)
        {
            _tilesX = tilesX;
            _tilesY = tilesY;
        }

        public Vector2 GetHitboxSize()
        {
            float cellSize = _navigationManager.GetCellSize();
            return new Vector2(_tilesX * cellSize, _tilesY * cellSize);
        }

        /// <summary>
        /// The footprint at the object's current position.
        /// </summary>
        public Bounds GetObstacleBounds()
        {
            return new Bounds((Vector2)transform.position, GetHitboxSize());
        }

        /// <summary>
        /// The footprint must lie in the unlocked area, on cells that take this type of furniture
        /// and that no other obstacle holds.
        /// </summary>
        public bool CanCreateActiveObstacleAtCurrentLocation(FurnitureType furnitureType)
        {
            Bounds bounds = GetObstacleBounds();
            return _navigationManager.AreBoundCellsWithinUnlockedExpansionBounds(bounds) &&
                   _navigationManager.AreBoundsClearForObstacle(bounds, Owner, furnitureType);
        }

        /// <summary>
        /// Clears the obstacle made last, then makes a new one at the current position if active.
        /// </summary>
        public void SetObstacleActive(bool active)
        {
            if (_obstacleActive)
            {
                _navigationManager.SetObstacleForBounds(_activeBounds, false, Owner);
                _obstacleActive = false;
            }

            if (active)
            {
                _activeBounds = GetObstacleBounds();
                _navigationManager.SetObstacleForBounds(_activeBounds, true, Owner);
                _obstacleActive = true;
            }
        }

        private void OnDestroy()
        {
            SetObstacleActive(false);
        }
    }
}
