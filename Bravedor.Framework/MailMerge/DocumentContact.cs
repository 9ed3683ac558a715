namespace Bravedor.Framework.MailMerge
{
    /// <summary>
    /// The contacts merged into an open document (the values of MSWordMailMergeManager.openDocuments).
    /// </summary>
    public class DocumentContact
    {
        private IMergeContactList contacts;

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="contactList">the contacts merged into the document</param>
        public DocumentContact(IMergeContactList contactList)
        {
            this.contacts = contactList;
        }

        /// <summary>
        /// The contacts merged into the document.
        /// </summary>
        public IMergeContactList Contacts
        {
            get
            {
                return this.contacts;
            }
        }
    }
}
