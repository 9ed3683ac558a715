using System;
using Bravedor.Outlook.Service.Interfaces;
using Bravedor.Outlook.Service.Shared;

namespace Bravedor.Outlook.Service.Web
{
    /// <summary>
    /// Returns a new QuickAttachDlg bound to the given provider on every call. Nothing is cached,
    /// so each caller gets its own dialog instance.
    /// </summary>
    public class QuickAttachDlgService : IQuickAttachDlgService
    {
        public IQuickAttachDialog QuickAttachDlg(IServiceProvider provider)
        {
            //When no username and password are supplied this sipmly fetches the default dialog.
            // Inhereit this class and implement your own custom IQuickAttachDlg class.
            // Modify this function to supply the username and password to your instance of IQuickAttachDlg.
            // The IQuickAttachDlg is the class that launches the file open dialog. If you have a single quick attach location
            // and do not wish to show the file open dialog then overide the default launch method and call your attach first method.
            IQuickAttachDialog outlookAttachTo = new QuickAttachDlg(provider);
            return outlookAttachTo;
        }
    }
}
