/*
 * A tree node whose values carry a key of type TKey, with lookup of a descendant node by that key
 * using a breadth-first queue.
 */
using System;
using System.Collections.Generic;

namespace WelreLio.Sys
{
    public class KeyedTreeNode<T, TKey> : TreeNode<T> where T : IKeyedItem<TKey>
    {
        public KeyedTreeNode()
        {
        }

        public KeyedTreeNode(T value) : base(value)
        {
        }

        /// <summary>
        /// Starts with this node's children, so the node itself is never compared. The first match
        /// at the shallowest level wins, and null means no match. The foreach casts every child to
        /// KeyedTreeNode.
        /// </summary>
        public KeyedTreeNode<T, TKey> FindNode(TKey key)
        {
            Queue<TreeNode<T>> queue = new Queue<TreeNode<T>>();
            queue.Enqueue(this);
            while (queue.Count > 0)
            {
                foreach (KeyedTreeNode<T, TKey> item in queue.Dequeue().Children)
                {
                    if (item.Value.Key.Equals(key))
                    {
                        return item;
                    }
                    queue.Enqueue(item);
                }
            }
            return null;
        }

        public bool ContainsKey(TKey key)
        {
            return FindNode(key) != null;
        }
    }
}
