// Replacement for the maker's JsonHelper (Runaway.Extensions): arrays through Unity's JsonUtility,
// wrapped in an object holding them under "Items".
using System;
using UnityEngine;

namespace Runaway.Extensions
{
    public static class JsonHelper
    {
        [Serializable]
        class Wrapper<T>
        {
            public T[] Items;
        }

        /// <summary>The "Items" array of a {"Items":[...]} object.</summary>
        public static T[] FromJson<T>(string json)
        {
            return JsonUtility.FromJson<Wrapper<T>>(json).Items;
        }

        public static string ToJson<T>(T[] array)
        {
            return JsonUtility.ToJson(new Wrapper<T> { Items = array });
        }
    }
}
