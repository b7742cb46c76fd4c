using System;

namespace WelreLio.Notifications;

public static class GlobalSignal
{
	/// <summary>
	/// Plain delegate field, so callers can also reassign it.
	/// </summary>
	public static EventHandler Signaled;

	public static void Signal()
	{
		// Sender is null; nothing happens without subscribers.
		Signaled?.Invoke(null, EventArgs.Empty);
	}
}
