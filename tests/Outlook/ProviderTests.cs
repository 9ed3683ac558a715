/*
 * xUnit tests that rebuild the current user's registry for the web history queue provider, then
 * create the provider or its services and check what they return and what they write back to the
 * registry. Each test first calls WebProvider.Reset, which deletes the address-book and web
 * configuration keys and reruns an external registry script, so no test depends on what another
 * left behind. The tests share the registry and Windows Forms controls, so their collection turns
 * off parallel runs. TestServices lets the configuration service run against a hand-built
 * address-book list instead of the registry.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;
using Bravedor.Outlook.Service.Interfaces;
using Bravedor.Outlook.Service.Shared;
using Bravedor.Outlook.Service.Web;
using Microsoft.Win32;
using Xunit;

namespace Bravedor.Tests.Outlook
{
    /// <summary>
    /// The web history provider's jobs that keep to the registry: start, options page, configuration,
    /// address books, database info, error rules, branded images, quick attach and the database list.
    /// </summary>
    [Collection("Web provider")]
    public class ProviderTests
    {
        [Fact]
        public void ProviderStartRegistersItsServices()
        {
            WebProvider.Reset("Sales");
            WebHistoryQueueProvider provider = new WebHistoryQueueProvider();

            Assert.IsType<WebConfigurationService>(provider.GetService(typeof(IConfigurationService)));
            // The same object must answer for both IConfigurationService and IConfigDebug, so a
            // debug caller and a configuration caller see the same state.
            Assert.Same(provider.GetService(typeof(IConfigurationService)), provider.GetService(typeof(IConfigDebug)));
            Assert.IsType<WebOutlookAddressBookService>(provider.GetService(typeof(IOutlookAddressBookService)));
            Assert.IsType<WebDatabaseInfoService>(provider.GetService(typeof(IDatabaseInfoService)));
            Assert.IsType<WebHistoryRecorder>(provider.GetService(typeof(IRecordToDatabaseService)));
            Assert.IsType<WebErrorMessageHandlerService>(provider.GetService(typeof(IErrorMessageHandlerService)));
            Assert.IsAssignableFrom<IHistoryXMLReaderService>(provider.GetService(typeof(IHistoryXMLReaderService)));
            // Only the last folder name of the queue path is checked, so the test does not depend
            // on where the parent directory lies.
            Assert.Equal("BRAVEDOR Web History Queue", Path.GetFileName(provider.QueuePath));
            Assert.Equal("Web History Queue Provider", provider.ProviderName);
        }

        [Fact]
        public void OptionsPageListsTheAddressBooksAndSavesOnlyWhatChanged()
        {
            WebProvider.Reset("Sales", "Support");
            // The format option is removed here so the last assertion can show that Save writes
            // nothing for a setting the user never touched.
            WebProvider.Config().DeleteValue("HistoryFormatOption");
            IUserInterface options = (IUserInterface)new WebHistoryQueueProvider().GetService(typeof(IUserInterface));
            ComboBox databases = (ComboBox)options.OptionsControl.Controls["historyDBCombo"];
            Assert.Equal(new[] { "Sales", "Support" }, new[] { ((IDatabaseInfo)databases.Items[0]).Database, ((IDatabaseInfo)databases.Items[1]).Database });
            // Straight after loading, the first address book is selected and HasChanges is false.
            Assert.Equal(0, databases.SelectedIndex);
            Assert.False(options.HasChanges);

            ((CheckBox)options.OptionsControl.Controls["historyPrivateCB"]).Checked = true;
            databases.SelectedIndex = 1;
            ((ComboBox)options.OptionsControl.Controls["historyOptionCbo"]).SelectedIndex = (int)RecordHistoryOption.SelectContacts;
            options.Save();

            // A checked box is stored as the integer 1, not as a string.
            Assert.Equal(1, WebProvider.Config().GetValue("HistorySendPrivate"));
            Assert.Equal("SelectContacts", WebProvider.Config().GetValue("DefaultRecordHistoryType"));
            Assert.Equal("Support", WebProvider.Config().GetValue("database"));
            // Choosing Support changes only the configured database; address-book slot 1 still
            // holds Sales.
            Assert.Equal("Sales", WebProvider.Slot(1).GetValue("database"));
            Assert.Null(WebProvider.Config().GetValue("HistoryFormatOption"));
        }

        [Fact]
        public void ConfigurationTakesTheFirstAddressBookOnFirstUse()
        {
            WebProvider.Reset("Sales", "Support");
            using (RegistryKey books = Registry.CurrentUser.OpenSubKey(WebOutlookAddressBookService.REGISTRY_KEY, true))
            {
                // The key's default value is set to 2, and the assertions below expect Support,
                // the database in slot 2, to be chosen on first use.
                books.SetValue("", 2);
            }
            // Deleting the web configuration key makes the service behave as if it were starting
            // for the first time.
            Registry.CurrentUser.DeleteSubKeyTree(@"Software\Bravedor\OutlookHistoryService\Web");
            IWebConfigurationService config = (IWebConfigurationService)new WebHistoryQueueProvider().GetService(typeof(IConfigurationService));

            Assert.Equal("Support", config.Database.Database);
            Assert.Equal("Support", WebProvider.Config().GetValue("database"));
            Assert.Equal(WebProvider.ServerHost, config.Database.Host);
            Assert.False(config.IsDebug);
            // IsDebug turns true after the registry value changes under an existing service, so
            // the value is read from the registry each time.
            WebProvider.Config().SetValue("Debug", "True");
            Assert.True(config.IsDebug);
        }

        [Fact]
        public void AddressBooksListSaveAndGiveTheDefault()
        {
            WebProvider.Reset("Sales", "Support");
            WebOutlookAddressBookService books = (WebOutlookAddressBookService)new WebHistoryQueueProvider().GetService(typeof(IOutlookAddressBookService));

            // Slot 3 is written directly after the two slots the reset created.
            books.SaveAddressBook(3, new WebDatabaseInfo("dbhost", "Archive", "alice", "pw", false, WebProvider.ServerUrl, null));

            List<IDatabaseInfo> list = books.AddressBooks;
            Assert.Equal(new[] { "Sales", "Support", "Archive" }, list.ConvertAll(b => b.Database).ToArray());
            Assert.Equal(new[] { true, false, false }, list.ConvertAll(b => b.DefaultDatabase).ToArray());
            // The pad file name is the slot number followed by the database name: slot 3 and
            // Archive give "3Archive.pad".
            Assert.Equal("3Archive.pad", list[2].PadFile);
            Assert.Equal("Sales", books.FirstAddressBook.Database);

            Registry.CurrentUser.DeleteSubKeyTree(WebOutlookAddressBookService.REGISTRY_KEY);
            // With the whole address-book key gone, FirstAddressBook gives null instead of
            // throwing.
            Assert.Null(books.FirstAddressBook);
        }

        [Fact]
        public void RemovingAnAddressBookShiftsTheLaterOnesDown()
        {
            WebProvider.Reset("Sales", "Support", "Archive");
            WebHistoryQueueProvider provider = new WebHistoryQueueProvider();
            WebOutlookAddressBookService books = (WebOutlookAddressBookService)provider.GetService(typeof(IOutlookAddressBookService));

            // The return value is the number of books left: removing slot 1 of three leaves 2.
            Assert.Equal(2, books.RemoveAddressBook(1));
            Assert.Equal(new[] { "Support", "Archive" }, books.AddressBooks.ConvertAll(b => b.Database).ToArray());
            // After the shift the old slot 3 reads an empty host rather than null, so the subkey
            // still exists but is blank.
            Assert.Equal("", WebProvider.Slot(3).GetValue("host"));
            // The configured database was Sales in slot 1; once that book is removed,
            // configuration reports Support, the new first book.
            Assert.Equal("Support", ((IConfigurationService)provider.GetService(typeof(IConfigurationService))).Database.Database);

            // Slot 2 now holds Archive, so removing it leaves the single Support book.
            Assert.Equal(1, books.RemoveAddressBook(2));
            Assert.Equal("Support", Assert.Single(books.AddressBooks).Database);
        }

        [Fact]
        public void ConfiguredDatabaseIsMatchedAgainstTheAddressBooks()
        {
            WebProvider.Reset("Sales");
            // This entry differs from the book in the case of host and database, in password,
            // default flag and URL.
            WebDatabaseInfo stored = new WebDatabaseInfo("DBHOST", "sales", "alice", "old", false, "", "v");
            WebDatabaseInfo book = new WebDatabaseInfo("dbhost", "Sales", "alice", "new", true, WebProvider.ServerUrl, "v");
            TestServices services = new TestServices(book);
            WebConfigurationService config = new WebConfigurationService(services);

            // first pass: equal in every value, the stored entry is kept
            config.Database = book;
            // On an exact match the getter returns an equal copy, not the same instance that was
            // assigned.
            Assert.NotSame(book, config.Database);
            Assert.Equal(book, config.Database);

            // second pass: blank stored URL, same password: the address book is stored and returned
            config.Database = new WebDatabaseInfo("DBHOST", "sales", "alice", "new", false, "", "v");
            // Host and database match here despite different case, so the match ignores case; the
            // blank URL is filled from the book and saved.
            Assert.Same(book, config.Database);
            Assert.Equal(WebProvider.ServerUrl, WebProvider.Config().GetValue("Url"));

            // second pass: same host, database, user and URL; the other password is replaced
            config.Database = new WebDatabaseInfo("DBHOST", "sales", "alice", "old", false, WebProvider.ServerUrl, "v");
            Assert.Same(book, config.Database);
            Assert.Equal("new", WebProvider.Config().GetValue("password"));

            // no match (other user): the first address book replaces the stored one
            config.Database = stored;
            // The list entry is replaced after the setter has run, yet the getter returns the new
            // first book, so matching happens when Database is read.
            services.AddressBooks[0] = new WebDatabaseInfo("dbhost", "Sales", "bob", "new", true, WebProvider.ServerUrl, "v");
            Assert.Same(services.FirstAddressBook, config.Database);
            // Taking the first address book also writes its user over the stored one.
            Assert.Equal("bob", WebProvider.Config().GetValue("user"));
        }

        [Fact]
        public void DatabaseInfoServiceGivesAndTakesTheCurrentDatabase()
        {
            WebProvider.Reset("Sales", "Support");
            WebHistoryQueueProvider provider = new WebHistoryQueueProvider();
            IDatabaseInfoService service = (IDatabaseInfoService)provider.GetService(typeof(IDatabaseInfoService));
            IDatabaseInfo current = ((IConfigurationService)provider.GetService(typeof(IConfigurationService))).Database;

            IDictionary<string, string> values = service.CurrentDatabaseInformation;
            // Turning the current database into a dictionary and back gives an equal database
            // info.
            Assert.Equal(current, service.CreateIDatabaseInfo(values));

            // With Url and virtualName removed, CreateIDatabaseInfo fills in the server URL and a
            // default virtual folder name, as the next assertions show.
            values.Remove("Url");
            values.Remove("virtualName");
            values["database"] = "Support";
            WebDatabaseInfo support = (WebDatabaseInfo)service.CreateIDatabaseInfo(values);
            Assert.Equal("Support", support.Database);
            Assert.Equal(WebProvider.ServerUrl, support.Url);
            Assert.Equal("APFWOutlookSrvc", support.VirtualFolderName);
        }

        [Fact]
        public void ErrorRulesAreWrittenOutAndStopAfterTheAttemptsOrDaysTheyName()
        {
            WebProvider.Reset("Sales");
            WebHistoryQueueProvider provider = new WebHistoryQueueProvider();
            IErrorMessageHandlerService rules = (IErrorMessageHandlerService)provider.GetService(typeof(IErrorMessageHandlerService));
            // The queue folder must exist before the first error, because the rules file is
            // written into it.
            Directory.CreateDirectory(provider.QueuePath);
            bool go;

            // Attempt 4 of a missing queued file still retries; attempt 5 stops.
            string message = rules.ProcessErrorEvent(new FileNotFoundException("gone", "/queue/1.xml"), 4, DateTime.Now, out go);
            Assert.True(go);
            Assert.Equal("The file /queue/1.xml of a queued history could not be found.", message);
            Assert.True(File.Exists(Path.Combine(provider.QueuePath, "APFWHistoryErrorHandlers.xml")));
            rules.ProcessErrorEvent(new FileNotFoundException("gone", "/queue/1.xml"), 5, DateTime.Now, out go);
            Assert.False(go);

            AddressBookEntryNotFoundException noBook = new AddressBookEntryNotFoundException(new WebDatabaseInfo("h", "Sales", "alice", "", false, "", ""));
            // A missing address book keeps retrying for an event six days old but stops at seven
            // days, and also stops at 11 attempts even on the same day.
            message = rules.ProcessErrorEvent(noBook, 2, DateTime.Now.AddDays(-6), out go);
            Assert.True(go);
            Assert.Contains("Sales on h with user alice", message);
            rules.ProcessErrorEvent(noBook, 2, DateTime.Now.AddDays(-7), out go);
            Assert.False(go);
            rules.ProcessErrorEvent(noBook, 11, DateTime.Now, out go);
            Assert.False(go);

            // A logon failure stops at the very first attempt and comes with its own message.
            message = rules.ProcessErrorEvent(new HistoryException("Bravedor.Framework.InvalidLogonException"), 1, DateTime.Now, out go);
            Assert.False(go);
            Assert.Equal("The server refused the user name or password of the address book.", message);
            // An exception name with no rule is passed through as the message and keeps retrying,
            // even after 40 attempts and 40 days.
            message = rules.ProcessErrorEvent(new HistoryException("Some.Server.Fault"), 40, DateTime.Now.AddDays(-40), out go);
            Assert.True(go);
            Assert.Equal("Some.Server.Fault", message);
        }

        [Fact]
        public void BrandedImagesTakeOnlyIconNames()
        {
            WebProvider.Reset("Sales");
            IBrandedImagesService images = (IBrandedImagesService)new WebHistoryQueueProvider().GetService(typeof(IBrandedImagesService));

            Assert.Equal("Web Outlook History Service", images.GetBrandedIconText());
            // A missing icon with the right extension gives null, while a name that is not an icon
            // throws with the message below.
            Assert.Null(images.GetBrandedIcon("missing.ico"));
            Assert.Equal("'logo.png' is not an icon file of this service.", Assert.ThrowsAny<Exception>(() => images.GetBrandedIcon("logo.png")).Message);
        }

        [Fact]
        public void QuickAttachServiceHandsOutItsDialog()
        {
            WebProvider.Reset("Sales");
            WebHistoryQueueProvider provider = new WebHistoryQueueProvider();

            IQuickAttachDlgService service = (IQuickAttachDlgService)provider.GetService(typeof(IQuickAttachDlgService));

            Assert.IsType<QuickAttachDlg>(service.QuickAttachDlg(provider));
        }

        [Fact]
        public void DatabaseListShowsTheAddressBooksWithTheDefaultSelected()
        {
            WebProvider.Reset("Sales", "Support");
            SelectBravedorDatabaseControl control = new SelectBravedorDatabaseControl();

            DatabaseControlHelper.LoadControl(control);

            // Each item shows the database and host, and only the default book carries the
            // "(default)" suffix.
            Assert.Equal(new[] { "Sales on " + WebProvider.ServerHost + " (default)", "Support on " + WebProvider.ServerHost },
                control.Items.ConvertAll(i => i.ToString()).ToArray());
            Assert.Same(control.Items[0], control.SelectedItem);

            Registry.CurrentUser.DeleteSubKeyTree(WebOutlookAddressBookService.REGISTRY_KEY);
            // Loading with no address-book key throws instead of showing an empty list.
            Assert.Throws<ConfigurationServiceNoAddressBooksException>(() => DatabaseControlHelper.LoadControl(control));
        }

        /// <summary>
        /// A provider of just the address books and database info service the configuration needs.
        /// </summary>
        private class TestServices : IServiceProvider, IOutlookAddressBookService
        {
            /// <summary>
            /// Built with this object as its provider, so every lookup it makes comes back to
            /// TestServices.
            /// </summary>
            private WebDatabaseInfoService databaseInfo;

            public TestServices(IDatabaseInfo book)
            {
                databaseInfo = new WebDatabaseInfoService(this);
                AddressBooks = new List<IDatabaseInfo> { book };
            }

            public List<IDatabaseInfo> AddressBooks { get; private set; }

            public IDatabaseInfo FirstAddressBook
            {
                // Reads the list at call time, so swapping entry 0 changes what the configuration
                // sees; an empty list throws ArgumentOutOfRangeException.
                get { return AddressBooks[0]; }
            }

            public object GetService(Type serviceType)
            {
                // Only the concrete WebDatabaseInfoService type gets the info service; every other
                // type, IDatabaseInfoService included, gets this object as the address-book
                // service.
                return serviceType == typeof(WebDatabaseInfoService) ? (object)databaseInfo : this;
            }
        }
    }

    /// <summary>
    /// The provider tests share the registry and the window system, so they run on their own.
    /// </summary>
    [CollectionDefinition("Web provider", DisableParallelization = true)]
    public class WebProviderCollection
    {
    }

    /// <summary>
    /// The registry the provider starts from (written by stubs/registry/registry.cs) and the stand-in
    /// server it talks to (BRAVEDOR_TEST_SERVER_URL, started by tests/run).
    /// </summary>
    internal static class WebProvider
    {
        /// <summary>
        /// Read from the environment variable when it is set, with trailing slashes trimmed, since
        /// tests compare this string with URLs the code stores.
        /// </summary>
        internal static readonly string ServerUrl = (Environment.GetEnvironmentVariable("BRAVEDOR_TEST_SERVER_URL") ?? "http://127.0.0.1:8800").TrimEnd('/');
        /// <summary>
        /// Only the host part is used, for Database.Host checks and the database list's display
        /// text.
        /// </summary>
        internal static readonly string ServerHost = new Uri(ServerUrl).Host;
        private const string ConfigKey = @"Software\Bravedor\OutlookHistoryService\Web";

        /// <summary>
        /// Writes the address books afresh with the registry script: user alice (password secret1)
        /// for each database, slot 1 the default.
        /// </summary>
        internal static void Reset(params string[] databases)
        {
            // Passing false lets the delete go ahead quietly when a key is already missing.
            Registry.CurrentUser.DeleteSubKeyTree(WebOutlookAddressBookService.REGISTRY_KEY, false);
            Registry.CurrentUser.DeleteSubKeyTree(ConfigKey, false);
            string bin = AppDomain.CurrentDomain.BaseDirectory;
            // Runs the csharp script runner with a reference to the framework DLL and the registry
            // script three folders above the output directory, passing the server URL, one user
            // and password, and the database names in slot order.
            ProcessStartInfo start = new ProcessStartInfo("csharp", string.Format("-r:\"{0}\" -s \"{1}\" {2} alice secret1 {3}",
                Path.Combine(bin, "Bravedor.Framework.dll"), Path.Combine(bin, "..", "..", "..", "stubs", "registry", "registry.cs"),
                ServerUrl, string.Join(" ", databases)));
            start.UseShellExecute = false;
            start.RedirectStandardOutput = true;
            using (Process script = Process.Start(start))
            {
                // Standard output is read to the end before waiting, so a full output pipe cannot
                // stall the script while the test waits on it.
                script.StandardOutput.ReadToEnd();
                script.WaitForExit();
                // A nonzero exit code from the script fails the calling test straight away.
                Assert.Equal(0, script.ExitCode);
            }
        }

        /// <summary>
        /// The web configuration's key, opened writable.
        /// </summary>
        internal static RegistryKey Config()
        {
            // OpenSubKey returns null when the key is absent, which is how the format option
            // assertion sees a deleted value's key still there but the value null.
            return Registry.CurrentUser.OpenSubKey(ConfigKey, true);
        }

        internal static RegistryKey Slot(int slot)
        {
            // Opens the numbered slot under the address-book key read-only; it is null if that
            // slot does not exist.
            return Registry.CurrentUser.OpenSubKey(WebOutlookAddressBookService.REGISTRY_KEY + "\\" + slot);
        }
    }
}
