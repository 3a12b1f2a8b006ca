/*
 * Read-only view over one MailItem. Sender, ID, CreatedOn and MailType read the item directly.
 * ItemType, Message and Amount cast the item's data to SupportMailBody on every read, so they
 * require that data to be one.
 */
using System;

namespace CatCafe.Events
{
    public class MailboxItemReceivedEventArgs : EventArgs
    {
        private MailItem mailItem;

        public string Sender => mailItem.sender;
        public int ID => mailItem.id;
        public int CreatedOn => mailItem.created_on;
        public int MailType => mailItem.data.mailType;
        public string ItemType => supportMailBody.data;
        public string Message => supportMailBody.message;
        public int Amount => supportMailBody.amount;

        private SupportMailBody supportMailBody => (SupportMailBody)mailItem.data;

        public MailboxItemReceivedEventArgs(MailItem mailItem)
        {
            this.mailItem = mailItem;
        }
    }
}
