/*
 * Builds values lazily with a factory and drops the ones not requested during a usage period. The
 * cycle is ClearUsage, then GetOrAdd for each needed key, then RemoveUnused to evict the rest.
 * Nothing here takes a lock.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace WelreLio.Common
{
    public class UsageTrackingCache<TKey, TValue>
   {
       private Func<TKey, TValue> factory;

       private Dictionary<TKey, TValue> entries = new Dictionary<TKey, TValue>();

       private List<TKey> usedKeys = new List<TKey>();

       public UsageTrackingCache(Func<TKey, TValue> factory)
       {
           this.factory = factory;
       }

       public TValue GetOrAdd(TKey key)
       {
           TValue orAdd;
           if (!entries.TryGetValue(key, out orAdd))
           {
               orAdd = factory(key);
               entries[key] = orAdd;
           }
           // Every call appends the key, even if it is already listed, so usedKeys grows with the
           // number of calls, not the number of keys.
           usedKeys.Add(key);
           return orAdd;
       }

       public void ClearUsage()
       {
           usedKeys.Clear();
       }

       public void RemoveUnused()
       {
           // ToArray snapshots the keys, because removing entries from a Dictionary while
           // enumerating it throws.
           foreach (TKey item in entries.Keys.ToArray())
           {
               if (!usedKeys.Contains(item))
               {
                   entries.Remove(item);
               }
           }
       }
   }
}
