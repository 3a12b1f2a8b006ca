/*
 * Callback type that receives a LoginData reply from the platform server.
 */
namespace UPlatform
{
    public delegate void ProcessLoginDelegate(LoginData data);
}
