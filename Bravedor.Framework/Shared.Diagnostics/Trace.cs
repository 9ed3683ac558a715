using System;
using System.Diagnostics;
using System.IO;

namespace Bravedor.Shared.Diagnostics
{
    /// <summary>
    /// Writes trace entries and events to the product's log file, Bravedor.log in the temporary
    /// folder, and to the System.Diagnostics trace listeners.
    /// </summary>
    public static class Trace
    {
        private static readonly object logLock = new object();

        /// <summary>
        /// The log file every entry is appended to.
        /// </summary>
        public static readonly string LogFile = Path.Combine(Path.GetTempPath(), "Bravedor.log");

        /// <summary>
        /// Writes an exception at the given trace level.
        /// </summary>
        public static void WriteLine(Exception exception, TraceCategory category, TraceLevel level)
        {
            Write(category.ToString(), level.ToString(), exception.ToString());
        }

        /// <summary>
        /// Writes an exception as an event.
        /// </summary>
        public static void WriteEvent(Exception exception, EventLogEntryType entryType, TraceCategory category, int eventId)
        {
            Write(category.ToString(), entryType.ToString(), string.Format("[{0}] {1}", eventId, exception));
        }

        /// <summary>
        /// Writes a message, with its details when there are any, as an event.
        /// </summary>
        public static void WriteEvent(string message, EventLogEntryType entryType, TraceCategory category, int eventId, string details)
        {
            string text = string.Format("[{0}] {1}", eventId, message);
            if (!string.IsNullOrEmpty(details))
            {
                text += Environment.NewLine + details;
            }
            Write(category.ToString(), entryType.ToString(), text);
        }

        /// <summary>
        /// Appends one entry, stamped with the time and the process, to the log file and the trace listeners.
        /// </summary>
        internal static void Write(string source, string level, string text)
        {
            string entry = string.Format("{0:yyyy-MM-dd HH:mm:ss.fff} [{1}] {2} {3}: {4}",
                DateTime.Now, Process.GetCurrentProcess().Id, source, level, text);
            System.Diagnostics.Trace.WriteLine(entry);
            lock (logLock)
            {
                try
                {
                    File.AppendAllText(LogFile, entry + Environment.NewLine);
                }
                catch (IOException)
                {
                    // Another process holds the file: the trace listeners still have the entry.
                }
            }
        }
    }
}
