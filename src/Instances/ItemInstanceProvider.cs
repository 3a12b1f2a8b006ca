/*
 * Keeps a serializable list of item instances and offers add, remove, lookup and random selection
 * over it. Lookups scan the list linearly and return the first match. DeliveryProvider is a
 * concrete form for deliveries, so Unity can serialize it as a non-generic type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace CatCafe.Instances
{
    [Serializable]
    public class DeliveryProvider : ItemInstanceProvider<DeliveryInstance>
    {

    }

    [Serializable]
    public class ItemInstanceProvider<T> where T : ItemInstance
    {
        public List<T> Items = new List<T>();
        
        /// <summary>
        /// Skips items already in the list, using the list's equality check, so an instance is
        /// never added twice; the same instance is returned either way.
        /// </summary>
        public T AddInstance(T instance)
        {
            
            if (Items.Contains(instance))
            {
                return instance;
            }
            Items.Add(instance);

            return instance;
        }

        public T RemoveInstance(T instance)
        {
            Items.Remove(instance);

            return instance;
        }
        
        /// <summary>
        /// When no item has this ID, the lookup's default value is passed to RemoveInstance and
        /// returned, so callers must handle that result.
        /// </summary>
        public T RemoveInstanceForUniqueID(string id)
        {
            var instance = GetByUniqueID(id);
            return RemoveInstance(instance);
        }
        
        public T GetByUniqueID(string id)
        {
            return Items.FirstOrDefault(i => i.InstanceID == id);
        }

        public T GetByItemID(string id)
        {
            return Items.FirstOrDefault(i => i.ItemID == id);
        }

        public List<string> GetAllUniqueIDs()
        {
            var ids = new List<string>();

            foreach (var item in Items)
            {
                ids.Add(item.InstanceID);
            }

            return ids;
        }

        /// <summary>
        /// Logs an error and returns null when the list is empty; the integer Random.Range excludes
        /// its upper bound, so with 3 items the index is 0, 1 or 2.
        /// </summary>
        public string GetRandomUniqueID()
        {
            if (Items.Count == 0)
            {
                Debug.LogError("No item instances in DB");
                return null;
            }
            
            int index = UnityEngine.Random.Range(0, Items.Count());
            return Items[index].InstanceID;
        }
    }
}
