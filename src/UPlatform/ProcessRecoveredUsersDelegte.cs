/*
 * Callback that receives the users recovered for a device, typed by their public data.
 */
namespace UPlatform
{
    public delegate void ProcessRecoveredUsersDelegte<TPublicData>(RecoveredUserData<TPublicData> data);
}
