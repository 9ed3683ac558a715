using System;

namespace Bravedor.Outlook.Service.Shared
{
    /// <summary>
    /// How much of an e-mail goes into its history.
    /// </summary>
    public enum HistoryFormatOptions
    {
        /// <summary>The subject only.</summary>
        SubjectOnly,
        /// <summary>The subject and the message text.</summary>
        SubjectAndMessage,
        /// <summary>The subject, the message and its attachments.</summary>
        IncludeAttachments,
        /// <summary>The body, with the whole message attached.</summary>
        BodyBeforeMessage,
        /// <summary>The body only.</summary>
        BodyOnly
    }
}
