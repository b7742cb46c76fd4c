using System.Collections.Concurrent;
using System.Xml.Serialization;
using System.Collections.Generic;
using System;
using System.Linq.Expressions;
using WelreLio.Common;

namespace WelreLio.BrainCom
{
    /// <summary>
    /// Represents a Keyed object tree.
    /// </summary>
    /// <typeparam name="T">Object to serialize</typeparam>
    /// <typeparam name="TKey">Unique key type</typeparam>
    public class StreamedKeyedTreeT<T, TKey> : TreeNode<T> where T : IKeyedItem<TKey>
    {
        /// <summary>
        /// Serialization ctor
        /// </summary>
        public StreamedKeyedTreeT() { }

        /// <summary>
        /// Parent ctor.
        /// </summary>
        public StreamedKeyedTreeT(T parentItem) : base(parentItem) { }

        /// <summary>
        /// find node
        /// </summary>
        public StreamedKeyedTreeT<T, TKey> GetKeyedChild(TKey itemKey)
        {
            // straight BFS
            var bfsqueue = new Queue<TreeNode<T>>();

            bfsqueue.Enqueue(this);
            while (bfsqueue.Count > 0)
            {
                foreach (StreamedKeyedTreeT<T, TKey> kchild in bfsqueue.Dequeue().Children)
                {
                    if (kchild.Value.Key.Equals(itemKey))
                        return kchild;

                    bfsqueue.Enqueue(kchild);
                }
            }

            return null;
        }
        public bool KeyExists(TKey itemKey)
        {
            return GetKeyedChild(itemKey) != null;
        }
    }
}
