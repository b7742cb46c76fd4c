/*
 * Lazily yields a root and then every node reachable through a caller-supplied child function,
 * level by level. A queue holds each discovered node until its own children are requested.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
namespace WelreLio._xxx__xxx__xx__x__x_lorlerix
{
    /// <summary>
    /// Allows for easy recursion when the child count is not known upfront.
    /// </summary>
    public class BreadthFirstTraversal<T>
    {
        public BreadthFirstTraversal(Func<T, IEnumerable<T>> getChildren)
        {
            this.getChildren = getChildren;
        }

        /// <summary>
        /// Each child is yielded as soon as it is found, before it is expanded. Nothing records
        /// visited nodes, so the child function must describe a tree or an acyclic graph.
        /// </summary>
        public IEnumerable<T> Enumerate(T root)
        {
            yield return root;
            Queue<T> queue = new Queue<T>();
            queue.Enqueue(root);
            while (queue.Count > 0)
            {
                T t = queue.Dequeue();
                foreach (T child in this.getChildren(t))
                {
                    yield return child;
                    queue.Enqueue(child);
                }
            }
        }

        private readonly Func<T, IEnumerable<T>> getChildren;
    }
}
