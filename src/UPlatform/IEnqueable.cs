namespace UPlatform
{
    /// <summary>
    /// A request that is kept in a cache file while offline and sent when the client goes online
    /// again. The file holds a JSON list of such requests.
    /// </summary>
    public interface IEnqueable
    {
        /// <summary>Returns the cached list with this entry added at the end.</summary>
        string AddToList(string cachedJson);

        /// <summary>Returns a list holding only this entry.</summary>
        string CreateNewList();
    }
}
