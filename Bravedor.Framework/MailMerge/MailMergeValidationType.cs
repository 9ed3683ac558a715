namespace Bravedor.Framework.MailMerge
{
    /// <summary>
    /// What an e-mail merge checks and sends.
    /// </summary>
    public enum MailMergeValidationType
    {
        /// <summary>The merged document is sent as an HTML body.</summary>
        HtmlBody
    }
}
