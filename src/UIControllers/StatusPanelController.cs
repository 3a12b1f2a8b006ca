/*
 * Menu controller that adds nothing to the UIMenuController it inherits from.
 */
namespace CatCafe.UIControllers
{
    public class StatusPanelController : UIMenuController
    {
    }
}
