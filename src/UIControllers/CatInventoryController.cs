/*
 * Menu controller for the cat inventory panel. ShowMenu stops any running slide and opens the
 * container. HideMenu starts the container's slide-out coroutine, which ends by calling back Hide.
 * Hide runs the base hide and deactivates the container. HideMenu also closes the cat info menu if
 * it is showing.
 */
using UnityEngine;
using CatCafe.UI.CatInventory;
using CatCafe.Data;
using CatCafe.Enums;
using CatCafe.Instances;
using Zenject;
using CatCafe.Managers;



namespace CatCafe.UIControllers
{
    public class CatInventoryController : UIMenuController
    {
        CatInventoryContainer _catInventoryContainer;
        CatInfoController _catInfoController;
    
        [Inject]
        public void Initialise(CatInventoryContainer catInventroyContainer, CatInfoController catInfoController)
        {
            _catInventoryContainer = catInventroyContainer;
            _catInfoController = catInfoController;
            
            SetUIBehaviour(_catInventoryContainer);
        }
        
        public override void ShowMenu()
        {
            base.ShowMenu();
            // Stops a pending AnimateOut, so its final Hide callback cannot close the menu that is
            // being reopened.
            _catInventoryContainer.StopAllCoroutines();            
            _catInventoryContainer.OpenMenu();
        }
    
        public override void HideMenu()
        {        
            // If the container is already inactive, no slide-out starts, so Hide is not called
            // from here.
            if (_catInventoryContainer.IsActive)
            {
                _catInventoryContainer.StopAllCoroutines();            
                _catInventoryContainer.StartCoroutine(_catInventoryContainer.AnimateOut (this));
            }
            if (_catInfoController.IsShowing)
            {
                _catInfoController.HideMenu();
            }
        }

        public void ResetMenu()
        {
            _catInventoryContainer.ResetContainer();
        }

        public override void Hide ()
        {
            // Calls the base HideMenu, not the override, so the slide-out does not start again.
            base.HideMenu();
            _catInventoryContainer.CloseMenu();
        }
    }
}
