/*
 * Shop event for a failed purchase; it keeps the pack ID and adds the IAPErrors value.
 */
namespace CatCafe.Events
{
    public class IAPFailedEventArgs : ShopEventArgs
    {
        public UPlatform.IAPErrors IAPError { get; protected set; }

        public IAPFailedEventArgs(string shopPackID, UPlatform.IAPErrors IAPError) : base(shopPackID)
        {
            this.IAPError = IAPError;
        }
    }
}
