/*
 * Callback type that receives a SubscriptionData reply from the platform server.
 */
namespace UPlatform
{
    public delegate void SubscriptionDelegate(SubscriptionData data);
}
