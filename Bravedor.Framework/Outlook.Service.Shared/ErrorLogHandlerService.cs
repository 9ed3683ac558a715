using System;
using Bravedor.Outlook.Service.Interfaces;

namespace Bravedor.Outlook.Service.Shared
{
    /// <summary>
    /// Handles the log of histories that failed.
    /// </summary>
    public class ErrorLogHandlerService : IErrorLogHandlerService
    {
        private IServiceProvider serviceProvider;

        public ErrorLogHandlerService(IServiceProvider services)
        {
            serviceProvider = services;
        }
    }
}
