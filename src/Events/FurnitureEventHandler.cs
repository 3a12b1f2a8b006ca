/*
 * Declares the handler signature for furniture events: a sender plus FurnitureEventArgs.
 */
namespace CatCafe.Events
{
    public delegate void FurnitureEventHandler(object sender, FurnitureEventArgs e);
}
