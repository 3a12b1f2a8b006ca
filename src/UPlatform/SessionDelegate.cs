/*
 * Callback that SessionData.ProcessResponse calls after every session start reply.
 */
namespace UPlatform
{
    public delegate void SessionDelegate(SessionData data);
}
