using System;

namespace Bravedor.Outlook.Service.Interfaces
{
    /// <summary>
    /// Tells whether the provider runs in debug mode, where full exception texts are shown.
    /// </summary>
    public interface IConfigDebug
    {
        /// <summary>
        /// True when the provider is configured for debugging.
        /// </summary>
        bool IsDebug { get; }
    }
}
