/*
 * Breadth-first walk over any tree shape. The caller supplies a function that returns the children
 * of a node, so the type needs no node class of its own. The walk is lazy: children are fetched
 * only as the sequence is enumerated, and enumerating it again restarts from the root.
 */
using System.Collections.Generic;
using System;

namespace WelreLio._x_lorlerix___xx_xx_xx_x_
{
    /// <summary>
    /// 通用树形结构的广度优先枚举器
    /// </summary>
    public class ____x_x_xx________x_xx_<T>
    {
        //构造函数：初始化
        public ____x_x_xx________x_xx_(Func<T, IEnumerable<T>> getChildren)
        {
            _getChildren = getChildren;
        }

        // 获取树的广度优先遍历枚举器
        public IEnumerable<T> _xxx__x_x_xx____x___xx_(T root)
        {
            // The root is yielded before any child lookup, so a consumer that stops after one item
            // never calls the child function.
            yield return root;
            var queue = new Queue<T>();
            queue.Enqueue(root);
            while (queue.Count > 0)
            {
                var current = queue.Dequeue();
                // Children are yielded as soon as they are found and queued for their own
                // expansion. A root R with children A and B, where A has child C, yields R, A, B,
                // C. The walk tracks no visited set, so a graph with cycles never ends.
                foreach (var x in _getChildren(current))
                {
                    yield return x;
                    queue.Enqueue(x);
                }
            }
        }

        // 子节点获取函数
        private readonly Func<T, IEnumerable<T>> _getChildren;
    }
}
