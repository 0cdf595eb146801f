/*
 * A thread-safe map that stores each value behind a Lazy in ExecutionAndPublication mode.
 * ConcurrentDictionary may build several wrappers when threads race GetOrAdd on one key, but only
 * the stored one is read, so its factory runs at most once. Values are produced by the first
 * reader to force them.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;

namespace Evvilix.Sys.Lib.Collection
{
    public class ZLazyConcurrentDictionary<TKey, TValue>
    {
        private readonly ConcurrentDictionary<TKey, Lazy<TValue>> concurrentDictionary;
        public ZLazyConcurrentDictionary() => concurrentDictionary = new ConcurrentDictionary<TKey, Lazy<TValue>>();

        public TValue this[TKey index]
        {
            get
            {
                concurrentDictionary.TryGetValue(index, out var value);
                // A missing key yields default(TValue) instead of throwing, so here a stored
                // default looks the same as an absent key; TryGetValue tells them apart.
                return value != null ? value.Value : default;
            }
            set => concurrentDictionary[index] = new Lazy<TValue>(() => value, System.Threading.LazyThreadSafetyMode.ExecutionAndPublication);
        }

        public ZLazyConcurrentDictionary(IEqualityComparer<TKey> comparer)
            => concurrentDictionary = new ConcurrentDictionary<TKey, Lazy<TValue>>(comparer);

        public TValue GetOrAdd(TKey key, Func<TKey, TValue> valueFactory)
            => concurrentDictionary.GetOrAdd(key, k => new Lazy<TValue>(() => valueFactory(k), System.Threading.LazyThreadSafetyMode.ExecutionAndPublication)).Value;

        /// <summary>
        /// Forces every entry and returns a snapshot list that later changes to the map do not
        /// affect.
        /// </summary>
        public ICollection<TValue> Values
            => concurrentDictionary.Values.Select(x => x.Value).ToList();

        public void Clear() => concurrentDictionary.Clear();

        public bool TryGetValue(TKey key, out TValue value)
        {
            if (concurrentDictionary.TryGetValue(key, out var result))
            {
                value = result.Value;
                return true;
            }
            value = default;
            return false;
        }
        public bool TryRemove(TKey key, out TValue value)
        {
            // Forces the removed entry, so a factory that never ran runs now, and an exception it
            // threw, which Lazy caches in this mode, surfaces here.
            if (concurrentDictionary.TryRemove(key, out var result))
            {
                value = result.Value;
                return true;
            }
            value = default;
            return false;
        }
    }
}
