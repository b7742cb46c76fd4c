/*
 * Marker attribute that carries no data; its constructor takes no arguments and does nothing.
 */
using System;

namespace WelreLio._x_lorlerix___xx_xx_xx_x_
{
    /// <summary>
    /// UmbraPreserveAttribute 是一个自定义特性，用于标记代码中的元素（如类、方法、字段等），
    /// 以防止链接器在裁剪时移除这些元素，从而避免运行时反射或序列化出现问题。
    /// </summary>
    public class UmbraPreserveAttribute : Attribute
    {
        public UmbraPreserveAttribute() { }
    }
}
