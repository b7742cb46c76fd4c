/*
 * Lazy memo table with usage-based pruning. A lookup computes and stores a value through the
 * factory on a miss and records the key as used. Callers clear the used list, perform a round of
 * lookups, then prune, which drops every cached entry not looked up since the clear. The class
 * takes no locks.
 */
using System.Linq;
using System.Collections.Generic;

namespace WelreLio._x_lorlerix___xx_xx_xx_x_
{
    /// <summary>
    /// 值缓存类 - 用于缓存计算结果并根据需要刷新
    /// </summary>
    /// <typeparam name="TKey">键的类型</typeparam>
    /// <typeparam name="TValue">值的类型</typeparam>
    public class _xx____xx_xx__xx_xx___x_<TKey, TValue>
    {
        public _xx____xx_xx__xx_xx___x_(System.Func<TKey, TValue> factory)
        {
            _factory = factory;
        }

        private System.Func<TKey, TValue> _factory;

        private Dictionary<TKey, TValue> _cache = new();
        /// <summary>
        /// Records every lookup, including repeats, so it grows with the number of calls between
        /// clears rather than with the number of keys.
        /// </summary>
        private List<TKey> _usedKeys = new();

        public TValue _xx___x_xxxxxxx__x__xx__(TKey key)
        {
            if (!_cache.TryGetValue(key, out TValue value))
            {
                // The factory runs only once per key while the entry stays cached. A factory
                // exception propagates, and nothing is stored or marked used.
                value = _factory(key);
                _cache[key] = value;
            }

            // Hits and misses are both recorded, so any key read in the current round survives the
            // next prune.
            _usedKeys.Add(key);
            return value;
        }

        public void _xx_xx_____x_xxx_x_xx_x()
        {
            // Clears only the usage record; cached values stay until the next prune.
            _usedKeys.Clear();
        }


        public void _x_xxx_xxxxx_x___x_x__xx()
        {
            // The keys are copied to an array first because removing from a Dictionary while
            // enumerating its key collection would throw.
            foreach (var key in _cache.Keys.ToArray())
            {
                // List.Contains is a linear scan, so pruning costs cached keys times recorded
                // uses. Pruning right after a clear, with no lookups in between, empties the whole
                // cache.
                if (!_usedKeys.Contains(key))
                {
                    _cache.Remove(key);
                }
            }
        }
    }
}
