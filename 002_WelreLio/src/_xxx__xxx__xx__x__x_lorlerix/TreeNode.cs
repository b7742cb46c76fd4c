/*
 * Holds an item, a mutable list of children and a parent link. Both constructors start with an
 * empty child list. GetAncestors climbs the Parent links. Nothing here keeps Parent and Children
 * consistent, so callers must set both.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;
namespace WelreLio._xxx__xxx__xx__x__x_lorlerix
{
    /// <summary>
    /// A node in a doubly-linked tree
    /// </summary>
    public class TreeNode<T>
    {
        public T Item { get; set; }

        public List<TreeNode<T>> Children { get; set; }

        public TreeNode<T> Parent { get; set; }

        public TreeNode()
        {
            this.Children = new List<TreeNode<T>>();
        }

        public TreeNode(T item)
        {
            this.Item = item;
            this.Children = new List<TreeNode<T>>();
        }

        /// <summary>
        /// Each node has at most one Parent, so the queue never holds more than one node. Ancestors
        /// are listed nearest first: for C under B under A, the result is [B, A]. A Parent cycle
        /// would loop forever.
        /// </summary>
        public List<TreeNode<T>> GetAncestors()
        {
            List<TreeNode<T>> list = new List<TreeNode<T>>();
            Queue<TreeNode<T>> queue = new Queue<TreeNode<T>>();
            queue.Enqueue(this);
            while (queue.Count > 0)
            {
                TreeNode<T> node = queue.Dequeue();
                if (node.Parent != null)
                {
                    list.Add(node.Parent);
                    queue.Enqueue(node.Parent);
                }
            }
            return list;
        }
    }
}
