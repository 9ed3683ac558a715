using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Xml;
using Bravedor.Framework.MailMerge;

namespace BRAVEDORMailMerger
{
    /// <summary>
    /// State of an AMM file once read.
    /// </summary>
    internal enum AMMFileState
    {
        Valid,
        Missing,
        Corrupt,
        UnsupportedVersion
    }

    /// <summary>
    /// What the AMM file asks for: a merge to a document, e-mail or the printer, or Word/Excel/PowerPoint opened
    /// on a new document, a template or an attachment.
    /// </summary>
    internal enum AMMOutputType
    {
        Save,
        Email,
        Printer,
        New,
        EditTemplate,
        Attachment
    }

    /// <summary>
    /// The AMM file that BRAVEDOR! hands over on the command line: an XML file (root element AMM, attribute Version)
    /// naming the output, template, contacts, fields, quote, e-mail and history settings.
    /// </summary>
    internal class AMMFile
    {
        /// <summary>
        /// The only AMM file version this program reads.
        /// </summary>
        internal const string SupportedVersion = "1";

        private AMMFileState state = AMMFileState.Valid;
        private AMMOutputType output;
        private string template;
        private string quote;
        private string quoteNumber;
        private string saveFilename;
        private List<WebMailMergeProductInfo> products = new List<WebMailMergeProductInfo>();
        private ContactDataList contacts;
        private SortedList<string, WebMailMergeFieldDescriptor> fields = new SortedList<string, WebMailMergeFieldDescriptor>();
        private HistoryInfo history;
        private XmlNode emailNode;

        /// <summary>
        /// Files to attach to each e-mail (Attachments/Attachment), or the file that the Attachment output opens;
        /// null when the file names none.
        /// </summary>
        public string[] attachments;

        /// <summary>
        /// Reads the AMM file; State tells whether it could be read.
        /// </summary>
        public AMMFile(string fileName)
        {
            if (string.IsNullOrEmpty(fileName) || !File.Exists(fileName))
            {
                state = AMMFileState.Missing;
                return;
            }
            try
            {
                XmlDocument doc = new XmlDocument();
                doc.Load(fileName);
                XmlElement root = doc.DocumentElement;
                if (root.Name != "AMM")
                {
                    state = AMMFileState.Corrupt;
                    return;
                }
                if (root.GetAttribute("Version") != SupportedVersion)
                {
                    state = AMMFileState.UnsupportedVersion;
                    return;
                }
                output = (AMMOutputType)Enum.Parse(typeof(AMMOutputType), Text(root, "Output"), true);
                template = Text(root, "Template");
                quote = Text(root, "Quote");
                quoteNumber = Text(root, "QuoteNumber");
                saveFilename = Text(root, "SaveFilename");
                emailNode = root.SelectSingleNode("Email");

                foreach (XmlElement f in root.SelectNodes("Fields/Field"))
                {
                    WebMailMergeFieldDescriptor field = new WebMailMergeFieldDescriptor(f.GetAttribute("Name"));
                    field.DisplayName = f.HasAttribute("DisplayName") ? f.GetAttribute("DisplayName") : field.FieldName;
                    if (f.HasAttribute("Type"))
                    {
                        field.BRAVEDORFieldType = (FieldDataType)Enum.Parse(typeof(FieldDataType), f.GetAttribute("Type"), true);
                    }
                    if (f.HasAttribute("Precision"))
                    {
                        field.DecimalPrecision = int.Parse(f.GetAttribute("Precision"), CultureInfo.InvariantCulture);
                    }
                    fields[field.FieldName] = field;
                }

                foreach (XmlElement p in root.SelectNodes("Products/Product"))
                {
                    products.Add(new WebMailMergeProductInfo(p.GetAttribute("Name"), p.GetAttribute("ItemNumber"),
                        Number(p, "Quantity"), Number(p, "AdjustedPrice"), Number(p, "Total")));
                }

                XmlNodeList files = root.SelectNodes("Attachments/Attachment");
                if (files.Count > 0)
                {
                    attachments = new string[files.Count];
                    for (int i = 0; i < files.Count; i++)
                    {
                        attachments[i] = files[i].InnerText;
                    }
                }

                contacts = new ContactDataList(root.SelectSingleNode("Contacts"), output == AMMOutputType.Email);

                XmlNode historyNode = root.SelectSingleNode("History");
                if (historyNode != null)
                {
                    history = new HistoryInfo(historyNode);
                }
            }
            catch (Exception)
            {
                state = AMMFileState.Corrupt;
            }
        }

        private static string Text(XmlNode parent, string name)
        {
            XmlNode node = parent.SelectSingleNode(name);
            return node != null ? node.InnerText : null;
        }

        private static decimal Number(XmlElement element, string name)
        {
            return element.HasAttribute(name) ? decimal.Parse(element.GetAttribute(name), CultureInfo.InvariantCulture) : 0m;
        }

        /// <summary>
        /// Whether the file could be read.
        /// </summary>
        public AMMFileState State
        {
            get
            {
                return this.state;
            }
        }

        /// <summary>
        /// What to do.
        /// </summary>
        public AMMOutputType Output
        {
            get
            {
                return this.output;
            }
        }

        /// <summary>
        /// The Word template to merge, or the document that EditTemplate opens.
        /// </summary>
        public string Template
        {
            get
            {
                return this.template;
            }
        }

        /// <summary>
        /// The quote template, for a quote merge.
        /// </summary>
        public string Quote
        {
            get
            {
                return this.quote;
            }
        }

        /// <summary>
        /// Number of the quote.
        /// </summary>
        public string QuoteNumber
        {
            get
            {
                return this.quoteNumber;
            }
        }

        /// <summary>
        /// The quote's products.
        /// </summary>
        public List<WebMailMergeProductInfo> Products
        {
            get
            {
                return this.products;
            }
        }

        /// <summary>
        /// The contacts to merge with, and My Record.
        /// </summary>
        public ContactDataList Contacts
        {
            get
            {
                return this.contacts;
            }
        }

        /// <summary>
        /// The merge fields by name.
        /// </summary>
        public SortedList<string, WebMailMergeFieldDescriptor> Fields
        {
            get
            {
                return this.fields;
            }
        }

        /// <summary>
        /// History to record, or null when the file asks for none.
        /// </summary>
        public HistoryInfo History
        {
            get
            {
                return this.history;
            }
        }

        /// <summary>
        /// The e-mail settings (Subject, ClientAttachments, Account).
        /// </summary>
        public XmlNode EmailNode
        {
            get
            {
                return this.emailNode;
            }
        }

        /// <summary>
        /// The server file name of the template or attachment; saving uploads to its folder.
        /// </summary>
        public string SaveFilename
        {
            get
            {
                return this.saveFilename;
            }
        }
    }
}
