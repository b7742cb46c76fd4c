// Stand-in (not project code): LOG_NLOG is named by _xx___x___xxxxxx_xxxxxx/ZipArchiveHelper.cs, where its
// constants stand in the caller-line slot of a log call, and is defined nowhere. Values are NLog's level ordinals.
namespace WelreLio._xx___x___xxxxxx_xxxxxx
{
    public static class LOG_NLOG
    {
        public const int DEBUG = 1;
        public const int WARN = 3;
    }
}
