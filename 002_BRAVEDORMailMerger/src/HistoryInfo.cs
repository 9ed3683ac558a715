using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Xml;
using Bravedor.Framework.MailMerge;
using Microsoft.Win32;

namespace BRAVEDORMailMerger
{
    /// <summary>
    /// The history the AMM file asks to record for each contact (History element: AttachDocument, Regarding, and the
    ///   Database, User and encrypted Password to record it with), written through the mail-merge history service.
    /// </summary>
    internal class HistoryInfo
    {
        private const string ADDRESS_BOOK_KEY = @"Software\BRAVEDOR\APFWOutlookAddressBooks\1";

        private string database;
        private string user;
        private string password;
        private bool attachDocument;
        private localhost.Service service;
        private int pending;

        /// <summary>
        /// Regarding text of the histories.
        /// </summary>
        public string regarding;

        public HistoryInfo(XmlNode historyNode)
        {
            database = Text(historyNode, "Database");
            user = Text(historyNode, "User");
            password = Text(historyNode, "Password");
            regarding = Text(historyNode, "Regarding");
            bool.TryParse(Text(historyNode, "AttachDocument"), out attachDocument);
        }

        private static string Text(XmlNode parent, string name)
        {
            XmlNode node = parent.SelectSingleNode(name);
            return node != null ? node.InnerText : string.Empty;
        }

        /// <summary>
        /// Whether the merged document (or e-mail) is attached to the history.
        /// </summary>
        public bool AttachDocument
        {
            get
            {
                return this.attachDocument;
            }
            set
            {
                this.attachDocument = value;
            }
        }

        /// <summary>
        /// The database and logon the history is recorded with (the password encrypted).
        /// </summary>
        public void SlurpDatabaseInfo(out string databaseName, out string userName, out string passwordCipherText)
        {
            databaseName = database;
            userName = user;
            passwordCipherText = password;
        }

        /// <summary>
        /// Records a history for one contact, with the file attachmentName attached when one is named.
        /// </summary>
        public void CreateHistory(IMergeContact contact, string attachmentName, string details, SystemHistoryType type)
        {
            Write(new string[] { ((ContactData)contact).Id }, attachmentName, details, type);
        }

        /// <summary>
        /// Records a history for the contacts, one for each attachment when the document is attached.
        /// </summary>
        public void CreateHistory(IMergeContactList contacts, string[] attachmentNames, string details, SystemHistoryType type)
        {
            List<string> ids = new List<string>();
            foreach (ContactData contact in contacts)
            {
                ids.Add(contact.Id);
            }
            if (!attachDocument || attachmentNames == null || attachmentNames.Length == 0)
            {
                Write(ids.ToArray(), string.Empty, details, type);
                return;
            }
            foreach (string attachmentName in attachmentNames)
            {
                Write(ids.ToArray(), attachmentName, details, type);
            }
        }

        private void Write(string[] contactIds, string attachmentName, string details, SystemHistoryType type)
        {
            byte[] attachment = null;
            string name = string.Empty;
            if (!string.IsNullOrEmpty(attachmentName))
            {
                attachment = File.ReadAllBytes(attachmentName);
                name = Path.GetFileName(attachmentName);
            }
            lock (this)
            {
                if (service == null)
                {
                    service = new localhost.Service();
                    using (RegistryKey key = Registry.CurrentUser.OpenSubKey(ADDRESS_BOOK_KEY))
                    {
                        if (key != null)
                        {
                            service.Url = string.Format("{0}/{1}/Service.asmx", Convert.ToString(key.GetValue("Url")).TrimEnd('/'),
                                key.GetValue("virtualName"));
                        }
                    }
                    service.WriteHistory2Completed += new localhost.WriteHistory2CompletedEventHandler(service_WriteHistory2Completed);
                }
                pending++;
            }
            service.WriteHistory2Async(database, user, password, contactIds, regarding, details, type.ToString(), name, attachment, new object());
        }

        private void service_WriteHistory2Completed(object sender, localhost.WriteHistory2CompletedEventArgs e)
        {
            MailMergeApp.LogThis(e.Error != null ? string.Format("{0}: {1}", Strings.CantCreateHistory, e.Error.Message)
                : "WriteHistory2_Result_" + e.Result);
            lock (this)
            {
                pending--;
                Monitor.PulseAll(this);
            }
        }

        /// <summary>
        /// Waits until the histories asked for are recorded, then closes the service.
        /// </summary>
        public void EndHistoryService()
        {
            lock (this)
            {
                while (pending > 0)
                {
                    Monitor.Wait(this);
                }
                if (service != null)
                {
                    service.Dispose();
                    service = null;
                }
            }
        }
    }
}
