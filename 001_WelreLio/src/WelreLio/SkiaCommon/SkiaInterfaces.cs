using SkiaSharp;

namespace WelreLio.SkiaCommon
{
    /// <summary>
    /// Provides typefaces.
    /// </summary>
    public interface ISkiaTypefaceManager
    {
        /// <summary>
        /// Gets a typeface by name.
        /// </summary>
        /// <param name="name">The typeface name.</param>
        /// <returns></returns>
        SKTypeface GetTypeface(string name);

        /// <summary>
        /// Gets a typeface by family and style.
        /// </summary>
        /// <param name="familyName">The family name.</param>
        /// <param name="bold">True means bold.</param>
        /// <param name="style">The style.</param>
        /// <returns></returns>
        SKTypeface GetTypeface(string familyName, bool bold, char style);
    }

    /// <summary>
    /// A test view.
    /// </summary>
    public interface ISkiaTestView
    {
        /// <summary>
        /// Sets the background color.
        /// </summary>
        void SetBackgroundColor(SKColor color);

        bool EnsureVisible();
    }
}
