namespace CatCafe.Interfaces
{
    /// <summary>
    /// Registered with the StartableManager, which calls GameStarted once the game has started
    /// (at once for a late registration).
    /// </summary>
    public interface IGameStartable
    {
        void GameStarted();
    }
}
