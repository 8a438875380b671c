// Helpers of the stand-in for tables kept as lists in the store.
using System;
using System.Collections.Generic;
using System.Linq;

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

        /// <summary>
        /// The next free ID of the list: one more than the highest, 1 for an empty list.
        /// </summary>
        public static int NextId<T>(List<T> list, Func<T, int> id)
        {
            return list.Count == 0 ? 1 : list.Max(id) + 1;
        }

        /// <summary>
        /// Replaces the item of the same ID in the list, or adds it under the next free ID when its
        /// ID is 0 or not in the list.
        /// </summary>
        public static void Save<T>(List<T> list, T item, Func<T, int> id, Action<int> setId)
        {
            var index = list.FindIndex(x => id(x) == id(item));
            if (id(item) == 0 || index < 0)
            {
                setId(NextId(list, id));
                list.Add(item);
            }
            else
            {
                list[index] = item;
            }
        }
    }
}
