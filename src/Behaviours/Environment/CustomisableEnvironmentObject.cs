using CatCafe.Enums;
using CatCafe.Managers;
using UnityEngine;
using Zenject;

namespace CatCafe.Behaviours.Environment
{
    /// <summary>
    /// A floor, wall, door, window, divider or entrance floor piece of the café. It registers with
    /// the customisation manager under its type, and the manager swaps its sprite.
    /// </summary>
    public class CustomisableEnvironmentObject : MonoBehaviour
    {
        public FurnitureType FurnitureType;

        private SpriteRenderer _renderer;
        private ResourceManager _resourceManager;

        [Inject]
        void Initialise(EnvironmentCustomisationManager environmentCustomisationManager, ResourceManager resourceManager)
        {
            _resourceManager = resourceManager;
            _renderer = GetComponentInChildren<SpriteRenderer>(true);
            environmentCustomisationManager.RegisterEnvironmentObject(this, FurnitureType);
        }

        /// <summary>
        /// The sprite loads asynchronously from the customisation atlas by its ID.
        /// </summary>
        public void SetCustomisationSprite(string path)
        {
            _resourceManager.GetFurnitureSpriteIntoRenderer(path, _renderer);
        }

        public void UnsetCustomisationSprite()
        {
            _renderer.sprite = null;
        }
    }
}
