namespace Bravedor.Framework.MailMerge
{
    /// <summary>
    /// Kind of history recorded for a contact.
    /// </summary>
    public enum SystemHistoryType
    {
        /// <summary>An e-mail was sent.</summary>
        Email,
        /// <summary>A call (history without the document).</summary>
        Call,
        /// <summary>A letter was printed.</summary>
        Letter
    }
}
