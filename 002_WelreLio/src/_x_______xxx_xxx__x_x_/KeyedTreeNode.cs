using System.Collections.Generic;

namespace WelreLio._x_______xxx_xxx__x_x_;

public class KeyedTreeNode<T, TKey> : ___xx____x_x___x_xx_____<T> where T : IKeyedItem<TKey>
{
    public KeyedTreeNode()
    {
    }

    public KeyedTreeNode(T item)
        : base(item)
    {
    }

    public KeyedTreeNode<T, TKey> FindNode(TKey key)
    {
        Queue<___xx____x_x___x_xx_____<T>> queue = new Queue<___xx____x_x___x_xx_____<T>>();
        queue.Enqueue(this);
        while (queue.Count > 0)
        {
            foreach (KeyedTreeNode<T, TKey> node in queue.Dequeue().___x___x_xx_x_xx__x_x__x)
            {
                if (node._xxxxxx_xxxxx_____xx__._x__x_x___x_x___xxx_xx.Equals(key))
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
