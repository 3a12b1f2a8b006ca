namespace CatCafe.Managers
{
    /// <summary>
    /// Result of a permission request; Unknown until the first answer.
    /// </summary>
    public enum PermissionStatus
    {
        Unknown,
        Granted,
        Denied,
        PermanentlyDenied
    }
}
