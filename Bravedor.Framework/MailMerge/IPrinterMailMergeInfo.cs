namespace Bravedor.Framework.MailMerge
{
    /// <summary>
    /// A merge to the printer.
    /// </summary>
    public interface IPrinterMailMergeInfo : IMailMergeInfo
    {
        /// <summary>
        /// Regarding text of the history.
        /// </summary>
        string Regarding { get; }

        /// <summary>
        /// Whether the printed document is attached to the contact's history.
        /// </summary>
        bool AttachDocumentToContact { get; }

        /// <summary>
        /// Whether a history is recorded for each contact.
        /// </summary>
        bool RecordHistory { get; }
    }
}
