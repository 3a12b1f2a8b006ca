/*
 * Creates input blockers through the injected InputBlocker.Factory, passing each argument through
 * unchanged. By default a blocker covers everything behind its layer and is visible, does not fade
 * or close on tap, and has no dismissal handler.
 */
using CatCafe.UI.InputBlocking;
using UnityEngine;
using Zenject;

namespace CatCafe.UIControllers
{
    public class InputBlockerController
    {
        private InputBlocker.Factory _inputBlockerFactory;

        [Inject]
        public void Initialise(InputBlocker.Factory inputBlockerFactory)
        {
            _inputBlockerFactory = inputBlockerFactory;
        }

        public InputBlocker CreateInputBlocker(string sortingLayer, int sortOrder, bool blockAllBehindLayer = true, bool fade = false, bool tapToClose = false, OnBlockerDismissedHandler handle = null, bool visible = true) {
            return _inputBlockerFactory.Create(sortingLayer, sortOrder, blockAllBehindLayer, fade, tapToClose, handle, visible);
        }
    }
}
