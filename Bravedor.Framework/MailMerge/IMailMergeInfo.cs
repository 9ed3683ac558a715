namespace Bravedor.Framework.MailMerge
{
    /// <summary>
    /// What to merge and how to deliver it.
    /// </summary>
    public interface IMailMergeInfo
    {
        /// <summary>
        /// How the merged documents are delivered.
        /// </summary>
        OutputType OutputType { get; }

        /// <summary>
        /// The contacts to merge.
        /// </summary>
        IMergeContactList MergeContacts { get; }

        /// <summary>
        /// The template file.
        /// </summary>
        string MergeTemplate { get; }
    }
}
