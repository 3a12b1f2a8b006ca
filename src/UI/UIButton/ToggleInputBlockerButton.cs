/*
 * Button handler that toggles an input blocker on BlockerLayer.All through InputBlockerManager,
 * using its UIBlocked state to choose.
 */
using CatCafe.Enums;
using CatCafe.Managers;
using UnityEngine;
using Zenject;

namespace CatCafe.UI.UIButton
{
    public class ToggleInputBlockerButton : MonoBehaviour
    {
        private InputBlockerManager _inputBlockerManager;

        [Inject]
        private void Initialise(InputBlockerManager inputBlockerManager)
        {
            _inputBlockerManager = inputBlockerManager;
        }

        public void OpenInputBlocker()
        {
            // When UIBlocked is already true for any reason, a tap removes the All layer with a
            // 0.2 argument instead of adding one.
            if (!_inputBlockerManager.UIBlocked)
            {
                _inputBlockerManager.CreateBlockingLayer(BlockerLayer.All, true, false, null, true);
            }
            else
            {
                _inputBlockerManager.RemoveBlockingLayer(BlockerLayer.All, 0.2f);
            }
        }

    }
}
