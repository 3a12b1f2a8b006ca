namespace CatCafe.Managers.CatLounge
{
    /// <summary>
    /// Has no members, but is bound as a single shared instance by the global installer.
    /// </summary>
    public class CatLoungeManager
    {
    }
}
