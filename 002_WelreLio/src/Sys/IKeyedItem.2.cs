/*
 * Declares a contract for items that expose a read-only key of type T.
 */
namespace WelreLio.Sys
{
	public interface IKeyedItem<T>
	{
		T Key
		{
			get;
		}
	}
}
