/*
 * Tree node that holds an entity, a list of child nodes and a reference to one parent node. Parent
 * and child links are separate properties, and nothing in the class keeps them in sync: callers
 * that attach a child must also set that child's parent reference. The ancestor method relies only
 * on the parent references. It climbs from this node to the root and returns the ancestors nearest
 * first. For example, for C whose parent is B, whose parent is A, it returns [B, A].
 */
using System.Collections.Generic;

namespace WelreLio._x_lorlerix___xx_xx_xx_x_
{
    /// <summary>
    /// 层级节点，用于跟踪父子关系
    /// </summary>
    public class ______xx__x_xxxxxxxxx<T>
    {
        /// <summary>
        /// 获取或设置节点对应的实体实例
        /// </summary>
        public T ___x_x__xxx________x_xx { get; set; }

        /// <summary>
        /// 获取或设置当前节点的子节点列表
        /// </summary>
        public List<______xx__x_xxxxxxxxx<T>> _x___x___x__x_x_x_x__x
        { get; set; }

        /// <summary>
        /// 获取或设置当前节点的父节点引用（如果为null表示根节点）
        /// </summary>
        public ______xx__x_xxxxxxxxx<T> _x_xx_xxx_xxxxxxx_______
        { get; set; }

        /// <summary>
        /// 构造函数初始化子节点列表
        /// </summary>
        public ______xx__x_xxxxxxxxx()
        {
            _x___x___x__x_x_x_x__x = new List<______xx__x_xxxxxxxxx<T>>();
        }

        /// <summary>
        /// Same as the parameterless constructor, but it also stores the entity. The parent stays
        /// null, so the node starts as a root.
        /// </summary>
        public ______xx__x_xxxxxxxxx(T entity)
        {
            ___x_x__xxx________x_xx = entity;
            _x___x___x__x_x_x_x__x = new List<______xx__x_xxxxxxxxx<T>>();
        }
        /// <summary>
        /// 获取当前节点的所有上级节点（由近及远）
        /// </summary>
        /// <returns>包含所有上级节点的列表</returns>
        public List<______xx__x_xxxxxxxxx<T>> __x_x__x_xx__xxxxxxx____()
        {
            List<______xx__x_xxxxxxxxx<T>> result = new List<______xx__x_xxxxxxxxx<T>>();

            // 沿父节点链逐级向上遍历
            Queue<______xx__x_xxxxxxxxx<T>> queue = new Queue<______xx__x_xxxxxxxxx<T>>();
            // The queue never holds more than one node at a time, because each node has at most
            // one parent. The loop is therefore a straight walk up the chain. It ends at the first
            // node whose parent is null, and this node itself is never added to the result.
            queue.Enqueue(this);

            while (queue.Count > 0)
            {
                ______xx__x_xxxxxxxxx<T> current = queue.Dequeue();

                // 存在父节点时，将其加入结果并继续向上查找
                if (current._x_xx_xxx_xxxxxxx_______ != null)
                {
                    result.Add(current._x_xx_xxx_xxxxxxx_______); // 将父节点加入结果列表
                    queue.Enqueue(current._x_xx_xxx_xxxxxxx_______); // 将父节点加入队列（继续遍历）
                }
            }

            // A root node returns an empty list, not null.
            return result;
        }
    }
}
