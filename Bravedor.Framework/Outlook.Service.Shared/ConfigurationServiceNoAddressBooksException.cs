using System;

namespace Bravedor.Outlook.Service.Shared
{
    /// <summary>
    /// Thrown when no address book is configured to take the database from.
    /// </summary>
    public class ConfigurationServiceNoAddressBooksException : ConfigurationServiceException
    {
        public ConfigurationServiceNoAddressBooksException() { }
        public ConfigurationServiceNoAddressBooksException(string message) : base(message) { }
    }
}
