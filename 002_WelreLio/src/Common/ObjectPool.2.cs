/*
 * Pool backed by a concurrent bag: Rent reuses a returned instance when one is available, else
 * constructs a new one.
 */
using System.Collections.Concurrent;

namespace WelreLio.Common
{
	public sealed class ObjectPool<T> where T : new()
	{
		private readonly ConcurrentBag<T> items = new ConcurrentBag<T>();

		public T Rent()
		{
			T item;
			if (items.TryTake(out item))
			{
				return item;
			}
			return new T();
		}

		public void Return(T item)
		{
			items.Add(item);
		}

		public int Count => items.Count;
	}
}
