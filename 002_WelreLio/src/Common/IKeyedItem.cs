/*
 * Exposes a read-only Key whose type the implementer chooses.
 */
namespace WelreLio.Common {
    public interface IKeyedItem<T> {
    	T Key {
            get;
        }
    }
}
