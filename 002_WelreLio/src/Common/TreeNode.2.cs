/*
 * Tree node holding a value, a child list and a parent link; GetAncestors follows parent links
 * upward.
 */
using System.Collections.Generic;

namespace WelreLio.Common
{
	public class TreeNode<T>
	{
		public T Value
		{
			get;
			set;
		}

		public List<TreeNode<T>> Children
		{
			get;
			set;
		}

		public TreeNode<T> Parent
		{
			get;
			set;
		}

		public TreeNode()
		{
			Children = new List<TreeNode<T>>();
		}

		public TreeNode(T value)
		{
			Value = value;
			Children = new List<TreeNode<T>>();
		}

		public List<TreeNode<T>> GetAncestors()
		{
			List<TreeNode<T>> list = new List<TreeNode<T>>();
			Queue<TreeNode<T>> queue = new Queue<TreeNode<T>>();
			queue.Enqueue(this);
			// The queue holds at most one node because each node has one parent. Ancestors come
			// nearest first, and a root yields an empty list.
			while (queue.Count > 0)
			{
				TreeNode<T> current = queue.Dequeue();
				if (current.Parent != null)
				{
					list.Add(current.Parent);
					queue.Enqueue(current.Parent);
				}
			}
			return list;
		}
	}
}
