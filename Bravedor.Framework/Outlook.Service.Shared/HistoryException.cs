using System;

namespace Bravedor.Outlook.Service.Shared
{
    /// <summary>
    /// An error the history service answered with.
    /// </summary>
    public class HistoryException : Exception
    {
        private string errorType;

        /// <param name="errorType">The type name of the service's error, e.g. Bravedor.Framework.InvalidLogonException.</param>
        public HistoryException(string errorType) : base(errorType)
        {
            this.errorType = errorType;
        }

        /// <summary>
        /// The type name of the service's error; the key of the error rules and messages.
        /// </summary>
        public string ErrorType
        {
            get { return errorType; }
        }
    }
}
