/*
 * Shows a notification dialogue for each admin mail that MailboxManager reports. It subscribes to
 * OnMailItemReceived as soon as it is injected.
 */
using CatCafe.Enums;
using CatCafe.Managers;
using Zenject;

namespace CatCafe.UI
{
    public class MailboxUI
    {
        const string MAIL_ITEM_RECEIVED_TITLE_KEY = "MAIL_RECEIVED_TITLE";

        MailboxManager _mailboxManager;
        ModalDialogueManager _modalDialogueManager;

        [Inject]
        void Initialize(MailboxManager mailboxManager, ModalDialogueManager modalDialogueManager)
        {
            _mailboxManager = mailboxManager;
            _modalDialogueManager = modalDialogueManager;

            _mailboxManager.OnMailItemReceived += _mailboxManager_OnMailItemReceived;
        }

        //Most basic implementation of tracking mailbox items and presenting them to the player
        void _mailboxManager_OnMailItemReceived(object sender, Events.MailboxItemReceivedEventArgs e)
        {
            // Only admin mail gets a dialogue, using a fixed title and the mail's message as
            // description; other types are ignored.
            if(e.MailType == MailItem.ADMIN_MAIL_ITEM)
            {
                _modalDialogueManager.CreateModalDialogueWithTitleAndDescriptionAndDeniability("You've got mail!", e.Message, false, ModalDialogueType.Notification);
            }
        }
    }
}
