using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
namespace WelreLio._xxx__xxx__xx__x__x_lorlerix
{
    /// <summary>
    /// A dictionary with automatic cleanup support
    /// </summary>
    public class CleanupDictionary<TKey, TValue>
    {
        public CleanupDictionary(Func<TKey, TValue> factory)
        {
            this.factory = factory;
        }

        public TValue Get(TKey key)
        {
            TValue tvalue;
            bool flag = !this.values.TryGetValue(key, out tvalue);
            if (flag)
            {
                tvalue = this.factory(key);
                this.values[key] = tvalue;
            }
            this.usedKeys.Add(key);
            return tvalue;
        }

        public void ClearUsage()
        {
            this.usedKeys.Clear();
        }

        public void RemoveUnused()
        {
            TKey[] array = this.values.Keys.ToArray<TKey>();
            for (int i = 0; i < array.Length; i++)
            {
                TKey key = array[i];
                bool flag = !this.usedKeys.Contains(key);
                if (flag)
                {
                    this.values.Remove(key);
                }
            }
        }

        private Func<TKey, TValue> factory;

        private readonly Dictionary<TKey, TValue> values = new Dictionary<TKey, TValue>();

        private readonly List<TKey> usedKeys = new List<TKey>();
    }
}
