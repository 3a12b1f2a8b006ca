/*
 * Holds a list of ItemData records and answers lookups on it by ID, as a full ID list, or at
 * random. Every lookup scans the current list in order, so its cost grows with the list's length.
 */
using System.Collections.Generic;
using System.Linq;
using Runaway.Extensions;

namespace CatCafe.Data
{
    public class DataProvider<T> where T : ItemData
    {
        public IList<T> Items { get; private set; }

        public DataProvider()
        {
            Items = new List<T>();
        }

        public void SetItems(IList<T> items)
        {
            // Stores the given list reference itself, not a copy, so later changes the caller
            // makes to that list show up here.
            Items = items;
        }

        public T GetByID(string id)
        {
            // Returns the first match, or null when no item has the ID.
            return Items.FirstOrDefault(i => i.ID == id);
        }

        public bool ContainsID(string id)
        {
            return Items.Any(i => i.ID == id);
        }

        public List<string> GetAllItemIDs()
        {
            var itemIDs = new List<string>();
            foreach (var item in Items)
            {
                itemIDs.Add(item.ID);
            }

            return itemIDs;
        }

        public string GetRandomItemID()
        {
            return GetRandomItem().ID;
        }

        public T GetRandomItem()
        {
            return Items.RandomItem();
        }
    }

}
