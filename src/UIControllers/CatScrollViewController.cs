/*
 * Controller for the cat-selection scroll view. ShowScrollView shows the menu, has the container
 * build cards for the target behaviour, then animates it in. HideMenu animates out only while the
 * container is active, passing this controller so it can be called back. Hide runs the base hide
 * and hides the container.
 */
using CatCafe.UI.CustomScrollRect;
using CatCafe.Behaviours;
using CatCafe.Managers;
using Zenject;
using UnityEngine.UI;
using CatCafe.Enums;

namespace CatCafe.UIControllers
{
    public class CatScrollViewController : UIMenuController
    {
        CatSelectionScrollContainer _scrollRectContainer;

        [Inject]
        void InitialiseController(CatSelectionScrollContainer scrollRectContainer, BackButtonManager backButtonManager)
        {
            _scrollRectContainer = scrollRectContainer;
            SetUIBehaviour(_scrollRectContainer);
        }

        public void ShowScrollView(BehaviourBase targetBehaviour)
        {
            ShowMenu();
            // The cards are built before the scroll view animates in.
            _scrollRectContainer.Show(targetBehaviour);
            _scrollRectContainer.AnimateScrollViewIn();
        }

        public override void HideMenu()
        {
            if (_scrollRectContainer.IsActive)
            {
                _scrollRectContainer.AnimateScrollViewOut(this);
            }
        }

        public void UpdateCardForID(string id)
        {
            _scrollRectContainer.UpdateCardForID(id);  
        }
        
        public override void Hide()
        {
            // Calls the base HideMenu, not the override, so the animate-out does not run again.
            base.HideMenu();
            _scrollRectContainer.Hide();
        }        
    } 
}
