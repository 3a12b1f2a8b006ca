/*
 * Shows its GameObject only while SupportManager reports a positive unread message count.
 * Injection subscribes to the count event and hides the badge until an update arrives. OnDestroy
 * removes the subscription so the manager stops calling into a destroyed object.
 */
using UnityEngine;
using Zenject;
using CatCafe.Managers;

namespace CatCafe.UI.AttentionBadge
{
    public class HelpshiftAttentionBadge : AttentionBadge
    {
        private SupportManager _supportManager;

        [Inject]
        private void Initialise(SupportManager supportManager)
        {
            _supportManager = supportManager;

            _supportManager.OnUnreadMessageCountUpdated += HandleUnreadMessageCountUpdated;

            gameObject.SetActive(false);
        }

        private void OnDestroy()
        {
            // _supportManager is still null if injection never ran, so unsubscribing is skipped
            // then.
            if (_supportManager != null)
            {
                _supportManager.OnUnreadMessageCountUpdated -= HandleUnreadMessageCountUpdated;
            }
        }

        private void HandleUnreadMessageCountUpdated(int count)
        {
            if (count > 0)
            {
                gameObject?.SetActive(true);
            }
            else
            {
                gameObject?.SetActive(false);
            }
        }
    }
}
