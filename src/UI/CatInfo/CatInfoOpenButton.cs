/*
 * Button handler that opens the cat info panel for the CatInventoryCards on the same GameObject.
 * It passes CatInfoController the card's item as a CatInstance, together with the name of the card
 * skeleton's current animation.
 */
using Zenject;
using UnityEngine;
using CatCafe.UIControllers;
using CatCafe.Instances;
using CatCafe.UI.CatInventory;
using Spine.Unity;
using Runaway.Extensions;

namespace CatCafe.UI.CatInfo
{
    public class CatInfoOpenButton : MonoBehaviour
    {
        private CatInfoController _catInfoController;

        [Inject]
        private void Initialise(CatInfoController catInfoController)
        {
            _catInfoController = catInfoController;
        }

        public void OpenCatInfo()
        {
            CatInstance catInstance = (CatInstance) GetComponent<CatInventoryCards>().ItemInstance;

            // A card with no item gives null here, and the tap then does nothing.
            if (catInstance != null)
            {
                string animationName = GetComponent<CatInventoryCards>()._skeletonAnimation.AnimationName;
                _catInfoController.ShowInfoPanel(catInstance, animationName);
            }
        }
    }
}
