/*
 * Callback type for a server reply carried as an EmptyData object.
 */
namespace UPlatform
{
    public delegate void EmptyDataDelegate(EmptyData data);
}
