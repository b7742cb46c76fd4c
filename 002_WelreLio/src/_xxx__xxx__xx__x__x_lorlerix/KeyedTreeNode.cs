/*
 * Adds key lookup to TreeNode. FindDescendant walks the Children lists breadth-first and returns
 * the first node whose item's Key Equals the given key, or null if none does. ContainsDescendant
 * is a non-null test on that result. The starting node's own key is never compared.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;
using WelreLio.Common;
namespace WelreLio._xxx__xxx__xx__x__x_lorlerix
{
    /// <summary>
    /// A node in a doubly-linked tree
    /// </summary>
    public class KeyedTreeNode<T, TKey> : TreeNode<T> where T : IKeyedItem<TKey>
    {
        public KeyedTreeNode()
        {
        }

        public KeyedTreeNode(T item) : base(item)
        {
        }

        public KeyedTreeNode<T, TKey> FindDescendant(TKey key)
        {
            Queue<TreeNode<T>> queue = new Queue<TreeNode<T>>();
            queue.Enqueue(this);
            while (queue.Count > 0)
            {
                TreeNode<T> node = queue.Dequeue();
                // Each child is cast to KeyedTreeNode. A plain TreeNode child throws
                // InvalidCastException, and a child with a null Item or Key throws
                // NullReferenceException.
                foreach (KeyedTreeNode<T, TKey> child in node.Children)
                {
                    // Matching in level order means the shallowest match wins, and later nodes
                    // with the same key are never reached.
                    if (child.Item.Key.Equals(key))
                    {
                        return child;
                    }
                    queue.Enqueue(child);
                }
            }
            return null;
        }

        public bool ContainsDescendant(TKey key)
        {
            return this.FindDescendant(key) != null;
        }
    }
}
