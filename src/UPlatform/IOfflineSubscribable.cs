namespace UPlatform
{
    /// <summary>
    /// Told by the platform server when it switches between online and offline mode.
    /// </summary>
    public interface IOfflineSubscribable
    {
        void GoOnline();
        void GoOffline();
    }
}
