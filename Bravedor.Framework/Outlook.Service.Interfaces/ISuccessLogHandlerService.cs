using System;

namespace Bravedor.Outlook.Service.Interfaces
{
    /// <summary>
    /// Handles the log of histories that were recorded.
    /// </summary>
    public interface ISuccessLogHandlerService
    {
    }
}
