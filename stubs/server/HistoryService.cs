// Stand-in for the product's servers: the Outlook history service (APFWHistoryService.asmx) and
// the mail-merge history service (Service.asmx, WriteHistory2), answering from the data files.
// Answers follow what the clients expect: a string result of "" means success, a number from
// GetContacts means that many contacts of the request were found, and a failed logon
// or a history without contacts gives the exception type name the clients look for.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.Serialization;

namespace Bravedor.StandInServer
{
    /// <summary>
    /// Which column a search or a sort applies to.
    /// </summary>
    [XmlType(Namespace = Soap.Ns)]
    public enum ColumnLookupSortType
    {
        Contact,
        Company
    }

    /// <summary>
    /// Sort direction.
    /// </summary>
    [XmlType(Namespace = Soap.Ns)]
    public enum ListSortDirection
    {
        Ascending,
        Descending
    }

    /// <summary>
    /// A page of contacts asked for and, on the way back, found.
    /// </summary>
    [XmlType(Namespace = Soap.Ns)]
    public class ContactsRequest
    {
        public int BatchSize;
        public ColumnLookupSortType LookupType;
        public string SearchString;
        public int StartPostition;
        public ListSortDirection SortOrder;
        public ColumnLookupSortType SortColumn;
        public OutlookContact[] Contacts;
        public int TotalContacts;
    }

    /// <summary>
    /// A contact as the proxies see it.
    /// </summary>
    [XmlType(Namespace = Soap.Ns)]
    public class OutlookContact
    {
        public Guid ID;
        public string Name;
        public string FirstName;
        public string LastName;
        public string Company;
        public string EmailAddress;
    }

    /// <summary>
    /// A sender or recipient of a message.
    /// </summary>
    [XmlType(Namespace = Soap.Ns)]
    public class OutlookRecipient
    {
        public string EmailAddress;
        public string Name;
    }

    /// <summary>
    /// A group or a company: id and name.
    /// </summary>
    [XmlType(Namespace = Soap.Ns)]
    public class OutlookGroup
    {
        public Guid ID;
        public string Name;
    }

    /// <summary>
    /// A company: id and name.
    /// </summary>
    [XmlType(Namespace = Soap.Ns)]
    public class OutlookCompany
    {
        public Guid ID;
        public string Name;
    }

    /// <summary>
    /// The contact to create.
    /// </summary>
    [XmlType(Namespace = Soap.Ns)]
    public class CreateContactRequest
    {
        public OutlookContact Contact;
    }

    /// <summary>
    /// All groups of the database.
    /// </summary>
    [XmlType(Namespace = Soap.Ns)]
    public class GroupRequest
    {
        public OutlookGroup[] Groups;
        public int Total;
    }

    /// <summary>
    /// All companies of the database.
    /// </summary>
    [XmlType(Namespace = Soap.Ns)]
    public class CompanyRequest
    {
        public OutlookCompany[] Companies;
        public int Total;
    }

    /// <summary>
    /// The operations of both history services.
    /// </summary>
    public class HistoryService
    {
        private const string InvalidLogon = "Bravedor.Framework.InvalidLogonException";
        private const string NoContactsFound = "Bravedor.Outlook.Service.Shared.NoContactsFoundException";
        private readonly DataStore store;

        public HistoryService(DataStore store)
        {
            this.store = store;
        }

        /// <summary>
        /// Runs the operation op (the element in the SOAP body) and returns the elements of its
        /// response in order: the result, then the echoed ref argument.
        /// </summary>
        public List<KeyValuePair<string, object>> Invoke(XmlElement op, IList<byte[]> attachments)
        {
            List<KeyValuePair<string, object>> ret = new List<KeyValuePair<string, object>>();
            string name = op.LocalName;
            string dbInfo = Soap.ReadString(op, "dbInfo");
            switch (name)
            {
                case "GetContacts":
                case "GetContactsFromCompany":
                case "GetContactsFromGroup":
                    {
                        ContactsRequest request = Soap.Read<ContactsRequest>(op, "request") ?? new ContactsRequest();
                        string result = GetContacts(name, request, dbInfo, Soap.ReadString(op, name == "GetContactsFromGroup" ? "groupId" : "companyId"));
                        ret.Add(new KeyValuePair<string, object>(name + "Result", result));
                        ret.Add(new KeyValuePair<string, object>("request", request));
                        break;
                    }
                case "GetCompanies":
                    {
                        CompanyRequest request = Soap.Read<CompanyRequest>(op, "request") ?? new CompanyRequest();
                        string[] logon = Logon(dbInfo);
                        if (logon != null)
                        {
                            request.Companies = store.Companies(logon[1]).OrderBy(c => c.Value)
                                .Select(c => new OutlookCompany { ID = c.Key, Name = c.Value }).ToArray();
                            request.Total = request.Companies.Length;
                        }
                        ret.Add(new KeyValuePair<string, object>(name + "Result", logon == null ? InvalidLogon : string.Empty));
                        ret.Add(new KeyValuePair<string, object>("request", request));
                        break;
                    }
                case "GetGroups":
                    {
                        GroupRequest request = Soap.Read<GroupRequest>(op, "request") ?? new GroupRequest();
                        string[] logon = Logon(dbInfo);
                        if (logon != null)
                        {
                            request.Groups = store.Groups(logon[1]).OrderBy(g => g.Value)
                                .Select(g => new OutlookGroup { ID = g.Key, Name = g.Value }).ToArray();
                            request.Total = request.Groups.Length;
                        }
                        ret.Add(new KeyValuePair<string, object>(name + "Result", logon == null ? InvalidLogon : string.Empty));
                        ret.Add(new KeyValuePair<string, object>("request", request));
                        break;
                    }
                case "CreateContact":
                    {
                        CreateContactRequest request = Soap.Read<CreateContactRequest>(op, "request");
                        string[] logon = Logon(dbInfo);
                        if (logon == null)
                        {
                            throw new SoapFault(InvalidLogon);
                        }
                        if (request == null || request.Contact == null)
                        {
                            throw new SoapFault("No contact to create.");
                        }
                        ContactRecord record = Create(logon[1], request.Contact);
                        request.Contact.ID = record.ID;
                        ret.Add(new KeyValuePair<string, object>(name + "Result", record.ID));
                        ret.Add(new KeyValuePair<string, object>("request", request));
                        break;
                    }
                case "ProcessOutlookHistory":
                    ret.Add(new KeyValuePair<string, object>(name + "Result", ProcessOutlookHistory(op, dbInfo, attachments)));
                    break;
                case "WriteHistory2":
                    ret.Add(new KeyValuePair<string, object>(name + "Result", WriteHistory2(op)));
                    break;
                default:
                    throw new SoapFault("Unknown operation " + name + ".");
            }
            return ret;
        }

        /// <summary>
        /// Fills request with a page of contacts (all of the database, of a company or of a group),
        /// searched, sorted and paged as it asks. Contacts of the request without an ID are found by
        /// e-mail address (none is created), and those found go first; the answer is then their number.
        /// </summary>
        private string GetContacts(string name, ContactsRequest request, string dbInfo, string filterId)
        {
            string[] logon = Logon(dbInfo);
            if (logon == null)
            {
                return InvalidLogon;
            }
            string database = logon[1];
            List<OutlookContact> found = new List<OutlookContact>();
            if (request.Contacts != null)
            {
                found.AddRange(store.Contacts(database).Where(c => request.Contacts.Any(r => r != null && r.ID == Guid.Empty
                    && string.Equals(r.EmailAddress, c.EmailAddress, StringComparison.OrdinalIgnoreCase))).Select(ToContact));
            }

            IEnumerable<ContactRecord> contacts = store.Contacts(database);
            Guid id;
            if (name != "GetContacts")
            {
                if (!Guid.TryParse(filterId, out id))
                {
                    return "Unknown company or group: " + filterId;
                }
                if (name == "GetContactsFromCompany")
                {
                    string company = store.Companies(database).Where(c => c.Key == id).Select(c => c.Value).FirstOrDefault();
                    contacts = contacts.Where(c => string.Equals(c.Company, company, StringComparison.OrdinalIgnoreCase));
                }
                else
                {
                    HashSet<Guid> members = store.GroupMembers(id);
                    contacts = contacts.Where(c => members.Contains(c.ID));
                }
            }

            string search = request.SearchString;
            if (!string.IsNullOrEmpty(search))
            {
                contacts = contacts.Where(c => Contains(request.LookupType == ColumnLookupSortType.Company ? c.Company
                    : c.FirstName + " " + c.LastName + "|" + c.LastName + ", " + c.FirstName, search));
            }
            IOrderedEnumerable<ContactRecord> sorted = request.SortColumn == ColumnLookupSortType.Company
                ? Order(contacts, c => c.Company, request.SortOrder).ThenBy(c => c.LastName).ThenBy(c => c.FirstName)
                : Order(contacts, c => c.LastName, request.SortOrder).ThenBy(c => c.FirstName);
            List<ContactRecord> all = sorted.ToList();

            IEnumerable<ContactRecord> page = all;
            if (request.BatchSize >= 0)
            {
                page = all.Skip(Math.Max(request.StartPostition - 1, 0)).Take(request.BatchSize);
            }
            request.TotalContacts = all.Count;
            request.Contacts = found.Concat(page.Select(ToContact)).ToArray();
            return found.Count > 0 ? found.Count.ToString() : string.Empty;
        }

        /// <summary>
        /// Records a history of a message for the contacts its history XML names and those whose
        /// e-mail addresses are among the addresses sent (and the senders', when the XML asks for it).
        /// The message attachment is stored as it came, encrypted.
        /// </summary>
        private string ProcessOutlookHistory(XmlElement op, string dbInfo, IList<byte[]> attachments)
        {
            string[] logon = Logon(dbInfo);
            if (logon == null)
            {
                return InvalidLogon;
            }
            string database = logon[1];
            XmlDocument history = new XmlDocument();
            history.LoadXml(DataStore.Decrypt(Soap.ReadString(op, "historyXml")));
            XmlElement root = history.DocumentElement;

            List<ContactRecord> contacts = store.Contacts(database);
            HashSet<Guid> linked = new HashSet<Guid>();
            foreach (XmlElement contact in root.SelectNodes("contacts/contact"))
            {
                Guid id;
                if (Guid.TryParse(contact.GetAttribute("id"), out id) && contacts.Any(c => c.ID == id))
                {
                    linked.Add(id);
                }
            }
            List<string> addresses = new List<string>();
            string sentAddresses = Soap.ReadString(op, "addresses");
            if (sentAddresses != null)
            {
                addresses.AddRange(DataStore.Decrypt(sentAddresses).Split('|'));
            }
            OutlookRecipient[] from = Soap.Read<OutlookRecipient[]>(op, "from") ?? new OutlookRecipient[0];
            if (root.GetAttribute("recordToSenderAddress") == "true")
            {
                addresses.AddRange(from.Select(r => r.EmailAddress));
            }
            foreach (ContactRecord contact in contacts.Where(c => addresses.Any(a => string.Equals(a, c.EmailAddress, StringComparison.OrdinalIgnoreCase))))
            {
                linked.Add(contact.ID);
            }
            if (linked.Count == 0)
            {
                return NoContactsFound;
            }

            string subject = Soap.ReadString(op, "subject");
            string body = Soap.ReadString(op, "body");
            Dictionary<string, string> values = new Dictionary<string, string>();
            values["type"] = root.GetAttribute("type");
            values["format"] = root.GetAttribute("format");
            values["private"] = root.GetAttribute("private");
            values["delivered"] = Soap.ReadString(op, "deliveryTime");
            values["subject"] = subject != null ? DataStore.Decrypt(subject) : root.SelectSingleNode("message/subject")?.InnerText;
            values["body"] = body != null ? DataStore.Decrypt(body) : root.SelectSingleNode("message/body")?.InnerText;
            values["from"] = Recipients(from);
            values["to"] = Recipients(Soap.Read<OutlookRecipient[]>(op, "to"));
            values["cc"] = Recipients(Soap.Read<OutlookRecipient[]>(op, "cc"));
            byte[] attachment = attachments.Count > 0 ? attachments[0] : null;
            return store.AddHistory(database, linked, values, "message.encrypted", attachment).ToString();
        }

        /// <summary>
        /// Records a mail-merge history (regarding, details, type, attachment) for the contacts with
        /// the given ids.
        /// </summary>
        private string WriteHistory2(XmlElement op)
        {
            string database = Soap.ReadString(op, "database");
            string user = Soap.ReadString(op, "user");
            string password = Soap.ReadString(op, "password") ?? string.Empty;
            if (!store.IsUser(database, user, password))
            {
                return InvalidLogon;
            }
            string[] ids = Soap.Read<string[]>(op, "contactIds") ?? new string[0];
            HashSet<Guid> contacts = new HashSet<Guid>(store.Contacts(database).Select(c => c.ID));
            List<Guid> linked = new List<Guid>();
            foreach (string id in ids)
            {
                Guid guid;
                if (Guid.TryParse(id, out guid) && contacts.Contains(guid))
                {
                    linked.Add(guid);
                }
            }
            if (linked.Count == 0)
            {
                return NoContactsFound;
            }
            Dictionary<string, string> values = new Dictionary<string, string>();
            values["type"] = Soap.ReadString(op, "historyType");
            values["regarding"] = Soap.ReadString(op, "regarding");
            values["details"] = Soap.ReadString(op, "details");
            string attachment = Soap.ReadString(op, "attachment");
            string attachmentName = Soap.ReadString(op, "attachmentName");
            return store.AddHistory(database, linked, values, string.IsNullOrEmpty(attachmentName) ? "attachment" : attachmentName,
                string.IsNullOrEmpty(attachment) ? null : Convert.FromBase64String(attachment)).ToString();
        }

        /// <summary>
        /// The decrypted "host|database|user|password|isDefault" of dbInfo when its user is a user of
        /// its database, else null.
        /// </summary>
        private string[] Logon(string dbInfo)
        {
            string[] fields = DataStore.Decrypt(dbInfo).Split('|');
            if (fields.Length >= 4 && store.IsUser(fields[1], fields[2], fields[3]))
            {
                return fields;
            }
            return null;
        }

        private ContactRecord Create(string database, OutlookContact contact)
        {
            ContactRecord record = new ContactRecord { Database = database, FirstName = contact.FirstName, LastName = contact.LastName,
                Company = contact.Company, EmailAddress = contact.EmailAddress };
            if (string.IsNullOrEmpty(record.FirstName) && string.IsNullOrEmpty(record.LastName))
            {
                // Only a display name: "First Last", or the address alone.
                string name = (contact.Name ?? string.Empty).Trim();
                int space = name.LastIndexOf(' ');
                record.FirstName = space > 0 ? name.Substring(0, space) : string.Empty;
                record.LastName = space > 0 ? name.Substring(space + 1) : (name.Length > 0 ? name : contact.EmailAddress);
            }
            store.AddContact(record);
            return record;
        }

        private static OutlookContact ToContact(ContactRecord c)
        {
            return new OutlookContact { ID = c.ID, Name = (c.FirstName + " " + c.LastName).Trim(), FirstName = c.FirstName,
                LastName = c.LastName, Company = c.Company, EmailAddress = c.EmailAddress };
        }

        private static IOrderedEnumerable<ContactRecord> Order(IEnumerable<ContactRecord> contacts, Func<ContactRecord, string> key, ListSortDirection direction)
        {
            return direction == ListSortDirection.Descending
                ? contacts.OrderByDescending(key, StringComparer.OrdinalIgnoreCase)
                : contacts.OrderBy(key, StringComparer.OrdinalIgnoreCase);
        }

        private static bool Contains(string text, string part)
        {
            return text != null && text.IndexOf(part, StringComparison.OrdinalIgnoreCase) >= 0;
        }

        private static string Recipients(OutlookRecipient[] recipients)
        {
            return recipients == null ? string.Empty : string.Join("; ", recipients.Select(r => r.Name + " <" + r.EmailAddress + ">"));
        }
    }
}
