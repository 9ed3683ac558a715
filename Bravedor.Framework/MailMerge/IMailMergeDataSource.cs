namespace Bravedor.Framework.MailMerge
{
    /// <summary>
    /// The data of a merge: what to merge, the fields and the user's own record.
    /// </summary>
    public interface IMailMergeDataSource
    {
        /// <summary>
        /// What to merge and how to deliver it.
        /// </summary>
        IMailMergeInfo MergeInfo { get; }

        /// <summary>
        /// The user's own contact record (the MY: fields).
        /// </summary>
        IMergeContact MyRecord { get; }

        /// <summary>
        /// The field of that name.
        /// </summary>
        IMailMergeFieldDescriptor GetFieldDescriptor(string fieldName);

        /// <summary>
        /// The field giving a contact's company name.
        /// </summary>
        IMailMergeFieldDescriptor GetContactCompanyNameCompositeFieldDescriptor();

        /// <summary>
        /// The field giving a contact's full name.
        /// </summary>
        IMailMergeFieldDescriptor GetContactFullNameCompositeFieldDescriptor();

        /// <summary>
        /// Whether a contact's address shows its country code, and which.
        /// </summary>
        bool DisplayCountryCode(IMergeContact c, out string countryCode);

        /// <summary>
        /// A list holding only this contact.
        /// </summary>
        IMergeContactList GetContactAsContactList(IMergeContact contact);
    }
}
