// Stand-in for the NoodlePermissionGranter Android permission plugin: answers as a device that
// grants every permission asked for.
using System;

public static class NoodlePermissionGranter
{
    public enum NoodleAndroidPermission
    {
        WRITE_EXTERNAL_STORAGE,
    }

    public static Action<bool> PermissionRequestCallback;

    public static void GrantPermission(NoodleAndroidPermission permission)
    {
        PermissionRequestCallback?.Invoke(true);
    }
}
