using System;
using Bravedor.Outlook.Service.Shared;

namespace Bravedor.Outlook.Service.Interfaces
{
    /// <summary>
    /// One queued e-mail history: the data file, the message file and how to record them.
    /// </summary>
    public interface IEmailHistoryInfo
    {
        /// <summary>
        /// The history XML file written by IHistoryXMLWriterService.
        /// </summary>
        string DataFileName { get; }

        /// <summary>
        /// The database the history goes to.
        /// </summary>
        IDatabaseInfo DatabaseInformation { get; }

        /// <summary>
        /// The message's headers and body, read from the message file when not set.
        /// </summary>
        IEmailMessageInfo MessageInfo { get; set; }

        /// <summary>
        /// The saved message file.
        /// </summary>
        string MessageFileLocation { get; }

        /// <summary>
        /// How much of the message goes into the history.
        /// </summary>
        HistoryFormatOptions HistoryFormatOptions { get; }

        /// <summary>
        /// Whether the history is recorded to the contacts of the message's addresses.
        /// </summary>
        bool RecordToEmailAddresses { get; }
    }
}
