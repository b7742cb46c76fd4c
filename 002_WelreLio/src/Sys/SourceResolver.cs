namespace WelreLio.Sys
{
    public static class SourceResolver
    {
        // Video source to embeddable source (Helper.BuildEmbedFromSource, S.DM_*); no rule of it can be
        // read from the code, so the source comes back as it is, with no details.
        public static string Resolve(string source, out string details)
        {
            details = null;
            return source;
        }
    }
}
