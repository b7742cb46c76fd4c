/*
 * Defines font lookups: whether a family exists, and a file path for a family, weight, width and
 * slant.
 */
namespace WelreLio.Sys
{
    public interface ITypefaceLocator
    {
        bool HasTypeface(string familyName);

        string? FindTypefacePath(string? familyName, int weight, int width,
            bool italic, bool oblique);
    }
}
