using System.Collections.Generic;
using System.Xml;
using Bravedor.Framework.MailMerge;

namespace BRAVEDORMailMerger
{
    /// <summary>
    /// One contact of the AMM file (element Contact or MyRecord, attribute Id, Field children with the values).
    /// </summary>
    internal class ContactData : IMergeContact
    {
        private const string EMAIL_FIELD = "TBL_CONTACT.EMAIL";
        private const string NAME_FIELD = "TBL_CONTACT.FULLNAME";

        private string id;
        private Dictionary<string, string> values = new Dictionary<string, string>();

        public ContactData(XmlElement contactNode)
        {
            id = contactNode.GetAttribute("Id");
            foreach (XmlElement field in contactNode.SelectNodes("Field"))
            {
                values[field.GetAttribute("Name")] = field.InnerText;
            }
        }

        /// <summary>
        /// The contact's id in the database.
        /// </summary>
        public string Id
        {
            get
            {
                return this.id;
            }
        }

        /// <summary>
        /// Value of a field, empty when the contact has none.
        /// </summary>
        public string GetValue(string fieldName)
        {
            string value;
            return values.TryGetValue(fieldName, out value) ? value : string.Empty;
        }

        /// <summary>
        /// E-mail address.
        /// </summary>
        public string EmailAddress
        {
            get
            {
                return GetValue(EMAIL_FIELD);
            }
        }

        /// <summary>
        /// Full name.
        /// </summary>
        public string FullName
        {
            get
            {
                return GetValue(NAME_FIELD);
            }
        }
    }

    /// <summary>
    /// The contacts to merge with, and My Record (the user's own contact).
    /// </summary>
    internal class ContactDataList : List<IMergeContact>, IMergeContactList
    {
        private IMergeContact myRecord;
        private bool hadInvalidContacts;

        /// <summary>
        /// Reads the Contacts element; with needEmail, contacts without an e-mail address are left out and counted.
        /// </summary>
        public ContactDataList(XmlNode contactsNode, bool needEmail)
        {
            if (contactsNode == null)
            {
                return;
            }
            XmlElement me = contactsNode.SelectSingleNode("MyRecord") as XmlElement;
            if (me != null)
            {
                myRecord = new ContactData(me);
            }
            foreach (XmlElement node in contactsNode.SelectNodes("Contact"))
            {
                ContactData contact = new ContactData(node);
                if (needEmail && contact.EmailAddress.Length == 0)
                {
                    hadInvalidContacts = true;
                    continue;
                }
                Add(contact);
            }
        }

        /// <summary>
        /// A list of one contact.
        /// </summary>
        public ContactDataList(IMergeContact contact)
        {
            Add(contact);
        }

        /// <summary>
        /// The user's own contact record.
        /// </summary>
        public IMergeContact MyRecord
        {
            get
            {
                return this.myRecord;
            }
        }

        /// <summary>
        /// Whether some contacts were left out for lack of valid data.
        /// </summary>
        public bool HadInvalidContacts
        {
            get
            {
                return this.hadInvalidContacts;
            }
        }
    }
}
