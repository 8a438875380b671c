// Helpers of the stand-in for tables kept as lists in the store.
using System;
using System.Collections.Generic;

namespace ConfigDataService.StandIn
{
    public static class StoreList
    {
        /// <summary>
        /// The list stored under key, empty when there is none.
        /// </summary>
        public static List<T> Read<T>(string key)
        {
            return Store.Read<List<T>>(key) ?? new List<T>();
        }

        public static List<T> Update<T>(string key, Action<List<T>> change)
        {
            return Store.Update(key, change);
        }
    }
}
