/*
 * Shared static signal that any code can raise, with no sender or data.
 */
using System;

namespace WelreLio.Signals
{
    public static class AppSignal
    {
        public static EventHandler Signaled = null;

        /// <summary>
        /// Does nothing when no handler is attached.
        /// </summary>
        public static void Raise() => Signaled?.Invoke(null, EventArgs.Empty);
    }
}
