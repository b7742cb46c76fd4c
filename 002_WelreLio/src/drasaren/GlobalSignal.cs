/*
 * Static broadcast: Raise invokes the handlers stored in Raised, passing a null sender.
 */
using System;

namespace WelreLio.drasaren
{
    public static class GlobalSignal
    {
        public static EventHandler? Raised;

        public static void Raise()
        {
            // Does nothing when no handler is attached.
            Raised?.Invoke(default, EventArgs.Empty);
        }
    }
}
