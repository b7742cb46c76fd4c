/*
 * Caches values by key in most-recently-used order and counts how many holders use each entry. Get
 * moves a hit to the front and adds to its count, and Release, found by value, subtracts from it.
 * When Add finds the cache full, it evicts from the least-recent end, passing over referenced
 * entries, and raises Evicted. Three dictionaries and the list are kept in step under a lock on
 * the list.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using WelreLio.Sys.Logging;

namespace WelreLio.Common
{
	public class RefCountedLruCache<TKey, TValue>
	{
		private static readonly ILogger Logger = LoggerFactory.GetLogger(Decode("óÆÐþ±«¸¶ñµ\u0094\u0087ÕOXD[~EEQ", "{6Ú\u001BÖD]"));

		private readonly ConcurrentDictionary<TKey, LinkedListNode<CacheEntry>> nodesByKey;

		/// <summary>
		/// Lets Release find an entry from the value alone; TryAdd keeps the first key a value was
		/// stored under.
		/// </summary>
		private readonly ConcurrentDictionary<TValue, TKey> keysByValue;

		/// <summary>
		/// Holder count per key: Add starts it at 1, Get adds 1 and Release subtracts 1. Eviction
		/// passes over entries above 0.
		/// </summary>
		private readonly ConcurrentDictionary<TKey, int> refCounts;

		private readonly LinkedList<CacheEntry> lruList;

		private readonly int capacity;

		private readonly bool evictReferenced;

		public EventHandler<TValue> Evicted;

		public RefCountedLruCache(int capacity, bool evictReferenced)
		{
			nodesByKey = new ConcurrentDictionary<TKey, LinkedListNode<CacheEntry>>();
			keysByValue = new ConcurrentDictionary<TValue, TKey>();
			refCounts = new ConcurrentDictionary<TKey, int>();
			lruList = new LinkedList<CacheEntry>();
			this.capacity = capacity;
			this.evictReferenced = evictReferenced;
		}

		public TValue Get(TKey key)
		{
			LinkedListNode<CacheEntry> result;
			lock (lruList)
			{
				if (nodesByKey.TryGetValue(key, out result))
				{
					lruList.Remove(result);
					lruList.AddFirst(result);
					refCounts[key]++;
					return result.Value.Value;
				}
			}
			return default(TValue);
		}

		public void Add(TKey key, TValue value)
		{
			// If the cache is full and nothing can be evicted, the entry is still added after
			// logging, so the count can exceed capacity.
			if (nodesByKey.Count >= capacity && !TryEvict())
			{
				Logger.Info(LogMessage.Create(Decode("u]Y'88/B\u001A\u0019\r\u001B¥ãõº", "") + $"{capacity}" + Decode("", "®eþ×¸ïLs'")));
			}
			LinkedListNode<CacheEntry> newNode = new LinkedListNode<CacheEntry>(new CacheEntry
			{
				Key = key,
				Value = value
			});
			lock (lruList)
			{
				// On a duplicate key, the old node is unlinked from the list and replaced, so the
				// list holds one node per key. The existing count is kept because TryAdd does not
				// overwrite it.
				nodesByKey.AddOrUpdate(key, newNode, (TKey _, LinkedListNode<CacheEntry> existing) => { lock (lruList) { lruList.Remove(existing); } return newNode; });
				keysByValue.TryAdd(value, key);
				refCounts.TryAdd(key, 1);
				lruList.AddFirst(newNode);
			}
		}

		private bool TryEvict()
		{
			lock (lruList)
			{
				LinkedListNode<CacheEntry> node = FindEvictionCandidate();
				if (node != null)
				{
					nodesByKey.TryRemove(node.Value.Key, out var _);
					ConcurrencyHelpers.TryRemoveKey(keysByValue, node.Value.Value);
					ConcurrencyHelpers.TryRemoveKey(refCounts, node.Value.Key);
					lruList.Remove(node);
					Evicted?.Invoke(this, node.Value.Value);
					return true;
				}
				return false;
			}
		}

		public void EvictAll()
		{
			// Stops once the list is empty, or once every remaining entry is referenced and
			// evictReferenced is false.
			while (lruList.Count > 0 && TryEvict())
			{
			}
		}

		private LinkedListNode<CacheEntry> FindEvictionCandidate()
		{
			LinkedListNode<CacheEntry> node = lruList.Last;
			// Walks from the tail toward the head, skipping positive counts; with A(0) before tail
			// B(2), A is chosen.
			while (node != null && (refCounts.ContainsKey(node.Value.Key) && refCounts[node.Value.Key] > 0))
			{
				node = node.Previous;
			}
			// With no unreferenced entry, evictReferenced picks the least recently used entry
			// anyway.
			if (node == null && evictReferenced)
			{
				node = lruList.Last;
			}
			return node;
		}

		public void Release(TValue value)
		{
			lock (lruList)
			{
				// The indexer throws KeyNotFoundException if the value is not cached.
				TKey key = keysByValue[value];
				if (refCounts[key] == 0)
				{
					throw new Exception(Decode("=8\u001DK", "S\u0083J5lA;¦{HR\u0093ÞB·") + $"{key}" + Decode("", "1ì\u000F&\u000FqÚ"));
				}
				refCounts[key]--;
			}
		}

		private static string Decode(string text, string key)
		{
			char seed = (char)(key[0] + key[1] + key[2] + key[3]);
			char[] chars = text.ToCharArray();
			for (int i = 0; i < chars.Length; i++)
			{
				chars[i] = (char)(chars[i] ^ ((int)seed + i * 7) % 255);
			}
			return new string(chars);
		}

		private class CacheEntry
		{
			public TKey Key
			{
				get;
				set;
			}

			public TValue Value
			{
				get;
				set;
			}
		}
	}
}
