/*
 * Error event carrying the MailboxData from a failed mailbox check.
 */
namespace CatCafe.Events
{
    public class CheckMailboxErrorEventArgs : RemoteErrorEventArgs<UPlatform.MailboxData>
    {
        public CheckMailboxErrorEventArgs(UPlatform.MailboxData mailboxData) : base(mailboxData) {}
    }
}
