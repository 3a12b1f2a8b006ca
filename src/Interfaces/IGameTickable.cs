namespace CatCafe.Interfaces
{
    /// <summary>
    /// Registered with the StartableManager, which calls Tick every frame after the game has
    /// started.
    /// </summary>
    public interface IGameTickable
    {
        void Tick();
    }
}
