/*
 * Button handler that forwards a tap to ItemSelectionScrollViewManager.HideAllWindows. The manager
 * comes from Zenject injection, so CloseAllWindows works only after the object has been injected.
 */
using CatCafe.Managers;
using UnityEngine;
using Zenject;

namespace CatCafe.UI.UIButton
{
    public class CloseAllWindowsButton : MonoBehaviour
    {
        private ItemSelectionScrollViewManager _itemSelectionScrollViewManager;

        [Inject]
        private void Initialise(ItemSelectionScrollViewManager itemSelectionScrollViewManager)
        {
            _itemSelectionScrollViewManager = itemSelectionScrollViewManager;
        }

        public void CloseAllWindows()
        {
            _itemSelectionScrollViewManager.HideAllWindows();
        }
    }
}
