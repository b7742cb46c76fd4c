/*
 * Abstraction for checking whether a named typeface exists and resolving its location.
 */
namespace WelreLio._xxxxxx__xx__xx_xxxxxx
{
    public interface ITypefaceLocator
    {
        bool IsAvailable(string faceName);
        string Locate(
            string faceName, int fontSize, int lineSpacing, bool isTrueTypeSupported, bool isPfmSupported);
    }
}
