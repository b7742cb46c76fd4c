using System;

namespace WelreLio.Notifications
{
	public static class GlobalNotifier
	{
		public static EventHandler Notified;

		public static void Raise()
		{
			// The field is read once, so with no handlers nothing runs; sender is null.
			GlobalNotifier.Notified?.Invoke(null, EventArgs.Empty);
		}
	}
}
