/*
 * Callback type that receives a reply of whatever user data type the caller chooses.
 */
namespace UPlatform
{
    public delegate void ProcessUserDelegate<TUserData>(TUserData data);
}
