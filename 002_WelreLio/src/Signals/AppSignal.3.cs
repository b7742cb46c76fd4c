/*
 * Static hook that calls any subscribed handlers whenever RaiseSignal runs.
 */
using System;

namespace WelreLio.Signals {
    public static class AppSignal {
        public static EventHandler SignalRaised;
        public static void RaiseSignal() {
            // With no subscribers this does nothing; the sender passed is null.
            SignalRaised?.Invoke(null, EventArgs.Empty);
        }
    }
}
