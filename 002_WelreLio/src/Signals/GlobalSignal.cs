/*
 * A static broadcast point where any caller fires Triggered for all subscribers, passing a null
 * sender.
 */
using System;

namespace WelreLio.Signals;

public static class GlobalSignal
{
    public static EventHandler Triggered;
    
	public static void Raise()
	{
		// Does nothing when no handler is attached.
		Triggered?.Invoke(null, EventArgs.Empty);
	}
}
