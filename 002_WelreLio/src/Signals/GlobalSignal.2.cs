/*
 * Broadcasts a senderless, argument-free notification to handlers attached to Raised.
 */
namespace WelreLio.Signals;

public static class GlobalSignal
{
    public static EventHandler? Raised;

    public static void Raise()
    {
        // Does nothing when no handler is attached.
        Raised?.Invoke(null, EventArgs.Empty);
    }
}
