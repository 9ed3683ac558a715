using System;

namespace Bravedor.Outlook.Service.Shared
{
    /// <summary>
    /// What is done with history when an e-mail is sent.
    /// </summary>
    public enum RecordHistoryOption
    {
        /// <summary>No history is recorded.</summary>
        DoNotRecord,
        /// <summary>History is recorded to the contacts of the recipients.</summary>
        RecordToRecipients,
        /// <summary>The user chooses the contacts.</summary>
        SelectContacts
    }
}
