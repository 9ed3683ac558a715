using System.Collections.Generic;
using Bravedor.Framework.MailMerge;

namespace BRAVEDORMailMerger
{
    /// <summary>
    /// Data source for mail merge
    /// </summary>
    internal class WebMailMergeDataSource : IMailMergeDataSource
    {
        private IMailMergeInfo info;
        private SortedList<string, WebMailMergeFieldDescriptor> fields;

        public WebMailMergeDataSource(IMailMergeInfo mergeInfo, SortedList<string, WebMailMergeFieldDescriptor> fieldList)
        {
            this.info = mergeInfo;
            this.fields = fieldList;
        }

        /// <summary>
        /// Merge information
        /// </summary>
        public IMailMergeInfo MergeInfo
        {
            get
            {
                return this.info;
            }
        }

        /// <summary>
        /// Get contact composite field descriptor.
        /// </summary>
        /// <returns></returns>
        public IMailMergeFieldDescriptor GetContactCompanyNameCompositeFieldDescriptor()
        {
             // GetValue in WebMailMergeFieldDescriptor matches this exact name and reads the
             // contact's company name field for it, whatever type the descriptor has.
             return new WebMailMergeFieldDescriptor("ContactCompanyNameComposite");
        }

        /// <summary>
        /// Get composite contact full name field descriptor.
        /// </summary>
        /// <returns></returns>
        public IMailMergeFieldDescriptor GetContactFullNameCompositeFieldDescriptor()
        {
            return new WebMailMergeFieldDescriptor("ContactFullNameComposite");
        }

        /// <summary>
        /// Get field descriptor.
        /// </summary>
        /// <param name="fieldName"></param>
        /// <returns></returns>
        public IMailMergeFieldDescriptor GetFieldDescriptor(string fieldName)
        {
            // A name found in the list returns its stored descriptor, which carries the display
            // name, type and precision set on it. Any other name gets a new descriptor with only
            // the name set and its type left at the enum default.
            if (this.fields.ContainsKey(fieldName))
            {
                return this.fields[fieldName];
            }
            else
            {
                return new WebMailMergeFieldDescriptor(fieldName);
            }
            
        }

        /// <summary>
        /// My contact record
        /// </summary>
        public IMergeContact MyRecord
        {
            get
            {
                // MergeContacts must hold a ContactDataList, or this cast throws
                // InvalidCastException.
                return ((ContactDataList)this.info.MergeContacts).MyRecord;
            }
        }

        /// <summary>
        /// Display country code
        /// </summary>
        /// <param name="c"></param>
        /// <param name="countryCode"></param>
        /// <returns></returns>
        public bool DisplayCountryCode(IMergeContact c, out string countryCode)
        {
            // This never reports a country code: it always returns false with an empty string.
            countryCode = "";
            return false;
        }

        /// <summary>
        /// Contact as contact list.
        /// </summary>
        /// <param name="contact"></param>
        /// <returns></returns>
        public IMergeContactList GetContactAsContactList(IMergeContact contact)
        {
            // Wraps the one contact in a new ContactDataList, so it can be merged as a list of its
            // own.
            return new ContactDataList(contact);
        }
    }
}
