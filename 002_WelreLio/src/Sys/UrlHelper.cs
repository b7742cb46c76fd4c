using System;
using System.IO;

namespace WelreLio.Sys
{
    public static class UrlHelper
    {
        public static bool IsAbsolute(string value)
        {
            return Uri.TryCreate(value, UriKind.Absolute, out _);
        }

        // The result is always absolute, so the link rewrite loops (Helper.ResolveLinks and its twins) end.
        public static string Combine(string baseValue, string value)
        {
            Uri baseUri = IsAbsolute(baseValue) ? new Uri(baseValue) : new Uri(Path.GetFullPath(baseValue));
            return new Uri(baseUri, value).AbsoluteUri;
        }
    }
}
