/*
 * Lazily walks a graph level by level from a root, asking the supplied delegate for each node's
 * children.
 */
using System;
using System.Collections.Generic;

namespace WelreLio.Common
{
	public class BreadthFirstTraversal<T>
	{
		private readonly Func<T, IEnumerable<T>> getChildren;

		public BreadthFirstTraversal(Func<T, IEnumerable<T>> getChildren)
		{
			this.getChildren = getChildren;
		}

		public IEnumerable<T> Traverse(T root)
		{
			yield return root;
			Queue<T> queue = new Queue<T>();
			queue.Enqueue(root);
			while (queue.Count > 0)
			{
				T node = queue.Dequeue();
				// Children are fetched only when their parent is dequeued, so each level is
				// expanded after the level before it.
				IEnumerable<T> enumerable = getChildren(node);
				foreach (T item in enumerable)
				{
					yield return item;
					queue.Enqueue(item);
				}
			}
		}
	}
}
