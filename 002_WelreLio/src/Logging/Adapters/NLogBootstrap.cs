/*
 * Chooses how loggers are built and directs NLog output to a directory. GetLogger calls a shared
 * static factory that creates NLogLogger instances until UseNamedLoggers switches it to
 * NamedLogger; loggers obtained earlier keep their type.
 */
using NLog;
using NLog.Config;
using NLog.Layouts;
using System.Runtime.CompilerServices;

namespace WelreLio.Logging.Adapters;
public static class NLogBootstrap
{
    public static void UseNamedLoggers()
    {
        loggerFactory = CreateNamedLogger;
    }
    public static ILogger GetLogger(string name)
        => loggerFactory(name);
    public static void SetLogDirectory(string directory)
    {
        // Creates the folder before storing it as an NLog configuration variable, which assumes a
        // configuration is already loaded.
        Directory.CreateDirectory(directory);
        LogManager.Configuration!.Variables[Decode("~vGh[AL6>\u00151-\u0003\u000E\0\u0014ðð", "x§\u008Ec£Õ\u0007")] = (Layout)directory;
    }
    static string Decode(string text, string key)
    {
        char seed=(char)(key[0]+key[1]+key[2]+key[3]);
        char[] chars=text.ToCharArray();
        for (int i=0;i<chars.Length;i++) {
            chars[i]=(char)(chars[i]^(seed+i*7)%255);
        }
        return new string(chars);
    }
    static ILogger CreateNamedLogger(string name) => new NamedLogger(name);
    static ILogger CreateNLogLogger(string name) => new NLogLogger(name);
    static Func<string, ILogger> loggerFactory = CreateNLogLogger;
}
