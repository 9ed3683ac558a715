using System;

namespace Bravedor.Outlook.Service.Interfaces
{
    /// <summary>
    /// Gives the quick attach dialog of the provider.
    /// </summary>
    public interface IQuickAttachDlgService
    {
        /// <summary>
        /// Returns the quick attach dialog for the given services.
        /// </summary>
        IQuickAttachDialog QuickAttachDlg(IServiceProvider provider);
    }
}
