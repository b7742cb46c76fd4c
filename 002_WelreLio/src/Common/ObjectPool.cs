/*
 * Reuses instances of T across threads. Get takes any stored item from a ConcurrentBag or creates
 * a new one. Return puts an item back as it is, without resetting it or limiting the pool size.
 */
using System;
using System.Collections.Concurrent;

namespace WelreLio.Common
{
    public sealed class ObjectPool<T> where T : new()
    {
        private readonly ConcurrentBag<T> items = new ConcurrentBag<T>();

        public T Get()
        {
            T result;
            if (items.TryTake(out result))
            {
                return result;
            }
            return Activator.CreateInstance<T>();
        }

        public void Return(T item)
        {
            items.Add(item);
        }

        public int Count
        {
            get
            {
                return items.Count;
            }
        }
    }
}
