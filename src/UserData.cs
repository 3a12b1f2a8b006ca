using UPlatform;

/// <summary>
/// One user registered to a device, as the server lists them for recovery: the game record and
/// the account that signs in to it.
/// </summary>
[System.Serializable]
public class UserData<TPublicData>
{
    public UserGame<TPublicData> userGame;
    public UserAccountStruct userAccount;
}
