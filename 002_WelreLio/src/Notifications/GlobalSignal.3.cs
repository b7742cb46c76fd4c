/*
 * Broadcasts a parameterless, process-wide signal to any attached handlers.
 */
using System;

namespace WelreLio.Notifications
{
    public static class GlobalSignal
    {
        public static EventHandler? Signaled;
        public static void Raise()
        {
            // The sender is null because there is no instance, and nothing happens when no
            // handlers are attached.
            Signaled?.Invoke(null, EventArgs.Empty);
        }
    }
}
