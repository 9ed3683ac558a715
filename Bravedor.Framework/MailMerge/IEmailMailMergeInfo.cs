namespace Bravedor.Framework.MailMerge
{
    /// <summary>
    /// A merge to e-mail.
    /// </summary>
    public interface IEmailMailMergeInfo : IMailMergeInfo
    {
        /// <summary>
        /// Subject of the e-mails.
        /// </summary>
        string Subject { get; }

        /// <summary>
        /// What is checked and sent.
        /// </summary>
        MailMergeValidationType ValidationType { get; }

        /// <summary>
        /// Fields holding the e-mail addresses.
        /// </summary>
        string[] EmailFieldNameList(IMailMergeUI ui);

        /// <summary>
        /// Fields that must hold a value.
        /// </summary>
        string[] ValidationFieldList(IMailMergeUI ui);
    }
}
