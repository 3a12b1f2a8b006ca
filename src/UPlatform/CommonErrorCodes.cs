namespace UPlatform
{
    /// <summary>
    /// Codes the client itself puts in errors when it answers from offline mode: NoConnection
    /// when the answer came from the local cache (Constants.errors.OFFLINE_OK), Cancel when the
    /// call was not made at all (Constants.errors.OFFLINE_NOPE).
    /// </summary>
    public enum CommonErrorCodes
    {
        NoConnection = 41,
        Cancel = 43,
    }
}
