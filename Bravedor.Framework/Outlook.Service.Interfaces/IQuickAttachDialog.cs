using System;
using System.Windows.Forms;

namespace Bravedor.Outlook.Service.Interfaces
{
    /// <summary>
    /// The quick attach dialog: lets the user pick the files to attach.
    /// </summary>
    public interface IQuickAttachDialog
    {
        /// <summary>
        /// Shows the dialog and returns the chosen files, or an empty array when cancelled.
        /// </summary>
        string[] Launch(IWin32Window owner);
    }
}
