// Stand-in for the product's servers: the data behind the history services and the Web API,
// kept in plain tab-separated files (users, contacts, companies, groups, group members) in the
// data folder; histories, attachments and templates are written there too.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;

namespace Bravedor.StandInServer
{
    /// <summary>
    /// A contact of a database.
    /// </summary>
    public class ContactRecord
    {
        public Guid ID;
        public string Database;
        public string FirstName;
        public string LastName;
        public string Company;
        public string EmailAddress;
    }

    /// <summary>
    /// Reads and writes the data files of one data folder. Every call reads the files anew, so what
    /// one call writes the next one sees; calls are serialized by a lock.
    /// </summary>
    public class DataStore
    {
        private readonly string folder;
        private readonly object sync = new object();

        /// <summary>
        /// Uses folder for the data; when it is new, the shipped files of App_Data are copied into it.
        /// </summary>
        public DataStore(string folder, string shippedFolder)
        {
            this.folder = Path.GetFullPath(folder);
            if (!Directory.Exists(this.folder) || !Directory.EnumerateFileSystemEntries(this.folder).Any())
            {
                Directory.CreateDirectory(this.folder);
                foreach (string file in Directory.GetFiles(shippedFolder))
                {
                    File.Copy(file, Path.Combine(this.folder, Path.GetFileName(file)));
                }
            }
        }

        /// <summary>
        /// True when user and password are those of a user of database (database and user names
        /// without case). The password may come plain or encrypted, as the registry and the AMM file
        /// keep it.
        /// </summary>
        public bool IsUser(string database, string user, string password)
        {
            string decrypted = Decrypt(password);
            lock (sync)
            {
                return Read("users.txt").Any(r => Same(r[0], database) && Same(r[1], user) && (r[2] == password || r[2] == decrypted));
            }
        }

        /// <summary>
        /// The database of the user with this name and password, or null.
        /// </summary>
        public string DatabaseOfUser(string user, string password)
        {
            string decrypted = Decrypt(password);
            lock (sync)
            {
                string[] row = Read("users.txt").FirstOrDefault(r => Same(r[1], user) && (r[2] == password || r[2] == decrypted));
                return row == null ? null : row[0];
            }
        }

        /// <summary>
        /// All contacts of database.
        /// </summary>
        public List<ContactRecord> Contacts(string database)
        {
            lock (sync)
            {
                return Read("contacts.txt").Where(r => Same(r[1], database)).Select(r => new ContactRecord
                {
                    ID = new Guid(r[0]), Database = r[1], FirstName = r[2], LastName = r[3], Company = r[4], EmailAddress = r[5]
                }).ToList();
            }
        }

        /// <summary>
        /// Companies (id, name) of database.
        /// </summary>
        public List<KeyValuePair<Guid, string>> Companies(string database)
        {
            return Named("companies.txt", database);
        }

        /// <summary>
        /// Groups (id, name) of database.
        /// </summary>
        public List<KeyValuePair<Guid, string>> Groups(string database)
        {
            return Named("groups.txt", database);
        }

        /// <summary>
        /// Ids of the contacts in group groupId.
        /// </summary>
        public HashSet<Guid> GroupMembers(Guid groupId)
        {
            lock (sync)
            {
                return new HashSet<Guid>(Read("groupmembers.txt").Where(r => new Guid(r[0]) == groupId).Select(r => new Guid(r[1])));
            }
        }

        /// <summary>
        /// Adds a contact to the contacts file and gives it its new id.
        /// </summary>
        public void AddContact(ContactRecord contact)
        {
            lock (sync)
            {
                contact.ID = Guid.NewGuid();
                string line = string.Join("\t", new string[] { contact.ID.ToString(), contact.Database, Clean(contact.FirstName),
                    Clean(contact.LastName), Clean(contact.Company), Clean(contact.EmailAddress) });
                File.AppendAllText(Path.Combine(folder, "contacts.txt"), line + "\n", Encoding.UTF8);
            }
        }

        /// <summary>
        /// Writes a history as histories/{id}.xml: the given values, one contact element per contact,
        /// and, when attachment is not null, the attachment beside it as histories/{id}.{attachmentName}.
        /// Returns the new history's id.
        /// </summary>
        public Guid AddHistory(string database, IEnumerable<Guid> contacts, IDictionary<string, string> values, string attachmentName, byte[] attachment)
        {
            lock (sync)
            {
                Guid id = Guid.NewGuid();
                string dir = Directory.CreateDirectory(Path.Combine(folder, "histories")).FullName;
                XmlWriterSettings settings = new XmlWriterSettings();
                settings.Indent = true;
                using (XmlWriter writer = XmlWriter.Create(Path.Combine(dir, id + ".xml"), settings))
                {
                    writer.WriteStartElement("history");
                    writer.WriteAttributeString("id", id.ToString());
                    writer.WriteAttributeString("database", database);
                    writer.WriteAttributeString("recorded", XmlConvert.ToString(DateTime.Now, XmlDateTimeSerializationMode.RoundtripKind));
                    foreach (KeyValuePair<string, string> value in values)
                    {
                        writer.WriteElementString(value.Key, value.Value ?? string.Empty);
                    }
                    foreach (Guid contact in contacts)
                    {
                        writer.WriteStartElement("contact");
                        writer.WriteAttributeString("id", contact.ToString());
                        writer.WriteEndElement();
                    }
                    if (attachment != null)
                    {
                        string file = id + "." + Path.GetFileName(attachmentName);
                        File.WriteAllBytes(Path.Combine(dir, file), attachment);
                        writer.WriteElementString("attachment", file);
                    }
                    writer.WriteEndElement();
                }
                return id;
            }
        }

        /// <summary>
        /// Stores an uploaded template as templates/{name}, replacing one of the same name.
        /// </summary>
        public string AddTemplate(string name, byte[] content)
        {
            lock (sync)
            {
                string dir = Directory.CreateDirectory(Path.Combine(folder, "templates")).FullName;
                string path = Path.Combine(dir, name);
                File.WriteAllBytes(path, content);
                return path;
            }
        }

        /// <summary>
        /// Decrypts what the clients encrypted with Security.EncryptToString; "" for null or what does not decrypt.
        /// </summary>
        public static string Decrypt(string cipherText)
        {
            if (string.IsNullOrEmpty(cipherText))
            {
                return string.Empty;
            }
            try
            {
                Bravedor.Security.Cryptography.Security security;
                Bravedor.Security.Cryptography.DebugHelper.InitDebugSession(out security);
                return security.Decrypt(cipherText);
            }
            catch (Exception)
            {
                return string.Empty;
            }
        }

        private List<KeyValuePair<Guid, string>> Named(string file, string database)
        {
            lock (sync)
            {
                return Read(file).Where(r => Same(r[1], database)).Select(r => new KeyValuePair<Guid, string>(new Guid(r[0]), r[2])).ToList();
            }
        }

        private IEnumerable<string[]> Read(string file)
        {
            string path = Path.Combine(folder, file);
            if (!File.Exists(path))
            {
                return new string[0][];
            }
            return File.ReadAllLines(path, Encoding.UTF8).Where(l => l.Trim().Length > 0 && !l.StartsWith("#")).Select(l => l.Split('\t')).ToList();
        }

        private static bool Same(string a, string b)
        {
            return string.Equals(a, b, StringComparison.OrdinalIgnoreCase);
        }

        private static string Clean(string value)
        {
            return (value ?? string.Empty).Replace('\t', ' ').Replace('\r', ' ').Replace('\n', ' ');
        }
    }
}
