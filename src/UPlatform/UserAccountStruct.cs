namespace UPlatform
{
    /// <summary>
    /// One account (guest, Facebook, ...) that signs in to a server user. account_type holds a
    /// Constants.AccountTypes value.
    /// </summary>
    [System.Serializable]
    public struct UserAccountStruct
    {
        public string user_id;
        public int account_type;
        public string account_id;
    }
}
