namespace UPlatform
{
    /// <summary>
    /// Server error codes as ints, so they can be looked up in ReturnedData.errors directly.
    /// </summary>
    public static class PlatformServerErrorCode
    {
        /// <summary>The social account is already linked to another user (Constants.errors.ERROR_SOCIAL_ACCOUNT_EXISTS).</summary>
        public const int TakenCredentials = (int)Constants.errors.ERROR_SOCIAL_ACCOUNT_EXISTS;
    }
}
