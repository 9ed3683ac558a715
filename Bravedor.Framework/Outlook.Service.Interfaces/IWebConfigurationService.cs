using System;

namespace Bravedor.Outlook.Service.Interfaces
{
    /// <summary>
    /// The configuration of the web provider.
    /// </summary>
    public interface IWebConfigurationService : IConfigurationService, IConfigDebug
    {
        /// <summary>
        /// Where the provider is installed.
        /// </summary>
        string InstallPath { get; }
    }
}
