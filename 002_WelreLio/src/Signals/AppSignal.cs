/*
 * Global notification: RaiseSignal invokes every handler attached to SignalRaised.
 */
using System;

namespace WelreLio.Signals;

public static class AppSignal
{
    public static EventHandler? SignalRaised;

    /// <summary>
    /// Does nothing when no handler is attached; sender is null.
    /// </summary>
    public static void RaiseSignal() => SignalRaised?.Invoke(null, EventArgs.Empty);
}
