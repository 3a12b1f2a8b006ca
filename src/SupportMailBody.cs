/// <summary>
/// Body of admin mail: a message for the player and what it grants, data being the item id
/// (or "N" for nothing) and amount how many.
/// </summary>
[System.Serializable]
public class SupportMailBody : MailBody
{
    public string data;
    public string message;
    public int amount;
}
