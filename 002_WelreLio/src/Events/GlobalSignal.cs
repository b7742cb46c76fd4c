/*
 * Raise calls every handler attached to the static Raised delegate, passing a null sender and
 * empty args, and does nothing when none are attached.
 */
using System;

namespace WelreLio.Events
{
    public static class GlobalSignal
    {
        public static EventHandler Raised;
        public static void Raise()
        {
            Raised?.Invoke(null, EventArgs.Empty);
        }
    }
}
