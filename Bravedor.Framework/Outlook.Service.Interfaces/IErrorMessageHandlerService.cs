using System;

namespace Bravedor.Outlook.Service.Interfaces
{
    /// <summary>
    /// Turns an error met while recording a queued history into a message, and decides whether
    /// the history stays in the queue.
    /// </summary>
    public interface IErrorMessageHandlerService
    {
        /// <summary>
        /// Returns the message for the error; continueToProccess tells whether to try again.
        /// </summary>
        string ProcessErrorEvent(Exception e, int currentFailureCount, DateTime firstDateTimeForError, out bool continueToProccess);
    }
}
