using System;

namespace Bravedor.Outlook.Service.Shared
{
    /// <summary>
    /// Thrown when the configuration can't be read or stored.
    /// </summary>
    public class ConfigurationServiceException : Exception
    {
        public ConfigurationServiceException() { }
        public ConfigurationServiceException(string message) : base(message) { }
    }
}
