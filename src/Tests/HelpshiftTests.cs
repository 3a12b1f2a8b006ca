/*
 * Test component that opens the FAQ and toggles unread-message badges by invoking SupportManager's
 * OnUnreadMessageCountUpdated delegate directly with 1 or 0.
 */
using CatCafe.Interfaces;
using CatCafe.Managers;
using UnityEngine;
using Zenject;

namespace CatCafe.Tests
{
    public class HelpshiftTests : MonoBehaviour
    {
        [Inject]
        private SupportManager _supportManager;

        public void OpenFAQ()
        {
            _supportManager.OpenFAQ();
        }

        public void TurnAttentionBadgesOn()
        {
            _supportManager.OnUnreadMessageCountUpdated(1);
        }

        public void TurnAttentionBadgesOff()
        {
            _supportManager.OnUnreadMessageCountUpdated(0);
        }
    }
}
