/*
 * Fetches the player's mailbox from the platform server and grants the item carried by each admin
 * mail. It announces each one through OnMailItemReceived, then asks the server to mark it as read.
 * The flow runs through completion callbacks: CheckForMail leads to HandleCheckMailboxComplete,
 * which passes admin mail to HandleAdminMailType, whose MarkAsRead reply lands in
 * HandleMarkAsReadComplete. Errors at either server step are raised as events, not thrown.
 */
using CatCafe.Data;
using CatCafe.Events;
using System;
using UnityEngine;
using UPlatform;
using Zenject;

namespace CatCafe.Managers
{
    public class MailboxManager
    {
        public event EventHandler<MailboxItemReceivedEventArgs> OnMailItemReceived;
        public event EventHandler<CheckMailboxErrorEventArgs> OnErrorDuringCheckMail;
        public event EventHandler<RemoteErrorEventArgs<EmptyData>> OnErrorDuringMarkMailAsRead;

        /// <summary>
        /// Item ID value meaning the mail grants no item.
        /// </summary>
        const string NO_ITEM_KEY = "N";

        [Inject]
        void Initialize(PlatformServer<Instances.WorldInstance,CatCafePublicData> platformServer, ItemManager itemManager)
        {
            _platformServer = platformServer;
            _itemManager = itemManager;
        }

        public void CheckForMail()
        {
            _platformServer.CheckMailbox(HandleCheckMailboxComplete);
        }

        void HandleCheckMailboxComplete(MailboxData mailboxData)
        {
            // On an error no mail items are processed, and listeners receive the whole response.
            if (mailboxData.HasErrors())
            {
                if (OnErrorDuringCheckMail != null)
                {
                    OnErrorDuringCheckMail(this, new CheckMailboxErrorEventArgs(mailboxData));
                }
            }
            else
            {
                foreach (var mail in mailboxData.mailItems)
                {
                    // Only admin mail is handled; other types are skipped and not marked as read.
                    switch(mail.MailType)
                    {
                        case MailItem.ADMIN_MAIL_ITEM:
                            HandleAdminMailType(mail);
                            break;
                    }
                }
            }
        }

        //Admin mail items use a special mail body type containing an itemID
        //and a message string to be presented to the player.
        void HandleAdminMailType(MailItem mailItem)
        {
            // The cast throws if the mail data is not a SupportMailBody.
            var mailDetails = (SupportMailBody)mailItem.data;

            int mailId = mailItem.id;
            string itemId = mailDetails.data;
            string message = mailDetails.message;
            int amount = mailDetails.amount;
            if (itemId != NO_ITEM_KEY)
            {
                // The grant string is the item ID, a colon, then the amount.
                _itemManager.GiveItem(itemId + ":" + amount);
            }

            if (OnMailItemReceived != null)
            {
                OnMailItemReceived(this, new MailboxItemReceivedEventArgs(mailItem));
            }

            // Mail is marked as read after the item is granted and listeners are notified.
            _platformServer.MarkAsRead(mailId, HandleMarkAsReadComplete);
            
        }

        void HandleMarkAsReadComplete(EmptyData data)
        {
            if (data.HasErrors())
            {
                Debug.Log("Marking mailbox as read has errors!");
                if (OnErrorDuringMarkMailAsRead != null)
                {
                    OnErrorDuringMarkMailAsRead(this, new RemoteErrorEventArgs<EmptyData>(data));
                }
            }
        }

        PlatformServer<Instances.WorldInstance,CatCafePublicData> _platformServer;
        ItemManager _itemManager;
    }
}
