/*
 * Holds the settings for recording one e-mail history: the data and message files, the target
 * database, the contact ids, the parsed message, and the format and attach options. Every member
 * except Contacts is a plain settable property with no checks.
 */
using System;
using System.Collections.Generic;
using Bravedor.Outlook.Service.Interfaces;

namespace Bravedor.Outlook.Service.Shared
{
    /// <summary>
    /// One e-mail history to record: its files, database, contacts and options.
    /// </summary>
    public class EmailHistoryInfo : IEmailHistoryInfo
    {
        /// <summary>
        /// This list is created once per object, and the Contacts getter returns this same list.
        /// Callers therefore fill it in place and can never set it to null.
        /// </summary>
        private List<Guid> contacts = new List<Guid>();

        /// <summary>
        /// The ids of the contacts the history is recorded to.
        /// </summary>
        public List<Guid> Contacts
        {
            get { return contacts; }
        }

        public bool CreateMissingContacts { get; set; }
        public IDatabaseInfo DatabaseInformation { get; set; }
        public string DataFileName { get; set; }
        public bool ExcludeMyRecord_QuickAttach { get; set; }
        public bool ExcludeMyRecord_AutoAttach { get; set; }
        public HistoryFormatOptions HistoryFormatOptions { get; set; }
        public HistoryProcessInfo HistoryInfo { get; set; }
        public bool HistoryPrivateOption { get; set; }
        public OutlookHistoryType HistoryType { get; set; }
        public string MessageFileLocation { get; set; }
        public IEmailMessageInfo MessageInfo { get; set; }
        public QuickAttachContactType QuickAttachContactType { get; set; }
        public bool RecordToEmailAddresses { get; set; }
        public bool RecordToSenderAddress { get; set; }
    }
}
