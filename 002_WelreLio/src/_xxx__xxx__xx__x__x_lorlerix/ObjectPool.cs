/*
 * Reuses instances of T held in a ConcurrentBag, so Get and Return can be called from several
 * threads. Get takes any stored instance, or builds a new one with the parameterless constructor
 * when the bag is empty. The pool has no size limit, and Count reports only the idle instances.
 */
using System;
using System.Collections.Concurrent;
namespace WelreLio._xxx__xxx__xx__x__x_lorlerix
{
    /// <summary>
    /// An object pool that keeps returned instances for reuse.
    /// </summary>
    public sealed class ObjectPool<T> where T : new()
    {
        public T Get()
        {
            T result;
            T instance;
            if (this.items.TryTake(out result))
            {
                instance = result;
            }
            else
            {
                instance = Activator.CreateInstance<T>();
            }
            return instance;
        }

        /// <summary>
        /// Items are stored as given, with no reset, so callers must clear an instance's state
        /// before returning it. The bag also accepts duplicates and null references.
        /// </summary>
        public void Return(T item)
        {
            this.items.Add(item);
        }

        public int Count
        {
            get
            {
                return this.items.Count;
            }
        }

        private readonly ConcurrentBag<T> items = new ConcurrentBag<T>();
    }
}
