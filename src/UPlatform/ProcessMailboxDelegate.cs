/*
 * Callback that MailboxData.ProcessResponse calls after every reply, whether it succeeded or
 * failed.
 */
namespace UPlatform
{
    public delegate void ProcessMailboxDelegate(MailboxData data);
}
