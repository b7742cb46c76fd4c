/*
 * Contract for checking a family name and locating a typeface string by weight, width, boldness
 * and italics.
 */
namespace WelreLio._x_x_xxx__xx__x_xxx_x___;
public interface ITypefaceLocator
{
    bool HasTypeface(string familyName);
    string LocateTypeface(string familyName,
            int weight, int width, bool isBold,
            bool isItalic);
}
