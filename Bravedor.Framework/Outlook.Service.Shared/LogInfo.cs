using System;
using System.Diagnostics;

namespace Bravedor.Outlook.Service.Shared
{
    /// <summary>
    /// One log entry.
    /// </summary>
    public class LogInfo
    {
        private string message;
        private string source;
        private EventLogEntryType entryType;

        public LogInfo(string message, string source, EventLogEntryType entryType)
        {
            this.message = message;
            this.source = source;
            this.entryType = entryType;
        }

        /// <summary>
        /// The logged text.
        /// </summary>
        public string Message
        {
            get { return message; }
        }

        /// <summary>
        /// What wrote the entry.
        /// </summary>
        public string Source
        {
            get { return source; }
        }

        /// <summary>
        /// Error, warning or information.
        /// </summary>
        public EventLogEntryType EntryType
        {
            get { return entryType; }
        }
    }
}
