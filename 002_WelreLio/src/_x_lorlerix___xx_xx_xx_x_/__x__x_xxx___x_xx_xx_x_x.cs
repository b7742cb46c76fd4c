/*
 * Object pool backed by a ConcurrentBag. Taking an object reuses a pooled one when available and
 * otherwise constructs a new one. Returning an object puts it back without any size limit and
 * without resetting it, so callers must clear state themselves before or after reuse.
 */
using System.Collections.Concurrent;

namespace WelreLio._x_lorlerix___xx_xx_xx_x_
{
    /// <summary>
    /// 通用对象池类，使用ConcurrentBag实现线程安全的对象重用
    /// </summary>
    /// <typeparam name="T">需要池化的对象类型，必须支持无参构造</typeparam>
    public sealed class __x__x_xxx___x_xx_xx_x_x<T> where T : new()
    {
        /// <summary>
        /// 获取或创建池中的对象
        /// </summary>
        /// <returns>池中的对象实例</returns>
        public T _x_x_xx__xx_x_x____x_x_x()
        {
            // ConcurrentBag returns an arbitrary item, with no first-in or last-in order.
            if (_items.TryTake(out T item))
            {
                return item;
            }
            // An empty pool never fails: it falls back to the parameterless constructor that the
            // type constraint requires.
            return new T();
        }

        /// <summary>
        /// 将对象返回到池中
        /// </summary>
        /// <param name="item">要返回的对象</param>
        public void __x____x_____xxxxxx_xxx_(T item)
        {
            // Nothing prevents the same instance from being returned twice, which would let two
            // callers take it at once.
            _items.Add(item);
        }

        /// <summary>
        /// 获取池中当前可用对象的数量
        /// </summary>
        public int __xxxxxx__xx__xxx___x___ => _items.Count;

        /// <summary>
        /// The count is only a snapshot, since other threads may add or take items at any moment.
        /// </summary>
        private readonly ConcurrentBag<T> _items = new ConcurrentBag<T>();
    }
}
