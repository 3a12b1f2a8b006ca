/*
 * Callback type that receives the server's reply to a hard currency change.
 */
namespace UPlatform
{
    public delegate void HCTransactionDelegate(HCTransactionData data);
}
