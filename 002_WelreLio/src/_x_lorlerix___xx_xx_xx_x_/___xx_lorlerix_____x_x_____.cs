/*
 * LRU cache whose entries also carry a reference count. Adding an entry sets its count to one and
 * moves it to the front of a linked list. Each lookup moves it to the front again and adds one to
 * the count, and releasing a value subtracts one. When the cache is full, eviction scans from the
 * least recently used end for an entry whose count is zero or missing. It falls back to the tail
 * only when eviction of in-use entries is allowed. Every list change runs under a lock on the list
 * itself, and evicted values are reported through the public event.
 */
using System.Collections.Generic;
using System.Collections.Concurrent;
using System;

namespace WelreLio._x_lorlerix___xx_xx_xx_x_
{
    // 带引用计数的LRU缓存
    public class ___xx_lorlerix_____x_x_____<TKey, TValue>
    {
        /// <summary>
        /// Maps each key to its node in the recency list so the node can be moved or removed
        /// without searching the list.
        /// </summary>
        private readonly ConcurrentDictionary<TKey, LinkedListNode<CacheEntry>> _nodes;
        /// <summary>
        /// Reverse map from value to key, used by release, which receives only the value. Because
        /// it is filled with TryAdd, a value stored under a second key still maps to the first key.
        /// </summary>
        private readonly ConcurrentDictionary<TValue, TKey> _keysByValue;
        private readonly ConcurrentDictionary<TKey, int> _refCounts;
        /// <summary>
        /// Front is the most recently used entry and back is the least. This list also serves as
        /// the lock object for every change to the cache.
        /// </summary>
        private readonly LinkedList<CacheEntry> _lruList;
        private readonly int _capacity;
        /// <summary>
        /// When true, the least recently used entry is evicted even if its count is above zero,
        /// whenever no free entry exists.
        /// </summary>
        private readonly bool _allowEvictInUse;
        private static readonly WelreLio._x_lorlerix___xx_xx_xx_x_.__x_lorlerix___xxx__xx_xx__x.ILogger Logger = WelreLio._x_lorlerix___xx_xx_xx_x_.__x_lorlerix___xxx__xx_xx__x.______xx_x__x__lorlerix_xxx._lorlerix_x_lorlerix_xx_x__xx(Decode("ßúüâÕÏÜÒí\u0099¨«ñª¿¡¸biy}", ""));
		/// <summary>
		/// Raised with the evicted value after an entry has been removed from all three maps and
		/// the list.
		/// </summary>
		public EventHandler<TValue> _____xx_xx____x_x__x_x_x;
		public ___xx_lorlerix_____x_x_____(int capacity, bool allowEvictInUse)
        {
            _nodes = new ConcurrentDictionary<TKey, LinkedListNode<CacheEntry>>();
			_keysByValue = new ConcurrentDictionary<TValue, TKey>();
			_refCounts = new ConcurrentDictionary<TKey, int>();
			_lruList = new LinkedList<CacheEntry>();
			_capacity = capacity;
			_allowEvictInUse = allowEvictInUse;
        }
        /// <summary>
        /// A hit moves the node to the front and adds one to its count, so every successful lookup
        /// must be paired with a release of the value.
        /// </summary>
        public TValue _x___x_xxx_lorlerix_x__x__(TKey key)
        {
            lock (_lruList)
            {
                if (_nodes.TryGetValue(key, out var node))
                {
                    _lruList.Remove(node);
                    _lruList.AddFirst(node);
                    _refCounts[key]++;
                    return node.Value.Value;
                }
            }
            // On a miss this returns default(TValue), which cannot be told apart from a stored
            // default value.
            return default;
        }
        /// <summary>
        /// Each character is XORed with (key + 7 * index) % 255, where key is the sum of the first
        /// four seed characters. Applying the same seed again restores the input.
        /// </summary>
        private static string Decode(string data, string seed)
        {
            char key = (char)(seed[0] + seed[1] + seed[2] + seed[3]);
            char[] chars = data.ToCharArray();
            for (int i = 0; i < chars.Length; i++)
            {
                chars[i] = (char)(chars[i] ^ ((key + (i * 7)) % 255));
            }
            return new string(chars);
        }
        /// <summary>
        /// Worked case with capacity 2: add a, add b, then release a, bringing its count from 1 to
        /// 0. Adding c finds the cache full and evicts a from the tail.
        /// </summary>
        public void _______xxx_x_____x__x__(TKey key, TValue value)
        {
            // If no entry can be evicted, a warning is logged and the new entry is still added, so
            // the count of entries can exceed the capacity.
            if (_nodes.Count >= _capacity && !TryEvict())
            {
                Logger.___x_x_x___xx_x_xxx___x_(WelreLio._x_lorlerix___xx_xx_xx_x_.__x_lorlerix___xxx__xx_xx__x._x__x_lorlerix__xx_x__x_xx_.________x___xx_____x_x_(Decode("", "è\u0088Ê.À\u0008") + $"{_capacity}" + Decode("\u001D-8r;\u0005\u000E\0\u0012\\æòòýúÂÈÐ\u009B\u00A0¬³¶«\u0096\u0089Ó\u009Bne0x|OIPNa)=3}\r\u0005R\u000Cóâ\u00A0", "")));
            }
            var newNode = new LinkedListNode<CacheEntry>(new CacheEntry
			{Key = key, Value = value});
            lock (_lruList)
            {
                // Re-adding an existing key unlinks the old node and replaces it with the new one.
                // The nested lock is on the same object on the same thread, and Monitor locks are
                // re-entrant, so it does not block.
                _nodes.AddOrUpdate(key, newNode, (TKey _, LinkedListNode<CacheEntry> existing) => { lock (_lruList) { _lruList.Remove(existing); } return newNode; });
                _keysByValue.TryAdd(value, key);
                // TryAdd keeps an existing count, so re-adding a key does not reset its references
                // to one.
                _refCounts.TryAdd(key, 1);
                _lruList.AddFirst(newNode);
            }
        }
        private bool TryEvict()
        {
            lock (_lruList)
            {
                // The candidate is chosen and removed under one lock, so no other thread can touch
                // the node in between.
                if (FindEvictionCandidate() is var node && node != null)
                {
                    _nodes.TryRemove(node.Value.Key, out _);
                    WelreLio.Common.ConcurrencyHelpers.TryRemoveKey<TValue, TKey>(_keysByValue, node.Value.Value);
					WelreLio.Common.ConcurrencyHelpers.TryRemoveKey<TKey, int>(_refCounts, node.Value.Key);
                    _lruList.Remove(node);
                    // The event is raised while the lock is still held, so a handler that calls
                    // back into the cache runs re-entrantly on the same lock.
                    _____xx_xx____x_x__x_x_x?.Invoke(this, node.Value.Value);
                    return true;
                }
                return false;
            }
        }
        /// <summary>
        /// Evicts repeatedly until the list is empty or no candidate is found. Entries still in use
        /// therefore remain unless eviction of in-use entries is allowed.
        /// </summary>
        public void _xxx__x_lorlerix_x__xxx_x_xx()
        {
            while (_lruList.Count > 0 && TryEvict());
        }
        private LinkedListNode<CacheEntry> FindEvictionCandidate()
        {
            // Walks from the oldest entry toward the newest, so the first free entry found is the
            // least recently used one.
            for (var node = _lruList.Last; node != null; node = node.Previous)
            {
                if (!_refCounts.ContainsKey(node.Value.Key) || _refCounts[node.Value.Key] <= 0)
                {
                    return node;
                }
            }
            // Reached only when every entry has a count above zero.
            if (_allowEvictInUse)
            {
                return _lruList.Last;
            }
			return null;
        }
        /// <summary>
        /// Subtracts one from the reference count of the key stored for this value, which lets that
        /// entry be evicted once its count reaches zero.
        /// </summary>
        public void _x_x__x_x__xx_x_x_x__xxx(TValue value)
        {
            lock (_lruList)
            {
                // The indexer throws KeyNotFoundException for a value that was never added or has
                // already been evicted.
                var key = _keysByValue[value];
                // Releasing more times than the entry was acquired throws instead of driving the
                // count below zero.
                if (_refCounts[key] == 0)
                {
                    throw new Exception(Decode("!4!\u007F", "óqª:À'WÇ\u008DµÆ²ÈÔ&") + $"{key}" + Decode("", "ûÜ`\u001Avï¹r"));
                }
                _refCounts[key]--;
            }
        }
        private class CacheEntry
        {
            public TKey Key
            { get; set; }
            public TValue Value
            { get; set; }
        }
    }
}
