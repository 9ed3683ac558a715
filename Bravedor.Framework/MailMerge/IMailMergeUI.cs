using System;
using Bravedor.Shared.Utilities;

namespace Bravedor.Framework.MailMerge
{
    /// <summary>
    /// The program's side of a merge: progress, cancelling, sending and history.
    /// </summary>
    public interface IMailMergeUI
    {
        /// <summary>
        /// Set when the user cancels; the merge stops before the next contact.
        /// </summary>
        bool Cancelled { get; set; }

        /// <summary>
        /// Number of contacts to merge.
        /// </summary>
        int TotalRecords { get; set; }

        /// <summary>
        /// Number of the contact being merged.
        /// </summary>
        int CurrentRecord { get; set; }

        /// <summary>
        /// Key of the program's string that describes the current step.
        /// </summary>
        string DisplayStringKey { get; set; }

        /// <summary>
        /// Version of the installed Office.
        /// </summary>
        OfficeVersion MSOfficeVersion { get; set; }

        /// <summary>
        /// Whether the user may cancel.
        /// </summary>
        bool AllowUserCancel { get; set; }

        /// <summary>
        /// Format of prices.
        /// </summary>
        string CurrencyNumberFormat { get; set; }

        /// <summary>
        /// The program's string of that key.
        /// </summary>
        string GetLocalizedString(string key);

        /// <summary>
        /// Shows DisplayStringKey, CurrentRecord and TotalRecords.
        /// </summary>
        void SetStatus();

        /// <summary>
        /// Shows an error.
        /// </summary>
        void ShowExceptionMessage(Exception e);

        /// <summary>
        /// Records a history with details.
        /// </summary>
        void CreateHistory(IMergeContact contact, string regarding, string details, SystemHistoryType type);

        /// <summary>
        /// Records a history.
        /// </summary>
        void CreateHistory(IMergeContact contact, string regarding, SystemHistoryType type);

        /// <summary>
        /// Records a history with an attached file and details.
        /// </summary>
        void CreateHistory(IMergeContact contact, string regarding, string attachmentName, string details, SystemHistoryType type);

        /// <summary>
        /// Faxes a merged document.
        /// </summary>
        void SendFax(IMergeContact contact, IFaxMailMergeInfo mergeInfo, object mergeDocument);

        /// <summary>
        /// Sends a contact the merged document as an HTML e-mail.
        /// </summary>
        void SendEmail(IMergeContact contact, string messageBody);

        /// <summary>
        /// Creates an e-mail draft.
        /// </summary>
        void CreateEmailDraft(IMergeContact contact, string[] fields, string messageBody);

        /// <summary>
        /// Called after the last e-mail of a merge.
        /// </summary>
        void LastEmailSent();
    }
}
