/*
 * Builds observable collections of keyed groups for grouped list views. The extension walks the
 * list once, puts each item's projected value into the group for its key, and then outputs the
 * groups either sorted by key or in dictionary enumeration order.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace Alrerel.Helpers
{
    public static class GroupingExtensions
    {
        /// <summary>
        /// For example, names Ann, Bob, Amy grouped by first letter give A holding Ann and Amy,
        /// then B holding Bob; items keep their list order within a group.
        /// </summary>
        public static ObservableCollection<Grouping<K, TResult>> ToGrouping<K, T, TResult>(this List<T> list, Func<T, K> groupFunc, Func<T, TResult> getItem, bool sort = false)
        {
            var groups = new ObservableCollection<Grouping<K, TResult>>();
            var dictionary = new Dictionary<K, Grouping<K, TResult>>();

            for (var i = 0; i < list.Count; i++)
            {
                var item = list[i];
                var key = groupFunc(item);

                // Items whose key is null are dropped, since a null key cannot go into the
                // dictionary.
                if (key == null)
                    continue;

                Grouping<K, TResult> group;
                if (dictionary.ContainsKey(key))
                {
                    group = dictionary[key];
                }
                else
                {
                    group = new Grouping<K, TResult>(key);
                    dictionary.Add(key, group);
                }

                group.Add(getItem(item));
            }

            // Sorting uses the default comparer for K, so K must be comparable; without sort the
            // order is whatever the dictionary enumerates.
            if (sort)
            {
                foreach (var keyValuePair in dictionary.OrderBy(k => k.Key))
                {
                    groups.Add(keyValuePair.Value);
                }
            }
            else
            {
                foreach (var group in dictionary)
                {
                    groups.Add(group.Value);
                }
            }

            return groups;
        }
    }

    public class Grouping<K, T> : ObservableCollection<T>
    {
        public K Key { get; private set; }

        public Grouping(K key)
        {
            Key = key;
        }

        /// <summary>
        /// Adding through Items fills the group without raising CollectionChanged, which suits
        /// initial filling before the group is bound.
        /// </summary>
        public Grouping(K key, IEnumerable<T> items)
        {
            Key = key;
            foreach (var item in items)
                Items.Add(item);
        }
    }
}
