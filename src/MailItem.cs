/// <summary>
/// One item of the server mailbox. data is a SupportMailBody for admin mail.
/// </summary>
[System.Serializable]
public class MailItem
{
    public const int ADMIN_MAIL_ITEM = 1;

    public int id;
    public string sender;
    public int created_on;
    public MailBody data;

    public int MailType => data.mailType;
}
