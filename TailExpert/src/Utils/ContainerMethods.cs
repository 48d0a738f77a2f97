/*
 * Adds two extension methods to collections.
 */
using System.Collections.Generic;
using System.Collections.Specialized;

namespace TailExpert.Utils
{
    public static class ContainerMethods
    {
        /// <summary>
        /// Lazily yields the first element for each key in source order, because HashSet.Add
        /// returns false for a key it has already seen.
        /// </summary>
        public static IEnumerable<TSource> DistinctBy<TSource, TKey>(this IEnumerable<TSource> source, System.Func<TSource, TKey> keySelector)
        {
            HashSet<TKey> knownKeys = new HashSet<TKey>();
            foreach (TSource element in source)
            {
                if (knownKeys.Add(keySelector(element)))
                    yield return element;
            }
        }

        /// <summary>
        /// Scans the keys in insertion order and returns the first position where Equals matches,
        /// or -1 if none does. Each call costs time linear in the dictionary's size.
        /// </summary>
        public static int IndexOfKey(this OrderedDictionary dictionary, object keyToFind)
        {
            int itemIndex = 0;
            foreach (object key in dictionary.Keys)
            {
                if (key.Equals(keyToFind)) { return itemIndex; }
                itemIndex++;
            }

            return -1;
        }
    }
}
