/*
 * Lazily lists nodes level by level from a root, asking childSelector for each node's children
 * only when enumeration reaches that node.
 */
using System;
using System.Collections.Generic;

namespace WelreLio.Common
{
    public class BreadthFirstTraversal<T>
   {
       private readonly Func<T, IEnumerable<T>> childSelector;

       public BreadthFirstTraversal(Func<T, IEnumerable<T>> childSelector)
       {
           this.childSelector = childSelector;
       }

       public IEnumerable<T> Traverse(T root)
       {
           yield return root;
           Queue<T> pending = new Queue<T>();
           pending.Enqueue(root);
           while (pending.Count > 0)
           {
               T current = pending.Dequeue();
               foreach (T child in childSelector(current))
               {
                   // Each child is yielded when it is found, then queued so that its own children
                   // come after the whole current level.
                   yield return child;
                   pending.Enqueue(child);
               }
           }
       }
   }
}
