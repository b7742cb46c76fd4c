namespace WelreLio.Sys
{
    public static class TextNormalizer
    {
        // Normaliser run before the whitespace pass (Helper.CleanText, S, StringHighlighter, TextConverter);
        // no rule of it can be read from the code, so the text comes back as it is.
        public static string Normalize(string text)
        {
            return text;
        }
    }
}
