/*
 * Holds one shared static handler that RaiseNotified invokes with a null sender and empty
 * arguments.
 */
using System;
using System.Security.Cryptography;
using System.IO.Compression;
using Newtonsoft.Json.Linq;

namespace WelreLio.Notifications {
    public static class NotificationHub {
        public static EventHandler Notified;
        public static void RaiseNotified() {
            // Skips the call when no handler is attached.
            if (Notified != null) {
                Notified(null, EventArgs.Empty);
            }
        }
    }
}
