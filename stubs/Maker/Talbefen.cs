// Replacement for the Talbefen.Extensions helper library: weighted random choice, and the same
// random pick and child lookup as Runaway.Extensions.
using System.Collections.Generic;
using UnityEngine;

namespace Talbefen.Extensions
{
    public static class RandomExtensions
    {
        public static T RandomItem<T>(this IEnumerable<T> items) => Runaway.Extensions.CollectionExtensions.RandomItem(items);

        public static class WeightedDictionary<T>
        {
            /// <summary>
            /// A key picked with chance weight / total weight; keys of weight 0 or less are never
            /// picked. Default (null) when no key has a positive weight.
            /// </summary>
            public static T GetWeightedValue(Dictionary<T, int> weights)
            {
                int total = 0;
                foreach (var pair in weights)
                    if (pair.Value > 0) total += pair.Value;
                if (total == 0)
                    return default(T);
                int roll = Random.Range(0, total);
                foreach (var pair in weights)
                {
                    if (pair.Value <= 0) continue;
                    if (roll < pair.Value) return pair.Key;
                    roll -= pair.Value;
                }
                return default(T);
            }
        }
    }

    public static class TransformExtensions
    {
        public static Transform SearchForNamedChild(this Transform parent, string name, bool recursive = true)
            => Runaway.Extensions.GameObjectExtension.SearchForNamedChild(parent, name, recursive);

        public static T SearchForNamedChild<T>(this Transform parent, string name, bool recursive = true) where T : Component
            => Runaway.Extensions.GameObjectExtension.SearchForNamedChild<T>(parent, name, recursive);
    }
}
