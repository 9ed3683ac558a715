/*
 * Drives the web history provider's jobs against the history service whose data folder
 * MergerRun.ServerData names. It covers recording a queued e-mail history, mapping each failure to
 * an exception or message, the contact picker (paging, search, sorting, filters, database
 * switching), the new-contact form and the attachment option. Queue prepares each item the way the
 * add-in does, and Recorder fetches the service that records it. Tests that open dialogs call
 * Drive first, then make the blocking record call; its modal loop lets Drive's timer act on the
 * forms. Afterwards the function Drive returned must be called to stop the timer, restore the
 * synchronization-context control and surface any failure.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Bravedor.Outlook.Service.Interfaces;
using Bravedor.Outlook.Service.Shared;
using Bravedor.Outlook.Service.Web;
using Bravedor.Outlook.Service.Web.Controls;
using Bravedor.Outlook.Service.Web.OutlookHistoryService;
using Bravedor.Security.Cryptography;
using Bravedor.Tests.MailMerger;
using Microsoft.Win32;
using Xunit;

namespace Bravedor.Tests.Outlook
{
    /// <summary>
    /// The web history provider's jobs that call the history service (the stand-in server):
    /// recording a queued history, the contact picker and the new contact.
    /// </summary>
    [Collection("Web provider")]
    public class HistoryServiceTests
    {
        /// <summary>
        /// Three levels up from the test binaries, in examples/OutlookHost, which holds the .eml
        /// messages Queue copies.
        /// </summary>
        private static readonly string Data = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "..", "..", "examples", "OutlookHost");

        [Fact]
        public void QueuedHistoryReachesTheServerAndComesBackAsAGuid()
        {
            WebProvider.Reset("Sales");
            WebHistoryQueueProvider provider = new WebHistoryQueueProvider();
            EmailHistoryInfo info = Queue(provider, "sample.eml");

            // Record returns the new history's id as a string. new Guid throws if it is not a
            // GUID, which fails the test.
            Guid id = new Guid(Recorder(provider).Record(info));

            Assert.NotEqual(Guid.Empty, id);
            // After a successful record, both the data file and the copied message are gone from
            // the temp folder.
            Assert.False(File.Exists(info.DataFileName));
            Assert.False(File.Exists(info.MessageFileLocation));
        }

        [Fact]
        public void RecordMapsEachServerAnswerToItsException()
        {
            WebProvider.Reset("Sales");
            WebHistoryQueueProvider provider = new WebHistoryQueueProvider();
            bool retry;

            // The addresses in this message match no contact. The error handler turns the
            // exception into a user message and reports retry as false.
            Exception e = Assert.Throws<NoContactsFoundException>(() => Recorder(provider).Record(Queue(provider, "unknown.eml")));
            Assert.Equal("No contact was found to record the history to.",
                ((IErrorMessageHandlerService)provider.GetService(typeof(IErrorMessageHandlerService))).ProcessErrorEvent(e, 1, DateTime.Now, out retry));
            Assert.False(retry);

            EmailHistoryInfo other = Queue(provider, "sample.eml");
            // Same message, but with a user the server does not know. The exception must carry the
            // very same DatabaseInformation object, in its AdrressBook property.
            other.DatabaseInformation = new WebDatabaseInfo(WebProvider.ServerHost, "Sales", "zoe", "x", false, WebProvider.ServerUrl, "");
            Assert.Same(other.DatabaseInformation, Assert.Throws<AddressBookEntryNotFoundException>(() => Recorder(provider).Record(other)).AdrressBook);

            EmailHistoryInfo empty = Queue(provider, "sample.eml");
            // With the data file emptied, the first Record throws a type checked by name because
            // it is not referenced here. The next call on the same item checks what that failed
            // call left behind, so the order matters.
            File.WriteAllText(empty.DataFileName, "");
            Assert.Equal("ZeroLengthEncrypedFileStringException", Assert.ThrowsAny<Exception>(() => Recorder(provider).Record(empty)).GetType().Name);
            Assert.Throws<FileNotFoundException>(() => Recorder(provider).Record(empty));

            WebProvider.Reset("Sales");
            // Slot 1 under the registry key is the first address book. It gets a wrong password,
            // and the provider is made again after the change.
            using (RegistryKey slot = Registry.CurrentUser.OpenSubKey(WebOutlookAddressBookService.REGISTRY_KEY + "\\1", true))
            {
                slot.SetValue("password", "wrong");
            }
            provider = new WebHistoryQueueProvider();
            // A logon the server refuses arrives as a HistoryException whose ErrorType names the
            // server's exception type.
            Assert.Equal("Bravedor.Framework.InvalidLogonException",
                Assert.Throws<HistoryException>(() => Recorder(provider).Record(Queue(provider, "sample.eml"))).ErrorType);
        }

        [Fact]
        public void ContactPickerPagesSearchesSortsFiltersAndRecords()
        {
            WebProvider.Reset("Sales");
            WebHistoryQueueProvider provider = new WebHistoryQueueProvider();
            EmailHistoryInfo info = Queue(provider, "reply.eml");
            // The picker receives the message's headers, read again from the queued copy, as the
            // add-in hands them over.
            info.MessageInfo = Headers(info);
            // Drive must start before the blocking SelectContactsRecord call, because the step
            // runs only inside that call's modal loop.
            Func<Exception> failure = Drive(form =>
            {
                if (!(form is SelectContactsDialog))
                {
                    return false;
                }
                DataGridView from = Find<DataGridView>(form, "gridFrom");
                DataGridView attach = Find<DataGridView>(form, "gridAttach");
                PagedDataPager pager = Find<PagedDataPager>(form, "pagedDataPager1");
                // The from grid shows 20 rows per page, and the attach grid starts with the one
                // contact matched by the message's address. A 0 here means wait up to 20 s and
                // fail on timeout.
                WaitFor(() => from.Rows.Count == 20 && attach.Rows.Count == 1, 0);
                Assert.Equal("anna.adams@northwind.example", Contact(attach.Rows[0]).EmailAddress);
                // At least three pages of 20 means more than 40 contacts.
                Assert.True(pager.TotalPages >= 3);

                string first = Contact(from.Rows[0]).LastName;
                pager.CurrentPage = 2;
                // Rows come sorted by last name, so the first last name on page 2 must sort after
                // the one on page 1, compared ordinally.
                Assert.True(string.Compare(Contact(from.Rows[0]).LastName, first, StringComparison.Ordinal) > 0);

                // Invokes the protected OnColumnHeaderMouseClick by reflection, as a left click on
                // the header (row index -1) of column 1. The rows must then be in ordinal order by
                // company.
                typeof(DataGridView).GetMethod("OnColumnHeaderMouseClick", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(from,
                    new object[] { new DataGridViewCellMouseEventArgs(1, -1, 0, 0, new MouseEventArgs(MouseButtons.Left, 1, 0, 0, 0)) });
                string[] companies = from.Rows.Cast<DataGridViewRow>().Select(r => Contact(r).Company).ToArray();
                Assert.Equal(companies.OrderBy(c => c, StringComparer.Ordinal), companies);

                Find<TextBox>(form, "lookForTxt").Text = "Clark";
                Find<Button>(form, "searchBtn").PerformClick();
                // No wait follows the search click, so the search result is expected to be in the
                // grid as soon as PerformClick returns.
                Assert.True(from.Rows.Count > 0 && from.Rows.Cast<DataGridViewRow>().All(r => Contact(r).LastName == "Clark"));

                // The condition never holds, so this only pumps messages for 500 ms. With a
                // positive time the timeout does not fail the test, and late answers settle before
                // the filter changes.
                WaitFor(() => false, 500);
                ComboBox filter = Find<ComboBox>(form, "filterComboBox");
                ComboBox companyOrGroup = Find<ComboBox>(form, "CompanyOrGroupComboBox");
                // Filter index 1 filters by company: the company combo's selected entry becomes
                // the value every row must match.
                filter.SelectedIndex = 1;
                string company = companyOrGroup.SelectedItem.ToString();
                WaitFor(() => from.Rows.Count > 0 && from.Rows.Cast<DataGridViewRow>().All(r => Contact(r).Company == company), 0);

                // groups, and at once the second one (23 contacts): only the answer asked for last is shown
                filter.SelectedIndex = 2;
                // The group changes before the answer for the first group arrives. Only the group
                // chosen last may end up in the grid.
                companyOrGroup.SelectedIndex = 1;
                Assert.Equal("Newsletter", companyOrGroup.SelectedItem.ToString());
                // 23 contacts at 20 per page give 20 rows and 2 pages.
                WaitFor(() => from.Rows.Count == 20 && pager.TotalPages == 2, 0);
                Guid[] firstPage = from.Rows.Cast<DataGridViewRow>().Select(r => Contact(r).ID).ToArray();
                pager.CurrentPage = 2;
                // Page 2 holds the remaining 3, none of them from page 1.
                WaitFor(() => from.Rows.Count == 3 && !firstPage.Contains(Contact(from.Rows[0]).ID), 0);

                Find<TextBox>(form, "lookForTxt").Text = "";
                // Add All attaches the whole group across pages: 23, more than the 20 rows on
                // screen.
                Find<Button>(form, "buttonAddAll").PerformClick();
                Assert.Equal(23, attach.Rows.Count);
                Find<CheckBox>(form, "privateCheckBox").Checked = true;
                // OK closes the dialog, and returning true ends Drive's stepping.
                Find<Button>(form, "btnOK").PerformClick();
                return true;
            });

            // Blocks in the picker's modal loop while Drive's timer works the dialog, then returns
            // the new history's id.
            string answer = Recorder(provider).SelectContactsRecord(null, info);

            // Called only after the modal call returns. It disposes the timer, restores the
            // previous control and returns any assertion that failed inside the step.
            Assert.Null(failure());
            Assert.NotEqual(Guid.Empty, new Guid(answer));
        }

        [Fact]
        public void NewContactIsCreatedOnTheServerAndAttached()
        {
            WebProvider.Reset("Sales");
            WebHistoryQueueProvider provider = new WebHistoryQueueProvider();
            // No contact matches this sender, and the step expects the NewContact form to open
            // from the picker.
            EmailHistoryInfo info = Queue(provider, "unknown.eml");
            info.MessageInfo = Headers(info);
            string email = "sam.sender@example.com";
            Func<Exception> failure = Drive(form =>
            {
                // The form arrives filled from the message with a first name and the sender's
                // address. Only the last name is typed, and false is returned because the picker
                // still has to be confirmed.
                if (form is NewContact)
                {
                    Assert.Equal("Sam", Find<TextBox>(form, "firstNameTxt").Text);
                    Assert.Equal(email, Find<TextBox>(form, "emailTxt").Text);
                    Find<TextBox>(form, "lastNameTxt").Text = "Newcomer";
                    form.AcceptButton.PerformClick();
                    return false;
                }
                // Back in the picker, the step waits until the attach grid holds the new address.
                // It must then be the only attached contact and have a non-empty ID from the
                // server.
                DataGridView attach = form is SelectContactsDialog ? Find<DataGridView>(form, "gridAttach") : null;
                if (attach != null && attach.Rows.Cast<DataGridViewRow>().Any(r => Contact(r).EmailAddress == email))
                {
                    Assert.NotEqual(Guid.Empty, Contact(Assert.Single(attach.Rows.Cast<DataGridViewRow>())).ID);
                    Find<Button>(form, "btnOK").PerformClick();
                    return true;
                }
                return false;
            });

            string answer = Recorder(provider).CreateNewContactRecord(null, info);

            Assert.Null(failure());
            Assert.NotEqual(Guid.Empty, new Guid(answer));
            // The server appends each contact to contacts.txt with the address as the last
            // tab-separated field. Exactly one such line means the contact was created once.
            Assert.Single(File.ReadAllLines(Path.Combine(MergerRun.ServerData, "contacts.txt")), l => l.EndsWith("\t" + email));
        }

        [Fact]
        public void AttachmentOptionStoresTheMessageBesideTheHistory()
        {
            WebProvider.Reset("Sales");
            WebHistoryQueueProvider provider = new WebHistoryQueueProvider();
            // Sets the options page's attachment radio button and saves. Queue then reads the
            // saved choice through config.FormatSendOption.
            IUserInterface options = (IUserInterface)provider.GetService(typeof(IUserInterface));
            ((RadioButton)options.OptionsControl.Controls.Find("asAttachmentRB", true)[0]).Checked = true;
            options.Save();

            string id = Recorder(provider).Record(Queue(provider, "sample.eml"));

            // With the attachment option, the server keeps the message as <id>.message.encrypted
            // in the same histories folder as the history XML.
            Assert.True(File.Exists(Path.Combine(MergerRun.ServerData, "histories", id + ".message.encrypted")));
        }

        [Fact]
        public void PickerOnANonDefaultHistoryDatabaseRecordsThere()
        {
            // Two databases are set up here, so the address book list has a second entry to
            // choose.
            WebProvider.Reset("Sales", "Support");
            WebHistoryQueueProvider provider = new WebHistoryQueueProvider();
            Bravedor.Security.Cryptography.Security security;
            // The Security object from the debug session encrypts the password the way the address
            // book stores it.
            DebugHelper.InitDebugSession(out security);
            ((WebOutlookAddressBookService)provider.GetService(typeof(IOutlookAddressBookService))).SaveAddressBook(2, new WebDatabaseInfo(
                WebProvider.ServerHost, "Support", "carol", security.EncryptToString("secret3"), false, WebProvider.ServerUrl, "APFWOutlookSrvc"));
            // Slot 2 is saved as a second address book on Support, and index 1 of the history
            // database combo makes it the target for histories.
            IUserInterface options = (IUserInterface)provider.GetService(typeof(IUserInterface));
            ((ComboBox)options.OptionsControl.Controls["historyDBCombo"]).SelectedIndex = 1;
            options.Save();
            EmailHistoryInfo info = Queue(provider, "sample.eml");
            info.MessageInfo = Headers(info);
            // Waits until the picker has rows, checks that its database control shows Support,
            // attaches the second row and confirms.
            Func<Exception> failure = Drive(form =>
            {
                DataGridView from = form is SelectContactsDialog ? Find<DataGridView>(form, "gridFrom") : null;
                if (from == null || from.Rows.Count == 0)
                {
                    return false;
                }
                Assert.Equal("Support", Find<SelectBravedorDatabaseControl>(form, "selectBravedorDatabaseControl").SelectedItem.Database);
                from.Rows[1].Selected = true;
                Find<Button>(form, "buttonAddSelected").PerformClick();
                Find<Button>(form, "btnOK").PerformClick();
                return true;
            });

            string answer = Recorder(provider).SelectContactsRecord(null, info);

            Assert.Null(failure());
            // The recorded history XML names Support as its database.
            Assert.Contains("database=\"Support\"", File.ReadAllText(Path.Combine(MergerRun.ServerData, "histories", answer + ".xml")));
        }

        [Fact]
        public void SwitchToABookWithAWrongPasswordIsRefusedOnce()
        {
            // The registry script gives Support alice's user name and password, which Support refuses.
            WebProvider.Reset("Sales", "Support");
            WebHistoryQueueProvider provider = new WebHistoryQueueProvider();
            EmailHistoryInfo info = Queue(provider, "sample.eml");
            info.MessageInfo = Headers(info);
            List<string> messages = new List<string>();
            // first keeps the top row's ID on Sales. ticks counts only the calls that found a
            // filled picker, about 200 ms apart, and serves as a clock for the phases below.
            Guid first = Guid.Empty;
            int ticks = 0;
            Func<Exception> failure = Drive(form =>
            {
                // Message boxes open above the picker, so Drive hands them to the step. Their text
                // is kept and the box is closed.
                if (form.GetType().Name == "MessageBoxForm")
                {
                    messages.Add((string)form.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form));
                    form.Close();
                    return false;
                }
                DataGridView from = form is SelectContactsDialog ? Find<DataGridView>(form, "gridFrom") : null;
                if (from == null || from.Rows.Count == 0)
                {
                    return false;
                }
                // On the first filled tick, the step switches to the second book. BeginInvoke runs
                // the change after this tick, so the refusal's message box is not shown inside the
                // step.
                if (ticks++ == 0)
                {
                    first = Contact(from.Rows[0]).ID;
                    SelectBravedorDatabaseControl box = Find<SelectBravedorDatabaseControl>(form, "selectBravedorDatabaseControl");
                    form.BeginInvoke(new MethodInvoker(() => box.SelectedItem = box.Items[1]));
                }
                SelectBravedorDatabaseControl databases = Find<SelectBravedorDatabaseControl>(form, "selectBravedorDatabaseControl");
                // By the sixth tick the refused switch is over and the picker is expected to be
                // back on its first book.
                if (ticks == 6)
                {
                    // the picker stays on Sales: its next page comes from there
                    Assert.Equal(first, Contact(from.Rows[0]).ID);
                    Assert.Equal("Sales", databases.SelectedItem.Database);
                    // Paging is also posted, so the next page loads after this tick returns.
                    form.BeginInvoke(new MethodInvoker(() => Find<PagedDataPager>(form, "pagedDataPager1").CurrentPage = 2));
                }
                if (ticks == 9)
                {
                    // without the first address book there is nobody to sign in with: refused too
                    Assert.NotEqual(first, Contact(from.Rows[0]).ID);
                    Registry.CurrentUser.DeleteSubKeyTree(WebOutlookAddressBookService.REGISTRY_KEY + "\\1");
                    form.BeginInvoke(new MethodInvoker(() => databases.SelectedItem = databases.Items[1]));
                }
                // Up to tick 14 the step only waits, giving the second refusal time to show and be
                // closed.
                if (ticks < 14)
                {
                    return false;
                }
                // The control must still be enabled after two refusals. Cancel then makes
                // SelectContactsRecord return null.
                databases.SelectedItem = null;
                Assert.True(databases.Enabled);
                Find<Button>(form, "btnCancel").PerformClick();
                return true;
            });

            Assert.Null(Recorder(provider).SelectContactsRecord(null, info));

            Assert.Null(failure());
            string refused = "The server refused the user name or password of the address book.";
            // Exactly two texts, one per attempted switch, so neither refusal was shown twice.
            Assert.Equal(new[] { refused, refused }, messages);
        }

        /// <summary>
        /// Queues a copy of a message with its history data file, as the add-in does for a sent e-mail
        /// recorded to its recipients (the message's headers are read when it is recorded).
        /// </summary>
        private static EmailHistoryInfo Queue(WebHistoryQueueProvider provider, string message)
        {
            IConfigurationService config = (IConfigurationService)provider.GetService(typeof(IConfigurationService));
            EmailHistoryInfo info = new EmailHistoryInfo();
            info.DatabaseInformation = config.Database;
            info.HistoryFormatOptions = config.FormatSendOption;
            info.RecordToEmailAddresses = true;
            // Both are fresh temp files, and the example message is copied over the second.
            // Recording the item removes these copies and leaves the examples folder untouched.
            info.DataFileName = Path.GetTempFileName();
            info.MessageFileLocation = Path.GetTempFileName();
            File.Copy(Path.Combine(Data, message), info.MessageFileLocation, true);
            EmailMessageInfo read = new EmailMessageInfo();
            // The message is parsed first, because its info feeds the history XML written to
            // DataFileName.
            EmailMessageInfo.PopulateMessageInfo(info.MessageFileLocation, read, null);
            ((IHistoryXMLWriterService)provider.GetService(typeof(IHistoryXMLWriterService))).CreateHistoryXMLFile(info.DataFileName,
                info.MessageFileLocation, OutlookHistoryType.OutlookHistory, info.HistoryFormatOptions, false, false, false, true, false,
                QuickAttachContactType.NoneSelected, false, new IContact[0], info.DatabaseInformation, read);
            return info;
        }

        /// <summary>
        /// The queued message's headers, which the add-in hands to the contact picker.
        /// </summary>
        private static EmailMessageInfo Headers(EmailHistoryInfo info)
        {
            EmailMessageInfo headers = new EmailMessageInfo();
            EmailMessageInfo.PopulateMessageInfo(info.MessageFileLocation, headers, null);
            return headers;
        }

        private static IRecordToDatabaseService Recorder(WebHistoryQueueProvider provider)
        {
            return (IRecordToDatabaseService)provider.GetService(typeof(IRecordToDatabaseService));
        }

        private static T Find<T>(Form form, string name) where T : Control
        {
            // Searches nested controls and takes the first match. A missing name throws
            // IndexOutOfRangeException on the empty array.
            return (T)form.Controls.Find(name, true)[0];
        }

        private static OutlookContact Contact(DataGridViewRow row)
        {
            // Each grid row's Tag holds its OutlookContact, so the tests read contacts from it,
            // not from the cells.
            return (OutlookContact)row.Tag;
        }

        /// <summary>
        /// Handles the window messages (the service's answers among them) until condition holds, or
        /// for the milliseconds given when it never does.
        /// </summary>
        private static void WaitFor(Func<bool> condition, int milliseconds)
        {
            // Zero or less means a 20 s limit whose timeout fails the test. A positive value is a
            // pause that ends quietly; for example, 500 with a condition that never holds pumps
            // messages for half a second.
            DateTime end = DateTime.Now.AddMilliseconds(milliseconds > 0 ? milliseconds : 20000);
            while (!condition())
            {
                if (DateTime.Now > end)
                {
                    Assert.True(milliseconds > 0, "timed out");
                    return;
                }
                // DoEvents lets the answers posted to this thread reach the forms while the loop
                // waits.
                Application.DoEvents();
                Thread.Sleep(20);
            }
        }

        /// <summary>
        /// Runs step on the topmost open form every 200 ms until it returns true. When it fails or
        /// has not finished within 30 s, the failure is kept and the open forms are closed, so the
        /// call that showed them returns. The function returned gives the failure and ends the run.
        /// </summary>
        internal static Func<Exception> Drive(Func<Form, bool> step)
        {
            // Mono's WinForms synchronization context posts the service's answers through one control,
            // made by the first thread that used it (maybe another test's window thread, now ended):
            // for this run it is one of this thread.
            FieldInfo invoker = typeof(WindowsFormsSynchronizationContext).GetField("invoke_control", BindingFlags.Static | BindingFlags.NonPublic);
            // Kept so the returned function can put it back, leaving the next user with the
            // control it had before.
            object previous = invoker == null ? null : invoker.GetValue(null);
            Control control = new Control();
            control.CreateControl();
            if (invoker != null)
            {
                invoker.SetValue(null, control);
            }
            Exception failure = null;
            DateTime end = DateTime.Now.AddSeconds(30);
            System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer();
            timer.Interval = 200;
            timer.Tick += (sender, e) =>
            {
                // The timer is stopped while the handler runs, so a step that pumps messages
                // (WaitFor) cannot re-enter it. Only the paths that keep driving restart it. With
                // no open form, or once a step returns true, the timer stays stopped.
                timer.Stop();
                if (Application.OpenForms.Count == 0)
                {
                    return;
                }
                // The last entry in OpenForms is taken as the topmost, such as a message box above
                // the picker.
                Form top = Application.OpenForms[Application.OpenForms.Count - 1];
                try
                {
                    // After 30 s without the step finishing, a TimeoutException naming the top
                    // form becomes the failure.
                    if (failure == null && DateTime.Now > end)
                    {
                        throw new TimeoutException(top.Text + " still open");
                    }
                    // Once a failure is kept, each tick closes the top form until none is left, so
                    // the blocking call that showed them returns.
                    if (failure != null)
                    {
                        top.Close();
                        timer.Start();
                    }
                    else if (!step(top))
                    {
                        timer.Start();
                    }
                }
                catch (Exception x)
                {
                    // Only the first failure is kept; exceptions thrown while closing forms do not
                    // replace it.
                    failure = failure ?? x;
                    top.Close();
                    timer.Start();
                }
            };
            timer.Start();
            // Must be called once, after the blocking call. It disposes the timer for good, puts
            // back the previous control and returns the first failure, or null.
            return () =>
            {
                timer.Dispose();
                if (invoker != null)
                {
                    invoker.SetValue(null, previous);
                }
                return failure;
            };
        }
    }
}
