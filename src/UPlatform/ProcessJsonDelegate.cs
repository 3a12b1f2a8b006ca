/*
 * Callback type that receives a JsonData reply from the platform server.
 */
namespace UPlatform
{
    public delegate void ProcessJsonDelegate(JsonData data);
}
