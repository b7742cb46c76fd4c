/*
 * Raise calls every handler attached to the shared static Signaled delegate.
 */
using System;

namespace WelreLio.Notifications
{
public static class GlobalSignal
 {
#region Events
 public static EventHandler Signaled;
#endregion Events
 public static void Raise( )
 {
 // Passes a null sender; does nothing when no handler is attached.
 Signaled?.Invoke( null , System.EventArgs.Empty );
 } //Raise
 } //class
} //namespace
