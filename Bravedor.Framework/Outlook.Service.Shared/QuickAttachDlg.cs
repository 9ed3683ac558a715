using System;
using System.Windows.Forms;
using Bravedor.Outlook.Service.Interfaces;

namespace Bravedor.Outlook.Service.Shared
{
    /// <summary>
    /// The default quick attach dialog: the file open dialog.
    /// </summary>
    public class QuickAttachDlg : IQuickAttachDialog
    {
        private IServiceProvider serviceProvider;

        public QuickAttachDlg(IServiceProvider provider)
        {
            serviceProvider = provider;
        }

        #region IQuickAttachDialog Members

        /// <summary>
        /// Shows the file open dialog; returns the chosen files, or an empty array when cancelled.
        /// </summary>
        public virtual string[] Launch(IWin32Window owner)
        {
            using (OpenFileDialog dialog = new OpenFileDialog())
            {
                dialog.Title = Localization.GetText("QuickAttachDialogTitle");
                dialog.Multiselect = true;
                if (dialog.ShowDialog(owner) == DialogResult.OK)
                {
                    return dialog.FileNames;
                }
            }
            return new string[0];
        }

        #endregion
    }
}
