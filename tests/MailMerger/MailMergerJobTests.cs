/*
 * Runs the mail merger end to end, one job per test. Each test writes an AMM job file through its
 * own MergerRun, runs the program with a chain of step lambdas, then checks what the run left
 * behind: document text, pictures, printer files, mails, uploads, messages and contact histories.
 * The step lambdas return false while the window or dialog they need is still absent. Tests in the
 * "Web provider" xUnit collection never run in parallel with each other. This matters because
 * MailMergeApp.apiClient is static: two tests change its bearer token or its type initialization
 * and restore them in finally blocks.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using System.Xml;
using Bravedor.Outlook.Service.Web;
using Bravedor.Tests.Outlook;
using BRAVEDORMailMerger;
using Microsoft.Win32;
using Xunit;

namespace Bravedor.Tests.MailMerger
{
    /// <summary>
    /// The mail merger's jobs, each from its AMM file as the program runs it, on the Office stand-in, the stand-in
    /// server and an SMTP server (a new document needs Word created from its CLSID: not under mono).
    /// </summary>
    [Collection("Web provider")]
    public class MailMergerJobTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so every test gets a fresh MergerRun, and
        /// Dispose releases it.
        /// </summary>
        private readonly MergerRun run = new MergerRun();
        private readonly string letter;

        public MailMergerJobTests()
        {
            // The Template element of letter.doc in the run's folder. Tests append further job
            // elements to this string.
            letter = "<Template>" + Path.Combine(run.Folder, "letter.doc") + "</Template>";
        }

        public void Dispose()
        {
            run.Dispose();
        }

        [Fact]
        public void MissingFileShowsItsMessageAndEnds()
        {
            // none.amm is never written, so the run must end with exactly one message,
            // MissingFile.
            run.Run(Path.Combine(run.Folder, "none.amm"));

            Assert.Equal(new[] { Strings.MissingFile }, run.Messages);
        }

        [Fact]
        public void SaveMergeLeavesTheMergedDocumentOpenWithTheSaveHook()
        {
            string amm = run.Amm("Save", letter, false);
            string text = null;
            // The steps wait for Document1.doc and capture its text, append " PS" and press Save,
            // cancel the AskSave dialog, then Quit. The text is captured before the edit, so the
            // assertions see the merged text alone.
            run.Run(amm,
                () => (text = Text("Document1.doc")) != null,
                () => { MergerRun.Window("Document1.doc").AppendText(" PS"); return MergerRun.Click("Save"); },
                () => Answer(DialogResult.Cancel, null),
                () => MergerRun.Click("Quit"));

            // After a Save job, the test expects the AMM file to be gone from disk.
            Assert.False(File.Exists(amm));
            Assert.Contains("Dear Anna Adams from Alice Miller", text);
            Assert.Contains("Dear Ben Hughes from Alice Miller", text);
            Assert.Contains("Dear Chloe Owens from Alice Miller", text);
            Assert.Empty(run.Messages);
        }

        [Fact]
        public void SaveMergePlacesEachContactsPicture()
        {
            // The template names picture p1 in a [PICTURES] section, bound to the contact field
            // TBL_CONTACT.PHOTO.
            File.WriteAllText(Path.Combine(run.Folder, "photo.doc"), "Photo { PICTURE p1 }\n[PICTURES]\np1=[ACTPICTUREFIELD]TBL_CONTACT.PHOTO|\n");
            string amm = run.Amm("Save", "<Template>" + Path.Combine(run.Folder, "photo.doc") + "</Template>", false);
            // Declares TBL_CONTACT.PHOTO as an Image field and gives Anna a PNG and Ben a GIF.
            // Chloe gets no photo, so exactly two picture lines are expected.
            File.WriteAllText(amm, File.ReadAllText(amm).Replace("</Fields>", "<Field Name=\"TBL_CONTACT.PHOTO\" Type=\"Image\" /></Fields>")
                .Replace(">Anna Adams</Field>", ">Anna Adams</Field>" + Photo(ImageFormat.Png))
                .Replace(">Ben Hughes</Field>", ">Ben Hughes</Field>" + Photo(ImageFormat.Gif)));
            run.Run(amm,
                () => MergerRun.Window("Document1.doc") != null,
                () => MergerRun.Click("Quit"));

            // Keeps the non-empty lines after the [PICTURES] header of the saved document. Each
            // line ends, after its last '|', with the base64 image that was placed.
            string[] pictures = File.ReadAllText(Path.Combine(run.Folder, "Document1.doc")).Split('\n')
                .SkipWhile(l => l != "[PICTURES]").Skip(1).Where(l => l.Length > 0).ToArray();
            Assert.Equal(2, pictures.Length);
            foreach (string line in pictures)
            {
                using (Bitmap picture = new Bitmap(new MemoryStream(Convert.FromBase64String(line.Substring(line.LastIndexOf('|') + 1)))))
                {
                    // Pixel (1,1) of the 4x4 red image. The loose thresholds accept small colour
                    // shifts after the image is encoded, e.g. through the GIF palette.
                    Color color = picture.GetPixel(1, 1);
                    Assert.True(color.R > 200 && color.G < 60 && color.B < 60, color.ToString());
                }
            }
        }

        [Fact]
        public void CancelStopsTheMergeAndLeavesWhatWasMergedOpen()
        {
            string amm = run.Amm("Save", letter, false);
            // Adds 2000 extra contacts with random ids, so the merge runs long enough for the
            // Cancel click to land partway through.
            File.WriteAllText(amm, File.ReadAllText(amm).Replace("</Contacts>", string.Concat(Enumerable.Range(1, 2000)
                .Select(i => MergerRun.Contact(Guid.NewGuid().ToString(), "Extra " + i, ""))) + "</Contacts>"));
            // The merge's progress floods the message queue and holds the steps' timer back: the person's click on
            // Cancel comes from a thread of its own once the first contact is merged.
            new Thread(() =>
            {
                // Polls every 5 ms until the app exists and its first progress bar has left 0,
                // meaning at least one contact has been merged.
                while (run.App == null || MergerRun.All(run.App).OfType<ProgressBar>().First().Value == 0)
                {
                    Thread.Sleep(5);
                }
                Button cancel = MergerRun.All(run.App).OfType<Button>().First(b => b.Text == "Cancel");
                // BeginInvoke posts the click to the thread that owns the button, because WinForms
                // controls must be used from their own thread.
                cancel.BeginInvoke(new MethodInvoker(cancel.PerformClick));
            }) { IsBackground = true }.Start();
            string text = null;
            run.Run(amm,
                () => (text = Text("Document1.doc")) != null,
                () => MergerRun.Click("Quit"));

            Assert.Contains("Dear Anna Adams from Alice Miller", text);
            // The last of the 2000 extra contacts must be missing, which shows the merge stopped
            // before the end.
            Assert.DoesNotContain("Dear Extra 2000 ", text);
        }

        [Fact]
        public void EmailMergeSendsOneMailPerAddressAndRecordsHistory()
        {
            using (SmtpSink smtp = new SmtpSink())
            {
                // The SMTPServer and Port of the Account point at the local SmtpSink, so sent
                // mails can be read back from smtp.Mails.
                run.Run(run.Amm("Email", letter + "<Email><Subject>Offer</Subject><Account><EmailAddress>alice.miller@bravedor.example</EmailAddress>" +
                    "<RealName>Alice Miller</RealName><SMTPServer>127.0.0.1</SMTPServer><Port>" + smtp.Port + "</Port></Account></Email>", true));

                // Only two of the three contacts get a mail. The run reports the remaining one
                // with the HadInvalidContacts message, and it gets no history.
                Assert.Equal(2, smtp.Mails.Count);
                Assert.Contains("anna.adams@northwind.example", smtp.Mails[0]);
                // "=\n" is a quoted-printable soft line break. Removing it rejoins long lines that
                // the mail encoding split.
                Assert.Contains("Dear Anna Adams from Alice Miller", smtp.Mails[0].Replace("=\n", string.Empty));
                Assert.Contains("Dear Ben Hughes", smtp.Mails[1].Replace("=\n", string.Empty));
            }
            Assert.Equal(new[] { Strings.HadInvalidContacts }, run.Messages);
            // Contacts returns ids in sorted order, so the expected ids are listed in that order.
            Assert.Equal(new[] { MergerRun.Anna, MergerRun.Ben }, Contacts(run.Histories(), "Email"));
        }

        [Fact]
        public void PrinterMergePrintsEachContactAndRecordsHistory()
        {
            run.Run(run.Amm("Printer", letter, true));

            // Each printed document appears as one file in the printer folder. Three contacts give
            // three files and three "Letter" histories.
            string[] printed = Directory.GetFiles(Path.Combine(run.Folder, "printer")).Select(File.ReadAllText).ToArray();
            Assert.Equal(3, printed.Length);
            Assert.Contains(printed, p => p.StartsWith("Dear Ben Hughes from Alice Miller"));
            Assert.Equal(3, Contacts(run.Histories(), "Letter").Length);
        }

        [Fact]
        public void QuoteMergeAddsTheQuoteAndTellsTheAddInItsRegarding()
        {
            string quote = Path.Combine(run.Folder, "quote.doc");
            // quote.doc holds DOCVARIABLE fields for the quote number and products, with empty
            // values under [DOCUMENT VARIABLES] for the merge to fill.
            File.WriteAllText(quote, "Quote { DOCVARIABLE BRAVEDOR:QuoteNumber }\n{ DOCVARIABLE BRAVEDOR:QuoteProducts }\n" +
                "[DOCUMENT VARIABLES]\nBRAVEDOR:QuoteNumber=\nBRAVEDOR:QuoteProducts=\n");
            string text = null, regarding = null;
            // attachment starts as true, so the final Assert.False proves that IsAttachment really
            // returned false.
            bool attachment = true;
            run.Run(run.Amm("Save", letter + "<Quote>" + quote + "</Quote><QuoteNumber>Q-77</QuoteNumber><Products>" +
                    "<Product Name=\"Beans\" ItemNumber=\"CB-1\" Quantity=\"10\" AdjustedPrice=\"18.90\" Total=\"189.00\" /></Products>", false),
                () => (text = Text("Document1.doc")) != null,
                () => { regarding = MergerRun.Remote().GetQuoteRegarding(); attachment = MergerRun.Remote().IsAttachment(); return true; },
                () => MergerRun.Click("Quit"));

            Assert.Contains("Dear Anna Adams from Alice Miller", text);
            // The product row is expected as quantity, item number, name, adjusted price and
            // total, separated by tabs. CRLF is normalised to "\n" before comparing.
            Assert.Contains("Quote Q-77\n10\tCB-1\tBeans\t18.90\t189.00", text.Replace("\r\n", "\n"));
            Assert.Equal(string.Format(Strings.QuoteReqardingText, "Q-77"), regarding);
            Assert.False(attachment);
        }

        [Fact]
        public void EditedTemplateIsUploadedUnderTheNameAsked()
        {
            // A random name keeps an upload left over from an earlier run from satisfying the
            // Uploaded check.
            string name = "Letter " + Guid.NewGuid().ToString("N");
            // The steps append " edited" to letter.doc and press Save, answer Yes with the name,
            // wait until the name plus ".doc" has been uploaded, then Quit.
            run.Run(run.Amm("EditTemplate", letter + "<SaveFilename>/Templates/letter.doc</SaveFilename>", false),
                () => Edit("letter.doc") && MergerRun.Click("Save"),
                () => Answer(DialogResult.Yes, name),
                () => MergerRun.Uploaded(name + ".doc") != null,
                () => MergerRun.Click("Quit"));

            Assert.Contains("from { DOCVARIABLE [ACTFIELD]MY:TBL_CONTACT.FULLNAME } edited", MergerRun.Uploaded(name + ".doc"));
        }

        [Fact]
        public void RejectedUploadShowsItsError()
        {
            // The static token is kept so the finally block can put it back. Later tests need the
            // valid token again.
            string token = (string)MailMergeApp.apiClient.Configuration.BearerToken;
            // the Web API no longer takes the token of the start
            MailMergeApp.apiClient.Configuration.BearerToken = "expired";
            try
            {
                run.Run(run.Amm("EditTemplate", letter + "<SaveFilename>/Templates/letter.doc</SaveFilename>", false),
                    () => Edit("letter.doc") && MergerRun.Click("Save"),
                    () => Answer(DialogResult.Yes, "Rejected"),
                    () => run.Messages.Count > 0,
                    () => MergerRun.Click("Quit"));
            }
            finally
            {
                MailMergeApp.apiClient.Configuration.BearerToken = token;
            }

            Assert.Null(MergerRun.Uploaded("Rejected.doc"));
            // The single message the run shows must contain the 401 status of the refused upload.
            Assert.Contains("401", Assert.Single(run.Messages));
        }

        [Fact]
        public void SavedSpreadsheetAttachmentIsUploadedWithoutAskingAndTheProgramEndsWithExcel()
        {
            // A Guid in the content ties the upload check to this run's file only.
            string content = "Budget " + Guid.NewGuid();
            string file = Path.Combine(run.Folder, "budget.xlsx");
            File.WriteAllText(file, content);
            bool attachment = false;
            // The first step records IsAttachment and presses Save. The next step waits until the
            // upload named "budget" holds exactly this content.
            run.Run(run.Amm("Attachment", "<SaveFilename>/Attachments/budget.xlsx</SaveFilename><Attachments><Attachment>" + file +
                    "</Attachment></Attachments>", false),
                () => { attachment = MergerRun.Remote().IsAttachment(); return MergerRun.Click("Save"); },
                () => MergerRun.Uploaded("budget") == content,
                () => MergerRun.Click("Quit"));

            Assert.True(attachment);
            // No AskSave dialog is open at the end, which shows the attachment was uploaded
            // without asking for a name.
            Assert.Null(MergerRun.Open<AskSave>());
        }

        [Fact]
        public void FieldListInsertsTheChosenFieldAtTheCaret()
        {
            string text = null, value = null;
            run.Run(run.Amm("EditTemplate", letter, false),
                () => MergerRun.Window("letter.doc") != null && MergerRun.Click("AMM Field List"),
                () =>
                {
                    FieldsDialog dialog = MergerRun.Open<FieldsDialog>();
                    if (dialog == null)
                    {
                        return false;
                    }
                    // Picks the first field of the list and the "Label" form before pressing
                    // &Insert.
                    MergerRun.All(dialog).OfType<ListBox>().First().SelectedIndex = 0;
                    MergerRun.All(dialog).OfType<RadioButton>().First(r => r.Text == "Label").Checked = true;
                    return MergerRun.Click("&Insert");
                },
                () =>
                {
                    text = Text("letter.doc");
                    // The Label form of the city field is stored as a document variable with the
                    // "L:" prefix. The step repeats until that variable exists, and its value is
                    // checked below.
                    Microsoft.Office.Interop.Word.Variable variable = run.App.wordApp.ActiveDocument.Variables["[ACTFIELD]L:TBL_CONTACT.CITY"];
                    value = variable == null ? null : variable.Value;
                    return variable != null;
                },
                () => { MergerRun.Open<FieldsDialog>().Close(); return MergerRun.Click("Quit"); });

            Assert.Contains("{ DOCVARIABLE [ACTFIELD]L:TBL_CONTACT.CITY }", text);
            Assert.Equal("<L:City>", value);
        }

        [Fact]
        public void PrintButtonPrintsTheMergedDocument()
        {
            string printer = Path.Combine(run.Folder, "printer");
            // Presses Print once the merged document is open, then waits for exactly one file in
            // the printer folder.
            run.Run(run.Amm("Save", letter, false),
                () => MergerRun.Window("Document1.doc") != null && MergerRun.Click("Print"),
                () => Directory.Exists(printer) && Directory.GetFiles(printer).Length == 1,
                () => MergerRun.Click("Quit"));

            string printed = File.ReadAllText(Directory.GetFiles(printer)[0]);
            Assert.Contains("Dear Anna Adams", printed);
            Assert.Contains("Dear Chloe Owens", printed);
        }

        [Fact]
        public void AddInRecordsTheMergedDocumentsHistoryThroughTheChannel()
        {
            // This file is the copy handed to CreateContactHistory, and it must reappear as the
            // history's attachment.
            string copy = Path.Combine(run.Folder, "sent.doc");
            File.WriteAllText(copy, "sent copy");
            bool test = false;
            run.Run(run.Amm("Save", letter, true),
                () => MergerRun.Window("Document1.doc") != null,
                () =>
                {
                    test = MergerRun.Remote().Test();
                    // Reads the merged document's BRAVEDOR:DocumentId variable and sends it back
                    // through the remote channel together with the run's regarding.
                    string docId = run.App.wordApp.ActiveDocument.Variables["BRAVEDOR:DocumentId"].Value;
                    MergerRun.Remote().CreateContactHistory(docId, run.Regarding, true, copy, "Letter");
                    return true;
                },
                () => run.Histories().Count == 1,
                () => MergerRun.Click("Quit"));

            Assert.True(test);
            XmlDocument history = run.Histories()[0];
            // A single history is expected, covering all three merged contacts.
            Assert.Equal(3, history.SelectNodes("/history/contact").Count);
            Assert.EndsWith("sent.doc", history.SelectSingleNode("/history/attachment").InnerText);
        }

        [Fact]
        public void StartSignsInForABearerToken()
        {
            // Constructing and disposing the app with a missing job file is enough to run its
            // start, which must leave a real token in place of the placeholder.
            new MailMergeApp(Path.Combine(run.Folder, "none.amm")).Dispose();

            string token = (string)MailMergeApp.apiClient.Configuration.BearerToken;
            Assert.False(string.IsNullOrEmpty(token));
            Assert.NotEqual("BEARER_TOKEN_PLACEHOLDER", token);
        }

        [Fact]
        public void StartWithoutAddressBooksRunsWithoutAToken()
        {
            // Passing false means no exception is thrown when the address book key is already
            // absent.
            Registry.CurrentUser.DeleteSubKeyTree(WebOutlookAddressBookService.REGISTRY_KEY, false);
            try
            {
                // the program's start, as on a machine without the address book settings
                typeof(MailMergeApp).TypeInitializer.Invoke(null, null);
                run.Run(Path.Combine(run.Folder, "none.amm"));

                Assert.Equal(new[] { Strings.MissingFile }, run.Messages);
                Assert.Equal(string.Empty, MailMergeApp.apiClient.Configuration.BearerToken);
            }
            finally
            {
                // The finally block calls WebProvider.Reset with "Sales" and reruns the static
                // initializer. This rebuilds the static state for later tests even when an
                // assertion above fails.
                WebProvider.Reset("Sales");
                typeof(MailMergeApp).TypeInitializer.Invoke(null, null);
            }
        }

        /// <summary>
        /// The text shown in a document's window, or null while there is none.
        /// </summary>
        private static string Text(string document)
        {
            // Step helpers call this repeatedly; a null result tells the step to wait.
            TextBox box = MergerRun.Window(document);
            return box == null ? null : box.Text;
        }

        private static bool Edit(string document)
        {
            // Returns false until the document's window exists, so the step is retried; once it
            // exists, " edited" is appended to its text.
            TextBox box = MergerRun.Window(document);
            if (box != null)
            {
                box.AppendText(" edited");
            }
            return box != null;
        }

        /// <summary>
        /// A photo field of a red picture (a 24-bit PNG, or a GIF with its palette).
        /// </summary>
        private static string Photo(ImageFormat format)
        {
            // A 4x4 24-bit bitmap cleared to red, saved in the given format and wrapped as a
            // base64 TBL_CONTACT.PHOTO field element for the AMM contact.
            using (Bitmap bitmap = new Bitmap(4, 4, PixelFormat.Format24bppRgb))
            using (MemoryStream file = new MemoryStream())
            {
                using (Graphics g = Graphics.FromImage(bitmap))
                {
                    g.Clear(Color.Red);
                }
                bitmap.Save(file, format);
                return "<Field Name=\"TBL_CONTACT.PHOTO\">" + Convert.ToBase64String(file.ToArray()) + "</Field>";
            }
        }

        /// <summary>
        /// Answers the AskSave dialog, with a name when one is given.
        /// </summary>
        private static bool Answer(DialogResult result, string name)
        {
            // Returns false while the dialog is not open, so the step is retried.
            AskSave ask = MergerRun.Open<AskSave>();
            if (ask == null)
            {
                return false;
            }
            if (name != null)
            {
                // The name goes into the dialog's first TextBox. Setting DialogResult on a modal
                // WinForms form then closes it with that result.
                MergerRun.All(ask).OfType<TextBox>().First().Text = name;
            }
            ask.DialogResult = result;
            return true;
        }

        private static string[] Contacts(System.Collections.Generic.List<XmlDocument> histories, string type)
        {
            // Every history must have the expected type and an attachment.
            Assert.All(histories, h => Assert.Equal(type, h.SelectSingleNode("/history/type").InnerText));
            Assert.All(histories, h => Assert.NotNull(h.SelectSingleNode("/history/attachment")));
            // Takes the first contact id of each history and sorts the ids, so the comparison does
            // not depend on the order the histories were written.
            return histories.Select(h => h.SelectSingleNode("/history/contact/@id").Value).OrderBy(id => id).ToArray();
        }
    }
}
