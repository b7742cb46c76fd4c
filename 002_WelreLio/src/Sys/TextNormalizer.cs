namespace WelreLio.Sys
{
    public static class TextNormalizer
    {
        // Normaliser run before the whitespace pass (Helper.CleanText, S, StringHighlighter, TextConverter):
        // Unicode normalization form C.
        public static string Normalize(string text)
        {
            return text.Normalize();
        }
    }
}
