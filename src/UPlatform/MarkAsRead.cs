using System.Collections.Generic;
using Newtonsoft.Json;

namespace UPlatform
{
    /// <summary>
    /// A mail item to mark as read, kept while offline.
    /// </summary>
    [System.Serializable]
    public class MarkAsRead : IEnqueable
    {
        public int id;

        public string AddToList(string cachedJson)
        {
            var list = JsonConvert.DeserializeObject<List<MarkAsRead>>(cachedJson);
            list.Add(this);
            return JsonConvert.SerializeObject(list);
        }

        public string CreateNewList()
        {
            return JsonConvert.SerializeObject(new List<MarkAsRead> { this });
        }
    }
}
