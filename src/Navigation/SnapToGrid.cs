using CatCafe.Managers;
using UnityEngine;
using Zenject;

namespace CatCafe.Navigation
{
    /// <summary>
    /// Moves an object of a given size in cells onto the navigation grid so its footprint lines up
    /// with the cells.
    /// </summary>
    public class SnapToGrid : MonoBehaviour
    {
        private NavigationManager _navigationManager;

        [Inject]
        private void Initialise(NavigationManager navigationManager)
        {
            _navigationManager = navigationManager;
        }

        public void Snap(int sizeX, int sizeY)
        {
            Vector2 snapped = _navigationManager.SnapObjectToGrid(transform.position, sizeX, sizeY);
            transform.position = new Vector3(snapped.x, snapped.y, transform.position.z);
        }
    }
}
