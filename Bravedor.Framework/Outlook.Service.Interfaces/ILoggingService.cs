using System;
using Bravedor.Outlook.Service.Shared;

namespace Bravedor.Outlook.Service.Interfaces
{
    /// <summary>
    /// Writes log entries.
    /// </summary>
    public interface ILoggingService
    {
        /// <summary>
        /// Writes one log entry.
        /// </summary>
        void LogMessage(LogInfo logInfo);
    }
}
