/*
 * Declares an empty public class with no fields or methods.
 */
using CatCafe.UI;
using CatCafe.UIControllers;


namespace CatCafe.Managers
{
    public class oldDeliveryManager
    {
    }
}
