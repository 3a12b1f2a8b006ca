/// <summary>
/// The body of a mail item; mailType says which kind of body it is.
/// </summary>
[System.Serializable]
public class MailBody
{
    public int mailType;
}
