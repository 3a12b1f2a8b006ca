namespace CatCafe.UI.InputBlocking
{
    /// <summary>
    /// Container to store all objects that will cause an existing modal to close
    /// If a derived object is involved, this is bad news bears
    /// This class is intended to deal with items on top of the static canvases, 
    /// e.g. The inventory panel, etc
    /// </summary>
    public class CloseAllWindowsContainer : UIBehaviour
    {
    }
}
