/*
 * Packs a hard currency gain into the JSON text of the offline request cache, either as a new
 * one-entry list or appended to the cached list.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace UPlatform
{
    /// <summary>
    /// Hard currency earned (or the starting balance) from a source.
    /// </summary>
    [System.Serializable]
    public class AddHC : IEnqueable
    {
        public int amount;
        public int last_transaction;
        public string source;

        public string AddToList(string cachedJson)
        {
            // The cached list is read and written back whole, so entries keep their order, oldest
            // first.
            var list = JsonConvert.DeserializeObject<List<AddHC>>(cachedJson);
            list.Add(this);
            return JsonConvert.SerializeObject(list);
        }

        public string CreateNewList()
        {
            return JsonConvert.SerializeObject(new List<AddHC> { this });
        }
    }
}
