/*
 * Menu controller for the furniture scroll view. It forwards show, hide, shift, card-update and
 * rebuild requests to the injected FurnitureScrollContainer and records the item and furniture
 * type last shown. HideMenu only starts the container's animate-out and passes this controller
 * along, while Hide runs the base hide and hides the container directly.
 */
using CatCafe.Behaviours;
using CatCafe.UI.CustomScrollRect;
using CatCafe.Enums;
using CatCafe.Managers;
using DG.Tweening;
using UnityEngine;
using Zenject;

namespace CatCafe.UIControllers
{
    public class FurnitureScrollViewController : UIMenuController
    {        
        private FurnitureScrollContainer _scrollRectContainer;

        public ItemType CurrentItemType { get; private set; }
        public FurnitureType CurrentFurnitureType { get; private set; }
        
        
        [Inject]
        private void InitialiseController(FurnitureScrollContainer scrollRectContainer)
        {
            _scrollRectContainer = scrollRectContainer;
            SetUIBehaviour(_scrollRectContainer);
        }

        /// <summary>
        /// Shows the menu, records both types, and then fills the container. The slide-in animation
        /// runs only when the container is not shifted down.
        /// </summary>
        public void ShowScrollView(ItemType itemType, BehaviourBase selectedBehaviour = null, FurnitureType furnitureType = FurnitureType.Normal)
        {
            ShowMenu();
            CurrentItemType = itemType;
            CurrentFurnitureType = furnitureType;
            _scrollRectContainer.Show(selectedBehaviour, furnitureType);

            if (!_scrollRectContainer.IsDownShifted)
            {
                _scrollRectContainer.AnimateScrollViewIn();
            }
        }
        
        /// <summary>
        /// Does nothing when the container is inactive and does not call the base HideMenu. The
        /// base hide happens only in Hide.
        /// </summary>
        public override void HideMenu()
        {
            if (_scrollRectContainer.IsActive)
            {
                _scrollRectContainer.AnimateScrollViewOut(this);
            }
        }

        public void ShiftDownScrollView(bool isTemp)
        {
            _scrollRectContainer.ShiftDown(isTemp, false);
        }

        public void ShiftUpScrollView()
        {
            _scrollRectContainer.ShiftUp(false);
        }

        public void UpdateCardForID(string id)
        {
            _scrollRectContainer.UpdateCardForID(id);
        }

        /// <summary>
        /// Rebuilds the cards for whichever tab the container currently has selected.
        /// </summary>
        public void RebuildContents()
        {
            _scrollRectContainer.BuildContents(_scrollRectContainer.GetTabSelected());
        }

        public override void Hide()
        {
            base.HideMenu();
            _scrollRectContainer.Hide();
        }

        public void ShowRecycleArea(bool show)
        {
            _scrollRectContainer.ShowRecycleArea(show);
        }
    }
}
