namespace Bravedor.Shared.Diagnostics
{
    /// <summary>
    /// Writes errors to the product's log (see <see cref="Trace"/>), by the event they belong to.
    /// </summary>
    public static class ErrorLog
    {
        /// <summary>
        /// Errors while sending e-mail.
        /// </summary>
        public const string EMAIL_EVENT = "Email";

        /// <summary>
        /// Writes an error.
        /// </summary>
        /// <param name="eventSource">the event the error belongs to, e.g. <see cref="EMAIL_EVENT"/></param>
        /// <param name="message">the message</param>
        public static void WriteError(string eventSource, string message)
        {
            Trace.Write(eventSource, "Error", message);
        }
    }
}
