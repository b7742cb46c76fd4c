/*
 * Extends TreeNode with a breadth-first search by key over a node's descendants, where each item
 * supplies its own Key; ContainsKey is a presence test built on that search.
 */
using System.Collections.Generic;
using WelreLio.Common;

namespace WelreLio._x_______xxx_xxx__x_x_;

public class KeyedTreeNode<T, TKey> : TreeNode<T> where T : IKeyedItem<TKey>
{
    public KeyedTreeNode()
    {
    }

    public KeyedTreeNode(T item)
        : base(item)
    {
    }

    /// <summary>
    /// Only descendants are compared, never the start node itself. They are visited level by level
    /// and the first match is returned, with null meaning no descendant has the key. The foreach
    /// cast requires every child to be a KeyedTreeNode.
    /// </summary>
    public KeyedTreeNode<T, TKey> FindNode(TKey key)
    {
        Queue<TreeNode<T>> queue = new Queue<TreeNode<T>>();
        queue.Enqueue(this);
        while (queue.Count > 0)
        {
            foreach (KeyedTreeNode<T, TKey> node in queue.Dequeue().Children)
            {
                if (node.Value.Key.Equals(key))
                {
                    return node;
                }

                queue.Enqueue(node);
            }
        }

        return null;
    }

    public bool ContainsKey(TKey key)
    {
        return FindNode(key) != null;
    }
}
