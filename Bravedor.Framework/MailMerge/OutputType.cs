namespace Bravedor.Framework.MailMerge
{
    /// <summary>
    /// Where a mail merge delivers its documents.
    /// </summary>
    public enum OutputType
    {
        /// <summary>One document holding every contact, left open in Word.</summary>
        Save,
        /// <summary>One e-mail a contact, the merged document as its HTML body.</summary>
        Email,
        /// <summary>One printed document a contact.</summary>
        Printer
    }
}
