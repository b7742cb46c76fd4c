/*
 * Static helpers: one logs a faulted task's exception through the class logger, the other removes
 * a dictionary key and reports whether it was there.
 */
using System.Collections.Concurrent;
using System.Threading.Tasks;
using WelreLio.Sys.Logging;

namespace WelreLio.Common
{
    public static class ConcurrencyHelpers
    {
        private static readonly ILogger Logger = LoggerFactory.GetLogger("ConcurrencyHelpers");

        public static void EnableExceptionLogging(Task task)
        {
            // OnlyOnFaulted keeps the continuation from running after success or cancellation, so
            // nothing is logged for those.
            task.ContinueWith(t => Logger.Error(LogMessage.Create("{0}", t.Exception)), TaskContinuationOptions.OnlyOnFaulted);
        }

        public static bool TryRemoveKey<TKey, TValue>(ConcurrentDictionary<TKey, TValue> dictionary, TKey key)
        {
            return dictionary.TryRemove(key, out _);
        }
    }
}
