using System.Collections.Generic;
using Newtonsoft.Json;

namespace UPlatform
{
    /// <summary>
    /// Hard currency spent on a quantity of an item. PlatformServer posts cost negated: a spend of 5 is -5.
    /// </summary>
    [System.Serializable]
    public class SpendHC : IEnqueable
    {
        public string item;
        public int quantity;
        public int last_transaction;
        public int cost;

        public string AddToList(string cachedJson)
        {
            var list = JsonConvert.DeserializeObject<List<SpendHC>>(cachedJson);
            list.Add(this);
            return JsonConvert.SerializeObject(list);
        }

        public string CreateNewList()
        {
            return JsonConvert.SerializeObject(new List<SpendHC> { this });
        }
    }
}
