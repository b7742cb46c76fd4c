/*
 * Shared static signal: raising it calls every attached handler with no sender, and does nothing
 * when none are attached.
 */
using System;

namespace WelreLio.Events
{
    public static class AppSignal
    {
        public static EventHandler Signaled;
        public static void RaiseSignaled()
        {
            Signaled?.Invoke(null, EventArgs.Empty);
        }
    }
}
