/*
 * Holds the output type, contact list and template name for a merge, set once through the internal
 * constructor and exposed through read-only properties. The e-mail and quote variants derive from
 * it.
 */
using Bravedor.Framework.MailMerge;

namespace BRAVEDORMailMerger
{
    /// <summary>
    /// General mail merge information
    /// </summary>
    public class WebMailMergeInfo : IMailMergeInfo
    {
        private OutputType type;
        private ContactDataList contacts;
        private string template;

        /// <summary>
        /// The values are stored as given, with no checks.
        /// </summary>
        internal WebMailMergeInfo(OutputType outType, ContactDataList contactList, string templateName)
        {
            this.type = outType;
            this.contacts = contactList;
            this.template = templateName;
        }

        /// <summary>
        /// Output type
        /// </summary>
        public OutputType OutputType
        {
            get
            {
                return this.type;
            }
        }

        /// <summary>
        /// Merge contacts
        /// </summary>
        public IMergeContactList MergeContacts
        {
            get
            {
                return this.contacts;
            }
        }

        /// <summary>
        /// Merge template
        /// </summary>
        public string MergeTemplate
        {
            get
            {
                return this.template;
            }
        }
    }
}
