/*
 * Declares the handler signature for shop events: a sender plus ShopEventArgs.
 */
namespace CatCafe.Events
{
    public delegate void ShopEventHandler(object sender, ShopEventArgs e);
}
