/*
 * Contract for items that expose a read-only key of generic type T.
 */
namespace WelreLio._x_x_xxx__xx__x_xxx_x___;
public interface IKeyedItem<T>
{
    T Key { get; }
}
