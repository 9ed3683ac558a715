using System;
using Bravedor.Outlook.Service.Interfaces;

namespace Bravedor.Outlook.Service.Shared
{
    /// <summary>
    /// Handles the log of histories that were recorded.
    /// </summary>
    public class SuccessLogHandlerService : ISuccessLogHandlerService
    {
        private IServiceProvider serviceProvider;

        public SuccessLogHandlerService(IServiceProvider services)
        {
            serviceProvider = services;
        }
    }
}
