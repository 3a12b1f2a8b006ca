using System.Collections.Generic;
using Newtonsoft.Json;

namespace UPlatform
{
    /// <summary>
    /// An error report from the game: message, stack trace, the world data and the recent console.
    /// </summary>
    [System.Serializable]
    public class ErrorLog : IEnqueable
    {
        public string msg;
        public string trace;
        public bool android;
        public string userdata;
        public string console;
        public string build;
        public string model;

        public string AddToList(string cachedJson)
        {
            var list = JsonConvert.DeserializeObject<List<ErrorLog>>(cachedJson);
            list.Add(this);
            return JsonConvert.SerializeObject(list);
        }

        public string CreateNewList()
        {
            return JsonConvert.SerializeObject(new List<ErrorLog> { this });
        }
    }
}
