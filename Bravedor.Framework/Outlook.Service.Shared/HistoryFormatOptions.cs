using System;

namespace Bravedor.Outlook.Service.Shared
{
    /// <summary>
    /// How much of an e-mail goes into its history. The options page and the recorder name the
    /// same option twice: BodyOnly is SubjectAndMessage, BodyBeforeMessage is IncludeAttachments.
    /// In this order ToString (the name stored in the registry) gives the options page's names.
    /// </summary>
    public enum HistoryFormatOptions
    {
        /// <summary>The subject only.</summary>
        SubjectOnly,
        /// <summary>SubjectAndMessage as the recorder names it: the body is sent.</summary>
        BodyOnly = SubjectAndMessage,
        /// <summary>The subject and the message text.</summary>
        SubjectAndMessage = 1,
        /// <summary>The subject, the message and its attachments.</summary>
        IncludeAttachments,
        /// <summary>IncludeAttachments as the recorder names it: the whole message is attached.</summary>
        BodyBeforeMessage = IncludeAttachments
    }
}
