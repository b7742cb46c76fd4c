/*
 * Extends TreeNode with a breadth-first search by key over the nodes below this one. Contains is
 * just Find with a null check.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace WelreLio.Common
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
            /// Searches descendants only, never this node itself, and returns the first match in
            /// level order, which is the shallowest one. Returns null when no node matches.
            /// </summary>
            public KeyedTreeNode<T, TKey> Find(TKey key)
            {
                Queue<TreeNode<T>> pending = new Queue<TreeNode<T>>();
                pending.Enqueue(this);
                while (pending.Count > 0)
                {
                    // The cast requires every descendant to be a KeyedTreeNode<T, TKey>.
                    foreach (KeyedTreeNode<T, TKey> child in pending.Dequeue().Children.Cast<KeyedTreeNode<T, TKey>>())
                    {
                        if (child.Value.Key.Equals(key))
                        {
                            return child;
                        }
                        pending.Enqueue(child);
                    }
                }
                return null;
            }

            public bool Contains(TKey key)
            {
                return Find(key) != null;
            }
        }
}
