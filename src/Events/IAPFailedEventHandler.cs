/*
 * Declares the handler signature for failed purchases: a sender plus IAPFailedEventArgs.
 */
namespace CatCafe.Events
{
    public delegate void IAPFailedEventHandler(object sender, IAPFailedEventArgs e);
}
