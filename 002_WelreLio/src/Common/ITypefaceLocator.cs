/*
 * Checks whether a font family is available and returns a string for a family with given weight,
 * stretch and style.
 */
namespace WelreLio.Common {
    public interface ITypefaceLocator {
    	bool IsAvailable(string familyName);
    	string Locate(string familyName, int weight, int stretch, bool isBold, bool isItalic);
    }
}
