/*
 * Broadcasts an argument-free signal to handlers on one shared static delegate.
 */
using System;

namespace WelreLio.Notifications
{
    public static class SignalHub
    {
        public static EventHandler Signaled;
        public static void Raise()
        {
            // With no handlers attached, Raise does nothing.
            Signaled?.Invoke(null, EventArgs.Empty);
        }
    }
}
