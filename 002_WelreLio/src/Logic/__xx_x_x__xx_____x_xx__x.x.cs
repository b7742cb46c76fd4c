/*
 * Breadth-first key search over the descendants of a tree node, returning the shallowest match and
 * never comparing the starting node itself.
 */
using System.Collections.Generic;
using WelreLio.Common;

namespace WelreLio.Logic {
  public class KeyedTreeNode<T, TKey> : TreeNode<T> where T : IKeyedItem<TKey> {
    public KeyedTreeNode() {
    }
    public KeyedTreeNode(T value) : base(value) {
    }
    public KeyedTreeNode<T, TKey> FindByKey(TKey key) {
      Queue<TreeNode<T>> queue = new Queue<TreeNode<T>>();
      queue.Enqueue(this);
      while (queue.Count > 0) {
        TreeNode<T> node = queue.Dequeue();
        // The foreach casts each child, so every descendant must be a KeyedTreeNode or the cast
        // throws.
        foreach (KeyedTreeNode<T, TKey> child in node.Children) {
          if (child.Value.Key.Equals(key)) {
            return child;
          }
          else {
            queue.Enqueue(child);
          }
        }
      }
      return null;
    }
    public bool ContainsKey(TKey key) {
      return FindByKey(key) != null;
    }
  }
}
