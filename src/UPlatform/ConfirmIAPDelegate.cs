/*
 * Callback type that receives the server's reply to a purchase confirmation.
 */
namespace UPlatform
{
    public delegate void ConfirmIAPDelegate(IAPData data);
}
