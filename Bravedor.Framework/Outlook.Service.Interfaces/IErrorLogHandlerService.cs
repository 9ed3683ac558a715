using System;

namespace Bravedor.Outlook.Service.Interfaces
{
    /// <summary>
    /// Handles the log of histories that failed.
    /// </summary>
    public interface IErrorLogHandlerService
    {
    }
}
