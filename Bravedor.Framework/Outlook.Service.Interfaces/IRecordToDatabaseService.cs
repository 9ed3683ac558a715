using System;
using System.Windows.Forms;

namespace Bravedor.Outlook.Service.Interfaces
{
    /// <summary>
    /// Records e-mail history to the database.
    /// </summary>
    public interface IRecordToDatabaseService
    {
        /// <summary>
        /// Records a queued history; returns the new history's id, or an empty string.
        /// </summary>
        string Record(IEmailHistoryInfo historyInfo);

        /// <summary>
        /// Lets the user create a contact and records the history to it.
        /// </summary>
        string CreateNewContactRecord(IWin32Window parent, IEmailHistoryInfo historyInfo);

        /// <summary>
        /// Lets the user choose contacts and records the history to them.
        /// </summary>
        string SelectContactsRecord(IWin32Window parent, IEmailHistoryInfo historyInfo);
    }
}
