using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using Bravedor.Framework.MailMerge;
using Xunit;
using WORD = Microsoft.Office.Interop.Word;

namespace Bravedor.Tests.MailMerge
{
    /// <summary>
    /// Runs alone: a Save merge shows Word's windows, which take the UI thread of any form open in the process.
    /// </summary>
    [CollectionDefinition("Word windows", DisableParallelization = true)]
    public class WordWindowsCollection
    {
    }

    /// <summary>
    /// Merges through MSWordMailMergeManager on the Word stand-in, with the template fields that the
    /// mail merger's field dialog inserts (contact, L: label, MY: own record, picture).
    /// </summary>
    [Collection("Word windows")]
    public class MergeTests : IDisposable
    {
        private readonly string folder = Path.Combine(Path.GetTempPath(), "merge-" + Guid.NewGuid().ToString("N"));
        private readonly string template;

        public MergeTests()
        {
            Directory.CreateDirectory(folder);
            Environment.SetEnvironmentVariable("OFFICE_STUB_PRINTER", Path.Combine(folder, "printer"));
            template = Path.Combine(folder, "Letter.adt");
            File.WriteAllText(template,
                "Dear { DOCVARIABLE [ACTFIELD]First } ({ DOCVARIABLE [ACTFIELD]L:First }),\n" +
                "from { DOCVARIABLE [ACTFIELD]MY:First }\n" +
                "[DOCUMENT VARIABLES]\n" +
                "[ACTFIELD]First=<First>\n[ACTFIELD]L:First=<L:First>\n[ACTFIELD]MY:First=<MY:First>\n");
        }

        public void Dispose()
        {
            Directory.Delete(folder, true);
        }

        [Fact]
        public void SaveMergeLeavesOneOpenDocumentWithEveryContact()
        {
            TestUI ui = new TestUI();
            TestInfo info = new TestInfo(OutputType.Save, "Ann", "Bob");
            MSWordMailMergeManager manager = new MSWordMailMergeManager(new TestDataSource(info), ui);
            try
            {
                manager.Merge(template);

                WORD.Document doc = manager.WordApp.ActiveDocument;
                Assert.Equal("Dear Ann (First name),\nfrom Me\n\fDear Bob (First name),\nfrom Me", doc.Content.Text);
                string docId = doc.Variables["BRAVEDOR:DocumentId"].Value;
                Assert.Same(info.MergeContacts, ((DocumentContact)manager.openDocuments[docId]).Contacts);
                Assert.Equal(new[] { "MailMergeInitializeText", "MergeStatusText", "MergeStatusText", "MergeCompletedText" }, ui.Keys.ToArray());
                Assert.Equal(2, ui.CurrentRecord);
            }
            finally
            {
                object no = false, missing = Type.Missing;
                manager.WordApp.Quit(ref no, ref missing, ref missing);
            }
        }

        [Fact]
        public void PrinterMergePrintsEachContactAndRecordsHistoryWithTheDocument()
        {
            TestUI ui = new TestUI();
            TestInfo info = new TestInfo(OutputType.Printer, "Ann", "Bob");
            MSWordMailMergeManager manager = new MSWordMailMergeManager(new TestDataSource(info), ui);

            manager.Merge(template);

            string[] printed = Directory.GetFiles(Path.Combine(folder, "printer"));
            Array.Sort(printed);
            Assert.Equal(new[] { "Dear Ann (First name),\nfrom Me", "Dear Bob (First name),\nfrom Me" },
                Array.ConvertAll(printed, File.ReadAllText));
            Assert.Equal(new[] { "Ann", "Bob" }, ui.History.ConvertAll(h => h.Key.Name).ToArray());
            Assert.Contains("Dear Bob", File.ReadAllText(ui.History[1].Value));
            ui.History.ForEach(h => File.Delete(h.Value));
        }

        [Fact]
        public void EmailMergeSendsEachContactAnHtmlBodyWithItsPicture()
        {
            File.WriteAllText(template, "Hello { DOCVARIABLE [ACTFIELD]First } { PICTURE p1 }\n[DOCUMENT VARIABLES]\n[ACTFIELD]First=x\n" +
                "[PICTURES]\np1=[ACTPICTUREFIELD]Photo|" + Convert.ToBase64String(new byte[] { 1, 2, 3 }) + "\n");
            TestUI ui = new TestUI();
            MSWordMailMergeManager manager = new MSWordMailMergeManager(new TestDataSource(new TestInfo(OutputType.Email, "Ann", "Bob")), ui);

            manager.Merge(template);

            Assert.Equal(2, ui.Mails.Count);
            Assert.Contains("Hello Ann", ui.Mails[0]);
            string src = ui.Mails[0].Split(new[] { "src=\"" }, StringSplitOptions.None)[1].Split('"')[0];
            using (Bitmap picture = new Bitmap(Path.Combine(Path.GetTempPath(), src)))
            {
                Assert.Equal(7, picture.Width);
            }
            Directory.Delete(Path.GetDirectoryName(Path.Combine(Path.GetTempPath(), src)), true);
            Assert.DoesNotContain("<img", ui.Mails[1]);
            Assert.True(ui.LastSent);
        }

        [Fact]
        public void QuoteMergeWritesQuoteNumberAndProductsIntoTheQuoteTemplate()
        {
            string quoteTemplate = Path.Combine(folder, "Quote.adt");
            File.WriteAllText(quoteTemplate, "Quote { DOCVARIABLE BRAVEDOR:QuoteNumber } for { DOCVARIABLE [ACTFIELD]First }\n{ DOCVARIABLE BRAVEDOR:QuoteProducts }\n" +
                "[DOCUMENT VARIABLES]\n[ACTFIELD]First=x\n");
            TestInfo info = new TestQuoteInfo(quoteTemplate, "Ann");
            MSWordMailMergeManager manager = new MSWordMailMergeManager(new TestDataSource(info), new TestUI());
            try
            {
                manager.Merge(template);

                WORD.Document doc = manager.WordApp.ActiveDocument;
                Assert.Equal("Dear Ann (First name),\nfrom Me\n\fQuote Q-7 for Ann\n2\tW-1\tWidget\t1.50\t3.00", doc.Content.Text);
                Assert.Equal("True", doc.Variables["BRAVEDOR:ISQUOTEDOCUMENT"].Value);
            }
            finally
            {
                object no = false, missing = Type.Missing;
                manager.WordApp.Quit(ref no, ref missing, ref missing);
            }
        }

        [Fact]
        public void MergeStopsWhenCancelled()
        {
            TestUI ui = new TestUI { CancelAtRecord = 1 };
            MSWordMailMergeManager manager = new MSWordMailMergeManager(new TestDataSource(new TestInfo(OutputType.Printer, "Ann", "Bob", "Cy")), ui);

            manager.Merge(template);

            Assert.Single(Directory.GetFiles(Path.Combine(folder, "printer")));
            Assert.Equal("MergeCancelledText", ui.Keys[ui.Keys.Count - 1]);
        }

        private class TestContact : IMergeContact
        {
            public string Name;
        }

        private class TestContactList : List<IMergeContact>, IMergeContactList
        {
        }

        private class TestField : IMailMergeFieldDescriptor
        {
            public string FieldName { get; set; }
            public FieldDataType BRAVEDORFieldType { get; set; }
            public string DisplayName { get; set; }
            public int DecimalPrecision { get; set; }

            public object GetValue(IMergeContact contact)
            {
                string name = ((TestContact)contact).Name;
                if (BRAVEDORFieldType == FieldDataType.Image)
                {
                    return name == "Ann" ? new Bitmap(7, 5) : null;
                }
                return FieldName == "First" ? name : null;
            }
        }

        private class TestDataSource : IMailMergeDataSource
        {
            public TestDataSource(IMailMergeInfo info)
            {
                MergeInfo = info;
            }

            public IMailMergeInfo MergeInfo { get; private set; }

            public IMergeContact MyRecord
            {
                get { return new TestContact { Name = "Me" }; }
            }

            public IMailMergeFieldDescriptor GetFieldDescriptor(string fieldName)
            {
                return new TestField { FieldName = fieldName, DisplayName = "First name", BRAVEDORFieldType = fieldName == "Photo" ? FieldDataType.Image : FieldDataType.Text };
            }

            public IMailMergeFieldDescriptor GetContactCompanyNameCompositeFieldDescriptor()
            {
                return GetFieldDescriptor("Company");
            }

            public IMailMergeFieldDescriptor GetContactFullNameCompositeFieldDescriptor()
            {
                return GetFieldDescriptor("First");
            }

            public bool DisplayCountryCode(IMergeContact c, out string countryCode)
            {
                countryCode = string.Empty;
                return false;
            }

            public IMergeContactList GetContactAsContactList(IMergeContact contact)
            {
                return new TestContactList { contact };
            }
        }

        private class TestInfo : IPrinterMailMergeInfo
        {
            private TestContactList contacts = new TestContactList();

            public TestInfo(OutputType type, params string[] names)
            {
                OutputType = type;
                foreach (string name in names)
                {
                    contacts.Add(new TestContact { Name = name });
                }
            }

            public OutputType OutputType { get; private set; }
            public IMergeContactList MergeContacts { get { return contacts; } }
            public string MergeTemplate { get { return null; } }
            public string Regarding { get { return "Letter"; } }
            public bool AttachDocumentToContact { get { return true; } }
            public bool RecordHistory { get { return true; } }
        }

        private class TestQuoteInfo : TestInfo, IQuoteMailMergeInfo
        {
            public TestQuoteInfo(string quoteTemplate, string name)
                : base(OutputType.Save, name)
            {
                QuoteTemplate = quoteTemplate;
            }

            public IMailMergeProductInfo[] ProductList { get { return new IMailMergeProductInfo[] { new TestProduct() }; } }
            public string QuoteNumber { get { return "Q-7"; } }
            public string QuoteTemplate { get; private set; }
        }

        private class TestProduct : IMailMergeProductInfo
        {
            public decimal Quantity { get { return 2; } }
            public string ItemNumber { get { return "W-1"; } }
            public string Name { get { return "Widget"; } }
            public decimal AdjustedPrice { get { return 1.5m; } }
            public decimal Total { get { return 3m; } }
        }

        private class TestUI : IMailMergeUI
        {
            public List<string> Keys = new List<string>();
            public List<string> Mails = new List<string>();
            public List<KeyValuePair<TestContact, string>> History = new List<KeyValuePair<TestContact, string>>();
            public bool LastSent;
            public int CancelAtRecord;

            public bool Cancelled { get; set; }
            public int TotalRecords { get; set; }
            public int CurrentRecord { get; set; }
            public string DisplayStringKey { get; set; }
            public Bravedor.Shared.Utilities.OfficeVersion MSOfficeVersion { get; set; }
            public bool AllowUserCancel { get; set; }
            public string CurrencyNumberFormat { get { return "0.00"; } set { } }

            public string GetLocalizedString(string key)
            {
                return key;
            }

            public void SetStatus()
            {
                Keys.Add(DisplayStringKey);
                Cancelled |= CurrentRecord == CancelAtRecord && DisplayStringKey == "MergeStatusText";
            }

            public void ShowExceptionMessage(Exception e)
            {
            }

            public void CreateHistory(IMergeContact contact, string regarding, string details, SystemHistoryType type)
            {
            }

            public void CreateHistory(IMergeContact contact, string regarding, SystemHistoryType type)
            {
            }

            public void CreateHistory(IMergeContact contact, string regarding, string attachmentName, string details, SystemHistoryType type)
            {
                History.Add(new KeyValuePair<TestContact, string>((TestContact)contact, attachmentName));
            }

            public void SendFax(IMergeContact contact, IFaxMailMergeInfo mergeInfo, object mergeDocument)
            {
            }

            public void SendEmail(IMergeContact contact, string messageBody)
            {
                Mails.Add(messageBody);
            }

            public void CreateEmailDraft(IMergeContact contact, string[] fields, string messageBody)
            {
            }

            public void LastEmailSent()
            {
                LastSent = true;
            }
        }
    }
}
