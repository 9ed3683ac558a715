using System;

namespace Bravedor.Outlook.Service.Shared
{
    /// <summary>
    /// Thrown when the history service found no contact to record the history to.
    /// </summary>
    public class NoContactsFoundException : Exception
    {
        public NoContactsFoundException(string message) : base(message) { }
    }
}
