namespace WelreLio.Sys
{
    /// <summary>
    /// Makes a zip entry name safe to use as a local path: each '/'-separated segment has the
    /// characters Windows forbids in names and control characters replaced with '_'.
    /// A clean name is returned unchanged, so callers can compare to spot a rename.
    /// </summary>
    public static class PathSanitizer
    {
        private const string InvalidChars = "\\:*?\"<>|";

        public static string Sanitize(string path, bool skipDotLeadingReplacement, bool isFile)
        {
            System.Text.StringBuilder builder = new System.Text.StringBuilder(path);
            for (int i = 0; i < builder.Length; i++)
            {
                char c = builder[i];
                if (InvalidChars.IndexOf(c) != -1 || c < ' ')
                {
                    builder[i] = '_';
                }
                else if (c == '.' && !skipDotLeadingReplacement && (i == 0 || builder[i - 1] == '/'))
                {
                    builder[i] = '_';
                }
            }

            return builder.ToString();
        }
    }
}
