/*
 * Process-wide signal that notifies attached handlers without a sender or data.
 */
namespace WelreLio.Notifications;
public static class GlobalSignal
{
    public static EventHandler Signaled = default!;
    public static void Raise()
    {
        // Does nothing while no handler is attached.
        Signaled?.Invoke(null, EventArgs.Empty);
    }
}
