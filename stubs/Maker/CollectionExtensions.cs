// Replacement for the maker's collection helpers (Runaway.Extensions).
using System.Collections.Generic;
using System.Linq;

namespace Runaway.Extensions
{
    public static class CollectionExtensions
    {
        /// <summary>A uniformly random element; default (null) when there is none.</summary>
        public static T RandomItem<T>(this IEnumerable<T> items)
        {
            var list = items as IList<T> ?? items.ToList();
            return list.Count == 0 ? default(T) : list[UnityEngine.Random.Range(0, list.Count)];
        }

        /// <summary>The items' strings joined with the separator.</summary>
        public static string ToString<T>(this IEnumerable<T> items, string separator)
        {
            return string.Join(separator, items);
        }
    }
}
