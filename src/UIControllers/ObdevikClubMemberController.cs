/*
 * Takes the membership panel and input blocker from Zenject and registers the panel as this
 * controller's UI behaviour during injection.
 */
using CatCafe.Enums;
using CatCafe.Managers;
using CatCafe.UI;
using UnityEngine;
using Zenject;

namespace CatCafe.UIControllers
{
    public class ObdevikClubMemberController : UIMenuController
    {
        ObdevikClubMembershipPanel _fcmPanel;
        private InputBlockerManager _inputBlockerManager;

        [Inject]
        void Initialize(ObdevikClubMembershipPanel fcmPanel, InputBlockerManager inputBlockerManager) 
        {
            _fcmPanel = fcmPanel;
            _inputBlockerManager = inputBlockerManager;
            
            SetUIBehaviour(_fcmPanel);
        }
    }
}
