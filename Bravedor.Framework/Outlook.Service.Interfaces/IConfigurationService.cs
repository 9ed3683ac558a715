using System;
using Bravedor.Outlook.Service.Shared;

namespace Bravedor.Outlook.Service.Interfaces
{
    /// <summary>
    /// The provider's stored settings: the history database and the history options.
    /// </summary>
    public interface IConfigurationService
    {
        /// <summary>
        /// The database that history is recorded to.
        /// </summary>
        IDatabaseInfo Database { get; set; }

        /// <summary>
        /// How much of a sent e-mail goes into its history.
        /// </summary>
        HistoryFormatOptions FormatSendOption { get; set; }

        /// <summary>
        /// The history option offered by default when an e-mail is sent.
        /// </summary>
        RecordHistoryOption DefaultSendRecordHistoryOption { get; set; }

        /// <summary>
        /// Whether history of sent e-mails is made private.
        /// </summary>
        bool HistorySendPrivateOption { get; set; }

        /// <summary>
        /// Whether history attached to chosen contacts is made private by default.
        /// </summary>
        bool HistoryAttachPrivateOption { get; }
    }
}
