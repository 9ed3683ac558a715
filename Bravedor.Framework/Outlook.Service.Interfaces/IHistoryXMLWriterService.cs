using System;
using Bravedor.Outlook.Service.Shared;

namespace Bravedor.Outlook.Service.Interfaces
{
    /// <summary>
    /// Writes the history XML file that is sent to the history service.
    /// </summary>
    public interface IHistoryXMLWriterService
    {
        /// <summary>
        /// Writes the history of the message to historyFileName for the given contacts and database.
        /// </summary>
        void CreateHistoryXMLFile(string historyFileName, string messageFileLocation, OutlookHistoryType historyType,
            HistoryFormatOptions formatOptions, bool historyPrivate, bool excludeMyRecordQuickAttach,
            bool excludeMyRecordAutoAttach, bool recordToEmailAddresses, bool recordToSenderAddress,
            QuickAttachContactType quickAttachContactType, bool createMissingContacts, IContact[] contacts,
            IDatabaseInfo databaseInfo, IEmailMessageInfo messageInfo);
    }
}
