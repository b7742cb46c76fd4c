/*
 * Declares typeface lookup by name: an existence check, and a path chosen by weight, style, bold
 * and italic.
 */
namespace WelreLio.Sys
{
    public interface ITypefaceLocator
    {
        bool Exists(string typefaceName);
        string GetPath(string typefaceName, int weight, int style, bool bold, bool italic);
    }
}
