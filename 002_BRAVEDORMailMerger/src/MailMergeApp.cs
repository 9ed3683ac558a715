/*
 * Runs a document merge, or opens an Office editing session, from an instruction file, and shows
 * progress in a small dialog while it works. The static constructor gets a bearer token by sending
 * Basic credentials, read from the current user's registry, to the web API. CreateHttpClient and
 * SaveDocument then reuse that token, along with database and host headers taken from the
 * registry. When the form is shown, it parses the file named in the constructor and deletes it. It
 * then dispatches on the output type, either opening Word or running AsyncMerge on a
 * BackgroundWorker, whose progress reaches the form's controls through SetStatus. Saves raised in
 * Word, Excel and PowerPoint are intercepted and, apart from the cases the saving and ppSaveAs
 * flags let through, replaced by the Saving dialog, while the field-dialog callback inserts
 * DOCVARIABLE fields or picture placeholders into the active document.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Resources;
using System.Runtime.InteropServices;
using System.Windows.Forms;

using Bravedor.Framework.MailMerge;
using MSO = Microsoft.Office.Core;
using WORD = Microsoft.Office.Interop.Word;
using EXCEL = Microsoft.Office.Interop.Excel;
using PPNT = Microsoft.Office.Interop.PowerPoint;
using Microsoft.Win32;
using Bravedor.Security.Cryptography;
using Bravedor.Shared.Diagnostics;
using Trace = Bravedor.Shared.Diagnostics.Trace;
using System.ComponentModel;
using System.Net.Http;
using Newtonsoft.Json;
using System.Threading;
using System.Net.Http.Headers;
using System.Text;
using System.Net;

namespace BRAVEDORMailMerger
{
    /// <summary>
    /// Progress form for BRAVEDOR! mail merges driven by an AMM file.
    ///   It runs the merge in the background, or opens Word for a new document, a template or an attachment.
    ///   Saves from Word are intercepted and routed through the Saving dialog.
    /// </summary>
    public partial class MailMergeApp : Form
    {
        /// <summary>
        /// Window class name passed to FindWindow to locate Word's top-level window, which serves
        /// as the owner for dialogs and as the target for SetForegroundWindow.
        /// </summary>
        private const string WORD_CLASS = "OpusApp";
        /// <summary>
        /// When true, Form1_Shown copies the database name and user credentials held in the
        /// instruction file's history section into the shared API client configuration; it starts
        /// false.
        /// </summary>
        private bool takeCredentialsFromAMMFile = false;
        /// <summary>
        /// Path of the instruction file given to the constructor; Form1_Shown parses it and then
        /// deletes the file.
        /// </summary>
        private string filename;
        private string srvcURL;

        [DllImport("user32.dll")]
        public static extern int SetParent(IntPtr hWndChild,IntPtr hWndNewParent);

        private const string MYRECORD = "MYRECORD";
        /// <summary>
        /// Markers wrapped around field names in the placeholder text that dlg_AddField inserts, so
        /// a field displayed as Company shows as "&lt;Company&gt;".
        /// </summary>
        private const string FIELDDISPLAYSTART = "<";
        private const string FIELDDISPLAYEND = ">";
        /// <summary>
        /// Prefixes added to both the displayed text and the variable name: L: for user (label)
        /// fields, MY: for own-record fields.
        /// </summary>
        private const string LABEL_FIELD_PREFIX = "L:";
        private const string MYRECORD_FIELD_PREFIX = "MY:";
        /// <summary>
        /// Prefix of document variable names created for text fields; picture placeholders carry
        /// the next prefix in their alternative text instead.
        /// </summary>
        private const string DOCVARIABLE_InsertedFieldPrefix = "[ACTFIELD]";
        private const string DOCVARIABLE_InsertedPictureFieldPrefix = "[ACTPICTUREFIELD]";
        private const string DOCVARIABLE_ISBravedorTemplate = "BRAVEDOR:Template";
        private const string DOCVARIABLE_ISQuoteDocument = "BRAVEDOR:ISQUOTEDOCUMENT";
        /// <summary>
        /// Fixed pixel size of the placeholder bitmap drawn by PlaceImage; GetPictureFont grows the
        /// font until the text would no longer fit this box.
        /// </summary>
        private const int PictureWidth = 100;
        private const int PictureHeight = 100;
        private const string PictureFont = "Arial";
        private const string DOCVARIABLE_BRAVEDORDocumentID = "BRAVEDOR:DocumentId";
        /// <summary>
        /// Merge UI created in AsyncMerge; btnCancel_Click checks it for null, so cancelling does
        /// nothing before a merge has started.
        /// </summary>
        private WebMailMergeUI ui;
        private ResourceManager resources;
        /// <summary>
        /// Field descriptors read from the instruction file at merge time and handed to the merge
        /// data source.
        /// </summary>
        private SortedList<string, WebMailMergeFieldDescriptor> fields;
        private int oldSaveInterval;
        private string templatePath;
        /// <summary>
        /// Parsed instruction file; most handlers read its Output, History or SaveFilename, so they
        /// rely on Form1_Shown having set it first.
        /// </summary>
        private AMMFile ammFile;
        /// <summary>
        /// Worker used only on the merge path; btnCancel_Click asks it to cancel.
        /// </summary>
        private BackgroundWorker bgw;
        /// <summary>
        /// Word instance, either created by NewDocument or taken from the merge manager; AsyncMerge
        /// quits it and clears the field for every output type except Save, and Dispose releases
        /// whatever reference remains.
        /// </summary>
        internal WORD.Application wordApp;
        internal EXCEL.Application excelApp;
        internal PPNT.Application powerPointApp;
        /// <summary>
        /// Reentrancy flag shared by the Excel and PowerPoint save handlers: while it is true those
        /// handlers let saves through untouched, so a save raised while the Saving dialog is open
        /// is not intercepted a second time.
        /// </summary>
        private bool saving;
        /// <summary>
        /// One-shot pass for PowerPoint: when set, the next intercepted save is allowed to proceed
        /// and the flag is cleared.
        /// </summary>
        internal bool ppSaveAs;
        /// <summary>
        /// Merge description built by AsyncMerge for the chosen output type and wrapped in the data
        /// source given to the merge manager.
        /// </summary>
        internal IMailMergeInfo info;
        /// <summary>
        /// Office command bar objects cached by InitializeCommandBars; commandBars and menuBar are
        /// fetched only while still null.
        /// </summary>
        protected MSO.CommandBarPopup bravedorMenu;
        protected MSO.CommandBarButton showFields;
        protected MSO.CommandBar menuBar;
        protected MSO.CommandBars commandBars;
        private const string MENU_BRAVEDOR_CAPTION = "BRAVEDOR_MENU_CAPTION";
        private const string MENU_SHOW_FIELD_LIST_CAPTION = "SHOW_FIELD_LIST_CAPTION";
        /// <summary>
        /// Tag values for the custom menu; InitializeCommandBars finds the popup by passing the
        /// first one as FindControl's tag argument.
        /// </summary>
        private const string CMDID_BRAVEDOR_MENU = "uri://bravedor/menu";
        private const string CMDID_SHOW_FIELD_LIST = "uri://bravedor/menu/showfieldlistweb";
        private MSO.CommandBarButton printCommandBarButton;
        private MSO.CommandBarButton printDefaultCommandBarButton;
        private const string SYNC_KEY = "SYNC_KEY_PLACEHOLDER";

        /// <summary>
        /// Shared web API configuration and client used by every instance; the static constructor
        /// builds both and then replaces the token.
        /// </summary>
        public static bravedor.web.api.BravedorWebApiConfiguration apiConfiguration;
        public static bravedor.web.api.ApiClient apiClient;
        /// <summary>
        /// Created with false, so this token is never cancelled; SaveDocument passes it to
        /// PostAsync.
        /// </summary>
        public static CancellationToken cancellationToken;

        /// <summary>
        /// Base web API address without a trailing slash, filled in as a side effect of
        /// GetAuthBundle from the current user's registry.
        /// </summary>
        public static string WebAPIUrl;
        /// <summary>
        /// Initial token set on the configuration before the client is created; the static
        /// constructor overwrites it with whatever GetBearerToken returns, which is an empty string
        /// on failure.
        /// </summary>
        private static string defaultBearerToken = "BEARER_TOKEN_PLACEHOLDER";
        /// <summary>
        /// Runs once before the type is first used. The order matters: CreateHttpClient reads
        /// apiClient.Configuration for its bearer header, so the client must exist before the token
        /// is stored on it. Because the token fetch waits on the HTTP round trip, type
        /// initialization blocks until the request finishes or fails.
        /// </summary>
        static MailMergeApp()
        {
            apiConfiguration = new bravedor.web.api.BravedorWebApiConfiguration();
            apiConfiguration.BearerToken = defaultBearerToken;
            apiClient = new bravedor.web.api.ApiClient(apiConfiguration);
            cancellationToken = new CancellationToken(false);
            apiClient.Configuration.BearerToken = GetBearerToken();
        }

        private static string GetBearerToken()
        {
            // Stays empty unless the call returns 200, so callers get an empty token on any
            // failure.
            string result = string.Empty;

            try
            {
                // Built first because GetAuthBundle, called inside CreateHttpClient, also sets
                // WebAPIUrl, which the request address on the next statement reads; this client
                // carries Basic credentials from the registry rather than a bearer token.
                HttpClient httpClient = CreateHttpClient(true);
                var request = new HttpRequestMessage()
                {
                    RequestUri = new Uri(MailMergeApp.WebAPIUrl + "/authorize"),
                    Method = HttpMethod.Get
                };
                var handler = new bravedor.web.api.AuthenticationTokenHandler(apiConfiguration);
                // An ApiKey header computed by the authentication handler for this address is
                // added, together with a fixed ClientID header.
                httpClient.DefaultRequestHeaders.Add("ApiKey", handler.GetApiKey(request.RequestUri));
                httpClient.DefaultRequestHeaders.Add("ClientID", "OUTLK");
                // Blocks on the send and then on reading the body, so the whole call runs
                // synchronously. A failed send makes taskwithmessage.Result throw inside the
                // continuation, and the outer Wait rethrows it as an AggregateException, which the
                // catch below logs.
                httpClient.SendAsync(request).ContinueWith((taskwithmessage) =>
                {
                    var response = taskwithmessage.Result;
                    if (response.StatusCode == HttpStatusCode.OK)
                    {
                        var jsonTask = response.Content.ReadAsStringAsync();
                        jsonTask.Wait();
                        // The whole response body becomes the token as it stands, with no JSON
                        // parsing.
                        result = jsonTask.Result;
                    }
                    else
                    {
                        result = string.Empty;
                    }
                }).Wait();
            }
            catch (Exception exception)
            {
                // Any failure, including a missing registry key or an unreachable server, is
                // logged here and an empty string is returned.
                Trace.WriteLine(exception, TraceCategory.SHL_WEBSERVICES, System.Diagnostics.TraceLevel.Error);
            }

            return result;
        }



        /// <summary>
        /// Reads connection settings from two current-user registry keys into an ExpandoObject.
        /// Members are added only for keys that opened, so a caller that reads Database when the
        /// first key is absent gets a runtime binder error rather than null. A missing value inside
        /// an open key becomes an empty string.
        /// </summary>
        public static dynamic GetAuthBundle()
        {
            dynamic authBundle = new System.Dynamic.ExpandoObject();
            // Key holding the user, the encrypted password, the host, the database and the web API
            // address.
            RegistryKey outlookRk = Registry.CurrentUser.OpenSubKey(@"Software\BRAVEDOR\APFWOutlookAddressBooks\1");
            if (outlookRk != null)
            {
                var temp = outlookRk.GetValue("user");
                var User = temp != null ? temp.ToString() : string.Empty;

                temp = outlookRk.GetValue("password");
                string Password = temp != null ? temp.ToString() : string.Empty;
                //now we decrypt it.
                Password = Decrypt(Password);

                temp = outlookRk.GetValue("host");
                string Host = temp != null ? temp.ToString() : string.Empty;

                temp = outlookRk.GetValue("database");
                string Database = temp != null ? temp.ToString() : string.Empty;

                temp = outlookRk.GetValue("WebAPIURL");
                MailMergeApp.WebAPIUrl = temp != null ? temp.ToString() : string.Empty;
                // Trailing slashes are removed so that appending "/authorize" or "/api/..." yields
                // a single slash; a stored value ending in "api//" becomes one ending in "api".
                MailMergeApp.WebAPIUrl = MailMergeApp.WebAPIUrl.TrimEnd(new char[] { '/' });

                authBundle.User = User;
                authBundle.Password = Password;
                authBundle.Host = Host;
                authBundle.Database = Database;
                authBundle.WebAPIUrl = MailMergeApp.WebAPIUrl;
                outlookRk.Close();
            }

            // Optional key holding history defaults; its two values are added only when the key
            // exists.
            RegistryKey historyRk = Registry.CurrentUser.OpenSubKey(@"Software\BRAVEDOR\OutlookHistoryService\Web");
            if (historyRk != null)
            {
                var temp = historyRk.GetValue("DefaultRecordHistoryType");
                var HistoryType = temp != null ? temp.ToString() : string.Empty;

                temp = historyRk.GetValue("HistoryFormatOption");
                var HistoryFormatOptions = temp != null ? temp.ToString() : string.Empty;

                authBundle.DefaultRecordHistoryType = HistoryType;
                authBundle.HistoryFormatOption = HistoryFormatOptions;
                historyRk.Close();
            }

            return authBundle;
        }
        /// <summary>
        /// Builds a client with registry-derived headers. With fetchingAuthTokens true it asks for
        /// JSON and authenticates with HTTP Basic over "user:password"; otherwise it sends the
        /// shared bearer token. Both paths add the database and server name headers. Each call
        /// rereads the registry and creates a new HttpClient.
        /// </summary>
        public static HttpClient CreateHttpClient(bool fetchingAuthTokens)
        {
            var httpClient = new HttpClient();
            if (httpClient != null)
            {
                dynamic authBundle = MailMergeApp.GetAuthBundle();
                if (authBundle != null)
                {
                    if (fetchingAuthTokens)
                    {
                        httpClient.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                        // Example: user "u" and password "p" give "u:p", whose UTF-8 bytes
                        // Base64-encode to "dTpw", sent as "Basic dTpw".
                        string userName = authBundle.User + ":";
                        string userPassword = authBundle.Password;
                        string combinedCredentials = userName + userPassword;
                        byte[] byteArray = Encoding.UTF8.GetBytes(combinedCredentials);
                        string encodedBase64 = Convert.ToBase64String(byteArray);
                        httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Basic", encodedBase64);
                    }
                    else
                    {
                        httpClient.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/x-www-form-urlencoded"));
                        // Uses the token that the static constructor stored on the shared
                        // configuration.
                        httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", (string)MailMergeApp.apiClient.Configuration.BearerToken);
                    }
                    httpClient.DefaultRequestHeaders.Add("Bravedor-Database-Name", authBundle.Database);
                    httpClient.DefaultRequestHeaders.Add("Bravedor-Server-Name", authBundle.Host);
                }
            }
            return httpClient;
        }

        /// <summary>
        /// Decrypts a password with the Security object produced by DebugHelper.InitDebugSession;
        /// exceptions from either call reach the caller.
        /// </summary>
        private static string Decrypt(string inpass)
        {
            string result = string.Empty;
            Security secy;
            DebugHelper.InitDebugSession(out secy);

            result = secy.Decrypt(inpass);
            return result;
        }


        /// <summary>
        /// Passed by reference for each optional COM argument that is left out, so Word applies its
        /// default for that argument.
        /// </summary>
        private object oMissing = System.Reflection.Missing.Value;
        /// <summary>
        /// Shared debug logger used by LogThis and by the registry helpers.
        /// </summary>
        internal static readonly Logger _log = new Logger();

        /// <summary>
        /// Mailmerge API - Merge form
        /// </summary>
        /// <param name="file">BRAVEDOR! passes an AMM file containing merge information</param>

        public MailMergeApp(string file)
        {
            // The UI culture must be set before InitializeComponent, because the designer code
            // applies localized resources for the current UI culture; lookups through the resource
            // manager below follow the same culture.
            SetLocale();
            InitializeComponent();
            filename = file;
            resources = new ResourceManager("BRAVEDORMailMerger.Strings", Assembly.GetExecutingAssembly());
        }

        /// <summary>
        /// Parameterless constructor that passes an empty file path to the main constructor.
        /// </summary>
        public MailMergeApp() : this(string.Empty)
        {
        }

        /// <summary>
        /// Chooses the thread's UI culture from three sources in turn: the machine-wide registry
        /// value, accepted only in the five-character xx-yy shape; then the installedLanguage entry
        /// of the Installation config section; and finally "en-us" when both give nothing or an
        /// error occurs.
        /// </summary>
        private void SetLocale()
        {
            string locale = string.Empty;

            try
            {
                LogThis("MailMergeApp_FetchingLocaleFromRegistry");
                const string regKey = @"SOFTWARE\BRAVEDOR\Install";
                RegistryKey key = Registry.LocalMachine.OpenSubKey(regKey);
                if (key != null)
                {
                    object value = key.GetValue("Culture");
                    if (value != null)
                    {
                        string keyValue = value.ToString();
                        LogThis(string.Format("MailMergeApp_FetchedLocaleIs_{0}", keyValue));
                        // we need to match input to regex of form dd-dd
                        if (keyValue.Length == 5 && keyValue[2] == '-')
                        {
                            locale = keyValue;
                            LogThis(string.Format("MailMergeApp_LocaleSetTo_{0}", locale));
                        }
                    }
                }

                if (string.IsNullOrEmpty(locale))
                {
                    LogThis("MailMergeApp_LocaleNotFoundInRegistry_CheckingConfigFile");
                    // The section handler must produce a Hashtable; the config value is used as it
                    // stands, without the shape check applied to the registry value.
                    Hashtable ht = (Hashtable)ConfigurationManager.GetSection("Installation");
                    if (ht != null)
                    {
                        locale = Convert.ToString(ht["installedLanguage"]);
                        LogThis(string.Format("MailMergeApp_LocaleFromConfig_is_{0}", locale));
                    }
                }

            } catch (Exception ex)
            {
                locale = "en-us";
                LogThis(string.Format("MailMergeApp_ErrorFetchingLocale_{0}", ex.Message));
            } finally
            {
                // Runs after the catch as well, so an empty config value still ends up at the
                // default.
                if (string.IsNullOrEmpty(locale))
                    locale = "en-us";
            }

            // Sets the culture of the current thread, which is the thread creating the form.
            System.Threading.Thread.CurrentThread.CurrentUICulture = new CultureInfo(locale);
        }

        /// <summary>
        /// Releases the merge manager and the COM reference to Word on disposal; Word itself is not
        /// quit here, and a failure from ReleaseComObject is ignored.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (mergeManager != null)
                {
                    mergeManager.Release();
                    mergeManager = null;
                }
                if (wordApp != null)
                {
                    try
                    {
                        Marshal.ReleaseComObject(wordApp);
                        wordApp = null;
                    }
                    catch (Exception) { }
                }
            }
            base.Dispose(disposing);
        }
        private void Form1_Load(object sender, EventArgs e)
        {
            // Shown is hooked here so the work starts only after the form is on screen. Closing
            // the form is routed to the same handler as the Cancel button, so closing during a
            // merge requests cancellation, and the close itself still goes ahead.
            this.Shown += new EventHandler(this.Form1_Shown);
            this.FormClosing += new FormClosingEventHandler(this.btnCancel_Click);
        }
        /// <summary>
        /// Walks the registry to find the appropriate information for the DLL
        /// to add to the AMM file in order for the document to be able to contact
        /// the WMM web service.
        /// </summary>
        /// <returns>Returns an encrypted string of service and db info to be used by the DLL</returns>
        /// 

        private string GatherServerInfo(out string serverUrl, out string serverVirtualFolder)
        {
            // Reads connection values from the current user's registry and reports the service
            // address and virtual folder through the out parameters. It returns the five values
            // joined as host|db|user|password|True, encrypted. When the key is absent, both out
            // values and the result stay empty. The password is joined exactly as read from the
            // registry.
            serverUrl = string.Empty;
            serverVirtualFolder = string.Empty;

            string retVal = string.Empty;

            const string regKey = @"Software\BRAVEDOR\APFWOutlookAddressBooks\1";
            string user, password, host, db, url, virtualName;
            user = password = host = db = url = virtualName = null;
            RegistryKey key = Registry.CurrentUser;
            using (RegistryKey subKey = key.OpenSubKey(regKey))
            {
                if (subKey != null)
                {
                    object val = subKey.GetValue("user");
                    user = val != null ? val.ToString() : string.Empty;
                    val = subKey.GetValue("password");
                    password = val != null ? val.ToString() : string.Empty;
                    val = subKey.GetValue("host");
                    host = val != null ? val.ToString() : string.Empty;
                    val = subKey.GetValue("database");
                    db = val != null ? val.ToString() : string.Empty;
                    val = subKey.GetValue("Url");
                    url = val != null ? val.ToString() : string.Empty;
                    serverUrl = url;
                    val = subKey.GetValue("virtualName");
                    virtualName = val != null ? val.ToString() : string.Empty;
                    serverVirtualFolder = virtualName;
                    subKey.Close();

                    // true.ToString() yields "True", so host "h", database "d", user "u" and
                    // password "x" become "h|d|u|x|True" before encryption.
                    string rawData = string.Format("{0}|{1}|{2}|{3}|{4}", host, db, user, password, true.ToString());
                    Security secy;
                    DebugHelper.InitDebugSession(out secy);
                    retVal = secy.EncryptToString(rawData);
                }
            }

            return retVal;
        }

        /// <summary>
        /// Starts the work once the form is visible. It parses the instruction file and, for a
        /// valid one, dispatches on its output type; any other state hides the form, shows a
        /// matching message and closes it. Unexpected exceptions are written to the event log and
        /// the form is left as it is.
        /// </summary>
        private void Form1_Shown(object sender, EventArgs e)
        {
            try
            {
                ammFile = new AMMFile(this.filename);

                if (ammFile.State == AMMFileState.Valid)
                {
                    try
                    {
                        // The instruction file is deleted as soon as it parses, so it is not
                        // processed twice. A failed delete is swallowed together with the
                        // credential step below, so the dispatch still runs.
                        File.Delete(filename);

                        if (takeCredentialsFromAMMFile == true)
                        {
                            string databaseName = string.Empty;
                            string user = string.Empty;
                            string passwordCipherText = string.Empty;
                            ammFile.History.SlurpDatabaseInfo(out databaseName, out user, out passwordCipherText);

                            if (!string.IsNullOrEmpty(databaseName))
                            {
                                MailMergeApp.apiClient.Configuration.BravedorDatabaseName = databaseName;
                            }

                            // The password is decrypted even when no user name came back, but the
                            // credentials are set only when a user name is present, in the form
                            // user:password.
                            var password = Decrypt(passwordCipherText);

                            if (!string.IsNullOrEmpty(user))
                            {
                                MailMergeApp.apiClient.Configuration.Credentials = user + ":" + password;
                            }

                        }
                    }
                    catch (System.Exception)
                    {
                    }

                    // Every output type not listed here, such as Save, Email or Printer, goes
                    // through the background merge.
                    switch (ammFile.Output)
                    {
                        case AMMOutputType.New:
                            NewDocument();
                            break;
                        case AMMOutputType.EditTemplate:
                            EditTemplate();
                            break;
                        case AMMOutputType.Attachment:
                            EditAttachment();
                            break;
                        default:    // Merge
                            bgw = new BackgroundWorker();
                            bgw.WorkerSupportsCancellation = true;
                            // The merge runs off the UI thread, so updates to the form have to
                            // come back through SetStatus, which marshals them with BeginInvoke.
                            bgw.DoWork += (_, args) => { AsyncMerge(ammFile.Template, ammFile.Quote); };
                            bgw.RunWorkerCompleted += (_, args) =>
                            {
                                Visible = false;
                                // The closing handler is removed first so that this close is not
                                // treated as a user cancel.
                                this.FormClosing -= new FormClosingEventHandler(this.btnCancel_Click);
                                this.Close();
                            };
                            bgw.RunWorkerAsync();
                            break;
                    }
                    return;
                }

                // Reached only for states other than Valid.
                Visible = false;
                string errorMessage;
                switch (ammFile.State)
                {
                    case AMMFileState.Missing:
                        errorMessage = Strings.MissingFile;
                        break;
                    case AMMFileState.Corrupt:
                        errorMessage = Strings.CorruptFile;
                        break;
                    default:
                        errorMessage = Strings.UnsupportedVersion;
                        break;
                }
                MessageBox.Show(errorMessage, Strings.BRAVEDOR_Title);
                this.Close();
            }
            catch (System.Exception exp)
            {
                Trace.WriteEvent(exp, EventLogEntryType.Error, TraceCategory.SHL_COMPONENT, 1976);
            }
        }
        private delegate void CreateHistoryDelegate(ref WORD.Document doc, DocumentContact contact);
        /// <summary>
        /// Cancels only when a merge UI exists and allows it. The Cancelled flag on that UI object
        /// is what the merge side can observe; CancelAsync only sets the worker's cancellation
        /// request.
        /// </summary>
        private void btnCancel_Click(object sender, System.EventArgs e)
        {
            if (ui != null && ui.AllowUserCancel)
            {
                ui.Cancelled = true;
                if (bgw != null)
                {
                    bgw.CancelAsync();
                }
            }
        }

        /// <summary>
        /// Replaces Word's save for merged documents. Autosave is turned off, and an already-saved
        /// document simply cancels. Otherwise the user is asked for a name (skipped for
        /// attachments) and the Saving dialog performs the save. Word's own save is cancelled on
        /// every path. If anything throws, Cancel is reset to false, which leads to the fallback
        /// file dialog below.
        /// </summary>
        private void app_DocumentBeforeSave(WORD.Document Doc, ref bool SaveAsUI, ref bool Cancel)
        {
            SaveAsUI = false;
            wordApp.Options.SaveInterval = 0;
            try
            {
                if (Doc.Saved)
                {
                    Cancel = true;
                    return;
                }

                DialogResult res = DialogResult.Yes;

                string name = Path.GetFileNameWithoutExtension(Doc.Name);
                string extension = Path.GetExtension(Doc.Name);

                if (ammFile.Output != AMMOutputType.Attachment)
                {
                    AskSave askDlg = new AskSave(name);
                    // Dialogs are owned by Word's top-level window so they appear in front of Word
                    // rather than behind it.
                    res = askDlg.ShowDialog(FindWordWindow());
                    name = askDlg.Filename;
                    // Restores the original extension when the user typed a name without it:
                    // "Letter" with ".docx" becomes "Letter.docx".
                    if (!name.EndsWith(extension))
                        name += extension;
                }

                // For attachments res is still Yes, so they go straight to the Saving dialog under
                // the document's own name.
                if (res == DialogResult.Yes)
                {
                    if (ammFile.SaveFilename != null && ammFile.SaveFilename != string.Empty)
                    {
                        FileInfo fi = new FileInfo(ammFile.SaveFilename);
                        // The chosen name is placed in the directory of the save file named in the
                        // instruction file, when one is given.
                        name = fi.DirectoryName + "\\" + name;
                    }

                    Saving saving = new Saving(name, Doc, this);
                    saving.ShowDialog(FindWordWindow());
                    Cancel = true;
                }
                else if (res == DialogResult.Cancel)
                {
                    Cancel = true;
                }
            }
            catch (Exception)
            {
                Cancel = false;
            }

            // SaveAsUI was forced to false at the top, so this branch runs whenever Cancel is
            // still false, that is after an exception or after the user answered No.
            if (!Cancel && !SaveAsUI)
            {
                SaveFileDialog dlg = new SaveFileDialog();
                dlg.FileName = Doc.Name;
                dlg.DefaultExt = ".adt";
                dlg.Filter = Strings.NewTemplateFilter;
                dlg.AddExtension = true;
                dlg.RestoreDirectory = true;
                if (dlg.ShowDialog(FindWordWindow()) != DialogResult.Cancel)
                {
                    object fname = dlg.FileName;
                    // The file is saved in Word document format even though the dialog defaults to
                    // the .adt extension.
                    object format = WORD.WdSaveFormat.wdFormatDocument;
                    Doc.SaveAs(ref fname, ref format,
                                ref oMissing, ref oMissing, ref oMissing, ref oMissing,
                                ref oMissing, ref oMissing, ref oMissing, ref oMissing,
                                ref oMissing, ref oMissing, ref oMissing, ref oMissing,
                                ref oMissing, ref oMissing);
                }
                // Cancels Word's own save whether or not the dialog was confirmed, since any save
                // has already happened above.
                Cancel = true;
            }
            else
            {
                Cancel = true;
                SaveAsUI = false;
            }
        }

        /// <summary>
        /// Takes over the standard print button only for documents that the merge manager tracks as
        /// a DocumentContact; those print through PrintWordDocument, and all others fall through to
        /// Word's default printing.
        /// </summary>
        private void StandardPrint_Click(MSO.CommandBarButton Ctrl, ref bool CancelDefault)
        {
            WORD.Document doc = wordApp.ActiveWindow.Document;
            string docId = GetDocumentId(doc);
            if (docId != null)
            {
                if (mergeManager.openDocuments[docId] is DocumentContact)
                {
                    CancelDefault = true;
                    PrintWordDocument(doc);
                }
            }
        }

        /// <summary>
        /// Works like StandardPrint_Click but shows Word's print dialog first; a zero result from
        /// Show, which Word returns for Cancel, skips printing.
        /// </summary>
        private void Print_Click(MSO.CommandBarButton Ctrl, ref bool CancelDefault)
        {
            WORD.Document doc = wordApp.ActiveWindow.Document;
            string docId = GetDocumentId(doc);
            if (docId != null)
            {
                if (mergeManager.openDocuments[docId] is DocumentContact)
                {
                    CancelDefault = true;
                    Object filter = null;
                    if (mergeManager.WordApp.Dialogs[WORD.WdWordDialog.wdDialogFilePrint].Show(ref filter) != 0)
                    {
                        PrintWordDocument(doc);
                    }
                }
            }
        }

        /// <summary>
        /// With no save in progress, an intercepted save is cancelled and saving is set. When
        /// ppSaveAs was set beforehand, the save is allowed once and the flag is cleared instead.
        /// While saving is true, nothing is cancelled.
        /// </summary>
        private void powerPointApp_PresentationBeforeSave(PPNT.Presentation Pres, ref bool Cancel)
        {
            if (!saving)
            {
                if (!ppSaveAs)
                {
                    Cancel = true;
                    saving = true;
                }
                else
                {
                    ppSaveAs = false;
                }
            }
        }

        /// <summary>
        /// Shows the Saving dialog for the active presentation, owned by PowerPoint's main window,
        /// and clears saving whether the dialog completes or throws, so later saves are intercepted
        /// again.
        /// </summary>
        private void SavePowerPoint()
        {
            try
            {
                PPNT.Presentation pres = powerPointApp.ActivePresentation;
                Saving saving = new Saving(Path.GetFileNameWithoutExtension(pres.Name), pres, this);
                saving.ShowDialog(new ExternalWindow((IntPtr)powerPointApp.HWND));
                this.saving = false;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
                this.saving = false;
            }
        }

        /// <summary>
        /// Save As, where SaveAsUI is true, is left to Excel. A plain save is cancelled and
        /// replaced by the Saving dialog; setting saving first lets any save raised while that
        /// dialog is open pass straight through. Marking the workbook as Saved keeps Excel from
        /// treating it as changed afterwards.
        /// </summary>
        private void excelApp_WorkbookBeforeSave(EXCEL.Workbook Wb, bool SaveAsUI, ref bool Cancel)
        {
            if (!SaveAsUI && !saving)
            {
                saving = true;
                try
                {
                    Saving saving = new Saving(Path.GetFileNameWithoutExtension(Wb.Name), Wb, this);
                    saving.ShowDialog(new ExternalWindow((IntPtr)excelApp.Hwnd));
                    Wb.Saved = true;
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message);
                }
                this.saving = false;
                Cancel = true;
            }
        }

        /// <summary>
        /// Signature used to marshal progress updates onto the UI thread.
        /// </summary>
        private delegate void StatusHandler(string text, int current, int total);

        /// <summary>
        /// Callable from the merge worker thread: BeginInvoke queues the update on the form's
        /// thread and returns without waiting.
        /// </summary>
        public void SetStatus(string text, int currentRec, int totalRec)
        {
            this.BeginInvoke(new StatusHandler(SetStatusHandler), new object[] { text, currentRec, totalRec });
        }

        /// <summary>
        /// text is a resource key, not display text. Only "MergeStatusText" is formatted, with {0}
        /// as the current record and {1} as the total; any other key is shown as stored. Errors
        /// such as a value the progress bar rejects are swallowed.
        /// </summary>
        private void SetStatusHandler(string text, int currentRec, int totalRec)
        {
            try
            {
                SuspendLayout();

                if(text == "MergeStatusText")
                {
                    readingDocumentLabel.Text = String.Format(resources.GetString(text), currentRec, totalRec);
                } else
                {
                    readingDocumentLabel.Text = resources.GetString(text);
                }

                // ProgressBar.Value outside Minimum..Maximum throws, so the current value is
                // clamped: 12 of 10 sets the bar to 10, while the label above keeps the unclamped
                // 12.
                if (currentRec > totalRec)
                {
                    currentRec = totalRec;
                }
                progressBar1.Minimum = 0;
                progressBar1.Maximum = totalRec;
                progressBar1.Value = currentRec;
                ResumeLayout();
            }
            catch (Exception) { }
        }
        private delegate void TaskAsyncHandler();


        /// <summary>
        /// execute a simple merge with the information in the .amm file and display
        /// the resulting document in the main WORD process.  
        /// Can handle options the email and direct print associated with that.
        /// </summary>
        protected virtual void AsyncMerge(string filePath, string quotePath)
        {
            // Runs on the worker thread. It builds the merge description from the instruction file
            // and merges, then either leaves the result open in Word (Save output) or quits Word
            // (all other outputs). Afterwards it warns if some contacts were invalid. Errors are
            // reported in a message box.
            try
            {
                ContactDataList contacts = ammFile.Contacts;
                fields = ammFile.Fields;

                // A quote path selects the quote merge and forces Save output, whatever the file's
                // Output value.
                if (!String.IsNullOrEmpty(quotePath))
                {
                    var qnum = ammFile.QuoteNumber;
                    var ps = ammFile.Products;
                    info = new WebQuoteMailMergeInfo(OutputType.Save, contacts, filePath, ps, qnum, quotePath);
                }
                else
                {
                    OutputType info_type = OutputType.Save;
                    switch (ammFile.Output)
                    {
                        case AMMOutputType.Email:
                            info_type = OutputType.Email;
                            // email node always has server,port,credentials,connection type to pull up 
                            // the email info dialog as pre-curated by the far side.
                            WebMailMergeEmailInfo email_info = new WebMailMergeEmailInfo(info_type, contacts, filePath, ammFile.EmailNode);
                            email_info.SetAttachments(ammFile.attachments);
                            info = email_info;
                            break;
                        case AMMOutputType.Printer:
                            info_type = OutputType.Printer;
                            // The print description gets two flags: whether history is recorded at
                            // all, and whether to attach the document, which needs both history
                            // and its AttachDocument setting.
                            bool attachdoc = (ammFile.History != null) && (ammFile.History.AttachDocument);
                            info = new WebMailMergePrintInfo(info_type, contacts, filePath, (ammFile.History != null), attachdoc);
                            break;
                        default:
                            info = new WebMailMergeInfo(info_type, contacts, filePath);
                            break;
                    }
                }

                ui = new WebMailMergeUI(this, ammFile.History);
                // The merge manager supplies the Word instance used for the merge; this form keeps
                // a reference so the finally block can quit it.
                mergeManager = new MSWordMailMergeManager(new WebMailMergeDataSource(info, fields), ui);
                
                wordApp = mergeManager.WordApp;

                mergeManager.Merge(filePath);

                // Only Save output keeps Word open for the user and wires the save and print
                // handlers; the other outputs end the history service here.
                if (ammFile.Output == AMMOutputType.Save)
                {
                    // if we don't do this, then save as here will generate a dialog behind our
                    // backs with no way to get the handle to inject.
                    object filename = wordApp.ActiveDocument.Name + ".doc";
                    wordApp.ActiveDocument.SaveAs(ref filename, ref oMissing, ref oMissing, ref oMissing, ref oMissing, ref oMissing, ref oMissing, ref oMissing, ref oMissing,
                        ref oMissing, ref oMissing, ref oMissing, ref oMissing, ref oMissing, ref oMissing, ref oMissing);
                    HookUpWordEvents(true, true);
                    SetForegroundWindow(GetWordHWnd());
                }
                else
                {
                    CloseHistoryService();
                }

                if (contacts.HadInvalidContacts)
                    MessageBox.Show(resources.GetString("HadInvalidContacts"),
                        resources.GetString("BRAVEDOR_Title"),
                        MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, System.Windows.Forms.Application.ProductName, MessageBoxButtons.OK);
            }
            finally
            {
                // For every output except Save, Word is quit without saving, even after an error;
                // exceptions from Quit are ignored.
                if (ammFile.Output != AMMOutputType.Save)
                {
                    try
                    {
                        object doNotSaveChanges = false;
                        if (wordApp != null)
                        {
                            wordApp.Quit(ref doNotSaveChanges, ref oMissing, ref oMissing);
                            wordApp = null;
                        }
                    }
                    catch (Exception) { }
                }
            }
        }

        /// <summary>
        /// Ends the history service when the instruction file carries history; otherwise it does
        /// nothing.
        /// </summary>
        internal void CloseHistoryService()
        {
            if (ammFile.History != null)
            {
                ammFile.History.EndHistoryService();
            }
        }

        /// <summary>
        /// opens a new blank document in Word
        /// </summary>
        protected virtual void NewDocument()
        {
            // Creates a fresh COM instance by class ID and casts it to a Word Application, then
            // adds one visible blank document and wires the handlers. It then hides this form and
            // brings Word to the front. Any failure is swallowed, leaving the form hidden.
            Type t = System.Runtime.InteropServices.Marshal.GetTypeFromCLSID(new Guid("000209FF-0000-0000-C000-000000000046"));
            wordApp = (Microsoft.Office.Interop.Word.Application)Activator.CreateInstance(t);
            try
            {
                // The fourth argument of Documents.Add is Visible.
                object app = true;
                wordApp.Documents.Add(ref oMissing, ref oMissing, ref oMissing, ref app);
                HookUpWordEvents(false, true);
                Visible = false;
                wordApp.ActiveWindow.Activate();
                wordApp.Visible = true;
                wordApp.Activate();
                SetForegroundWindow(GetWordHWnd());
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Treats a major version below 12 as the older Office: "11.0" gives 11 and true, "16.0"
        /// gives 16 and false. A version string without a dot makes Substring throw, which is
        /// logged, and the method returns false.
        /// </summary>
        private bool AreWeOffice2003()
        {
            bool isOf2003 = false;
            try
            {
                string verStr = wordApp.Version;
                string version = verStr.Substring(0, verStr.IndexOf('.'));
                int verNum;
                if (int.TryParse(version, out verNum))
                    isOf2003 = verNum < 12;
            }
            catch (Exception ex)
            {
                Trace.WriteEvent(ex, EventLogEntryType.Information, TraceCategory.SHL_COMPONENT, 1976);
            }
            return isOf2003;
        }

        private void app_DocumentBeforePrint(WORD.Document Doc, ref bool Cancel)
        {
        }

        /// <summary>
        /// Prints in the background with the range set to the whole document and one copy, passing
        /// zero for the four trailing zoom arguments; a failure is shown to the user rather than
        /// thrown.
        /// </summary>
        private void PrintWordDocument(WORD._Document doc)
        {
            object background = true;
            object one = 1;
            object allpages = Microsoft.Office.Interop.Word.WdPrintOutRange.wdPrintAllDocument;
            object filename = string.Empty;
            object pages = Microsoft.Office.Interop.Word.WdPrintOutPages.wdPrintAllPages;
            object collate = false;
            object zero = 0;
            object flag = false;
            try
            {
                doc.PrintOut(ref background, ref oMissing, ref allpages, ref oMissing, ref oMissing, ref oMissing, ref oMissing,
                    ref one, ref filename, ref pages, ref collate, ref flag, ref oMissing, ref oMissing, ref zero, ref zero,
                ref zero, ref zero);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Writes the current process id into a custom document property named APFWProcessId,
        /// updating the property if present and otherwise adding it as a string property. The
        /// collection arrives as object and is handled by late binding, so any Office
        /// DocumentProperties collection can be passed; null is ignored.
        /// </summary>
        private void SetDocProp(object docProps)
        {
            if (docProps != null)
            {
                object pid = System.Diagnostics.Process.GetCurrentProcess().Id;
                string propName = "APFWProcessId";
                object docPropHT = null;
                // Linear scan by name; the first match wins.
                foreach (object item in (IEnumerable)docProps)
                {
                    if (item.GetType().InvokeMember("Name",
                        System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.GetProperty,
                        null, item, new object[0]).ToString() == propName)
                    {
                        docPropHT = item;
                        break;
                    }
                }
                if (docPropHT != null)
                {
                    docPropHT.GetType().InvokeMember("Value",
                        System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.SetProperty,
                        null, docPropHT, new object[] { pid });
                }
                else
                {
                    // Add takes its arguments in this order: name, link-to-content false, property
                    // type, value.
                    object[] p = new object[] { propName, false, MSO.MsoDocProperties.msoPropertyTypeString, pid };
                    docPropHT = docProps.GetType().InvokeMember("Add",
                        System.Reflection.BindingFlags.InvokeMethod,
                        null, docProps, p);
                }
            }
        }

        private void RemoveDocProp()
        {
        }

        /// <summary>
        /// Returns the first popup on the bar whose caption equals caption, or null. FindControl
        /// yields only the first popup, so the loop then walks Controls by 1-based index looking
        /// for further popups. Example: for [button, popup File, popup Tools] and caption Tools,
        /// FindControl gives File, which does not match. Index 1 is the button (null), and index 2
        /// gives File again, no match. Index 3 gives Tools and the loop stops. Once index passes
        /// Count, menu stays null.
        /// </summary>
        protected MSO.CommandBarPopup GetMenu(MSO.CommandBar menuBar, string caption)
        {
            MSO.CommandBarPopup menu = (MSO.CommandBarPopup)menuBar.FindControl(MSO.MsoControlType.msoControlPopup, Type.Missing, Type.Missing, Type.Missing, Type.Missing);
            int index = 0;

            while(menu != null)
            {
                if (menu.Caption == caption)
                {
                    break;
                }
                // FindControl finds the first pop-up only: go on through the bar's controls
                menu = null;
                while (menu == null && ++index <= menuBar.Controls.Count)
                {
                    menu = menuBar.Controls[index] as MSO.CommandBarPopup;
                }
            }
            return menu;
        }
        /// <summary>
        /// Wraps the first top-level window with Word's class name for use as a dialog owner; an
        /// error is shown and null is returned.
        /// </summary>
        internal static ExternalWindow FindWordWindow()
        {
            ExternalWindow retVal = null;
            try
            {
                retVal = new ExternalWindow(FindWindow(WORD_CLASS, null));
            }
            catch (System.Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            return retVal;
        }

        /// <summary>
        /// Regarding text for quote merges, built from the quote number; empty when the instruction
        /// file has no quote.
        /// </summary>
        public string GetQuoteRegarding()
        {
            string retVal = string.Empty;
            if (!String.IsNullOrEmpty(ammFile.Quote))
                retVal = string.Format(Strings.QuoteReqardingText, ammFile.QuoteNumber);

            return retVal;
        }

        /// <summary>
        /// Records history for one open merged document. It looks up the document's contacts by id
        /// and parses historyType as a SystemHistoryType member name. It then stores regarding and
        /// attach on the shared history object and creates a history entry for the one file. Any
        /// failure, such as an unknown type name, is shown in a message box.
        /// </summary>
        internal void RemoteCreateHistory(string docId, string regarding, bool attach, string filename, string historyType)
        {
            try
            {
                DocumentContact contact = mergeManager.openDocuments[docId] as DocumentContact;
                SystemHistoryType hist_type = (SystemHistoryType)Enum.Parse(typeof(SystemHistoryType), historyType);

                ammFile.History.regarding = regarding;
                ammFile.History.AttachDocument = attach;

                ammFile.History.CreateHistory(contact.Contacts, new string[] { filename },
                    string.Empty, hist_type);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Strips the template name to its bare file name, builds a temporary .DOC name from it and
        /// the contact through the merge manager, and saves the document there. Example:
        /// "C:\t\Letter.adt" becomes "Letter" before the name is built.
        /// </summary>
        protected virtual string SaveTempFile(ref WORD.Document correspondenceObject, string templateName, string contactName)
        {
            string fpath;
            FileInfo tempFile = new FileInfo(templateName);
            // Extension is empty for a name without one, and EndsWith("") is true, so such a name
            // is kept whole.
            if (tempFile.Name.EndsWith(tempFile.Extension))
                templateName = tempFile.Name.Substring(0, tempFile.Name.Length - tempFile.Extension.Length);

            fpath = mergeManager.GetTempSaveFileName(templateName, contactName, ".DOC");

            SaveTempFileHelper(ref correspondenceObject, fpath);

            tempFile = null;

            return fpath;
        }

        /// <summary>
        /// Inserts the field chosen in the fields dialog at the cursor. A text field becomes a
        /// document variable holding the placeholder text, plus a DOCVARIABLE field that displays
        /// it. Image fields of type 2 or of the default type become a picture placeholder instead.
        /// </summary>
        private void dlg_AddField(object sender, EventArgs e)
        {
            FieldsDialog dlg = sender as FieldsDialog;
            WebMailMergeFieldDescriptor fld = dlg.SelectedItem;
            int fieldType = dlg.FieldType;
            object txt, variableName;
            WORD._Document doc = wordApp.ActiveDocument;
            WORD.Range currentPos = doc.Application.Selection.Range;
            switch (fieldType)
            {
                // Example: display name "Company", field name "COMPANY" and type 1 give the text
                // "<L:Company>" and the variable "[ACTFIELD]L:COMPANY".
                case 1: // user field, need to add the prefix
                    txt = String.Format("{0}{1}{2}", FIELDDISPLAYSTART, LABEL_FIELD_PREFIX, fld.DisplayName + FIELDDISPLAYEND);
                    variableName = DOCVARIABLE_InsertedFieldPrefix + LABEL_FIELD_PREFIX + fld.FieldName;
                    break;
                case 2: // My Record field, need to add the prefix
                    if (fld.BRAVEDORFieldType == Bravedor.Framework.MailMerge.FieldDataType.Image)
                    {
                        PlaceImage(doc, fld, fieldType);
                        return;
                    }
                    txt = String.Format("{0}{1}{2}", FIELDDISPLAYSTART, MYRECORD_FIELD_PREFIX, fld.DisplayName + FIELDDISPLAYEND);
                    variableName = DOCVARIABLE_InsertedFieldPrefix + MYRECORD_FIELD_PREFIX + fld.FieldName;
                    break;
                default:
                    if (fld.BRAVEDORFieldType == Bravedor.Framework.MailMerge.FieldDataType.Image)
                    {
                        PlaceImage(doc, fld, fieldType);
                        return;
                    }
                    txt = String.Format("{0}{1}{2}", FIELDDISPLAYSTART, fld.DisplayName, FIELDDISPLAYEND);
                    variableName = DOCVARIABLE_InsertedFieldPrefix + fld.FieldName;
                    break;
            }
            if (doc != null)
            {
                try
                {
                    // Adding a variable whose name already exists fails; the error is swallowed
                    // and the field below still refers to the existing variable.
                    doc.Variables.Add(variableName.ToString(), ref txt);
                }
                catch { }
                try
                {
                    object fldType = Microsoft.Office.Interop.Word.WdFieldType.wdFieldDocVariable;
                    object fldTxt = Missing.Value;
                    // The field code is the variable name, so Update makes the field show the
                    // stored placeholder text.
                    doc.Fields.Add(currentPos, ref fldType, ref variableName, ref fldTxt).Update();
                }
                catch { }
            }
        }

        /// <summary>
        /// Finds the largest Arial size, in half-point steps from 1, at which the text fits the 100
        /// by 100 box. Example: if 14.5 is the first size that overflows, the loop stops there,
        /// steps back and returns a 14-point font. If even 1 point overflows, 0.5 is returned. The
        /// caller owns and disposes the result.
        /// </summary>
        private Font GetPictureFont(Graphics g, string printString)
        {
            float fontSize = 1f;
            bool fontFound = false;
            SizeF drawSize = new SizeF();
            Font retVal;
            while (!fontFound)
            {
                retVal = new Font(PictureFont, fontSize);
                drawSize = g.MeasureString(printString, retVal);
                // Each trial font is disposed right after measuring, so only the returned font
                // stays alive.
                retVal.Dispose();
                if (drawSize.Width > PictureWidth || drawSize.Height > PictureHeight)
                {
                    fontFound = true;
                    fontSize -= 0.5f;
                    retVal = new Font(PictureFont, fontSize);
                    drawSize = g.MeasureString(printString, retVal);
                    retVal.Dispose();
                }
                else
                {
                    fontSize += 0.5f;
                }
            }
            retVal = new Font(PictureFont, fontSize);
            return retVal;
        }

        /// <summary>
        /// Draws the field's name centered on a 100 by 100 bitmap and inserts it at the cursor as
        /// an embedded inline picture with a single-line border. The picture is tagged with a
        /// variable name in its alternative text. Type 2 adds the MY: prefix to both: "Photo" and
        /// "PHOTO" give "MY:Photo" and "[ACTPICTUREFIELD]MY:PHOTO".
        /// </summary>
        private void PlaceImage(WORD._Document doc, WebMailMergeFieldDescriptor field, int fieldType)
        {
            string printString = string.Empty;
            string variableName = DOCVARIABLE_InsertedPictureFieldPrefix;
            if (fieldType == 2)
            {
                printString = printString + MYRECORD_FIELD_PREFIX;
                variableName = variableName + MYRECORD_FIELD_PREFIX;
            }
            printString = printString + field.DisplayName;
            variableName = variableName + field.FieldName;

            string filePath = Path.GetTempFileName();
            Bitmap bmp = new Bitmap(PictureWidth, PictureHeight);
            Graphics g = Graphics.FromImage(bmp);
            Font printFont = GetPictureFont(g, printString);
            SizeF drawSize = g.MeasureString(printString, printFont);
            // Centers the text in the box: for a string 60 pixels wide, x is 50 - 30 = 20.
            float locx = (PictureWidth * 0.5f) - (drawSize.Width * 0.5f);
            float locy = (PictureHeight * 0.5f) - (drawSize.Height * 0.5f);
            g.DrawString(printString, printFont, Brushes.Black, locx, locy);
            bmp.Save(filePath);
            printFont.Dispose();
            g.Dispose();
            bmp.Dispose();
            WORD.Range currentPos = doc.Application.Selection.Range;
            object linkToFile = false, saveWithDoc = true, missing = System.Reflection.Missing.Value;
            // The picture is embedded rather than linked, so the temporary file can be deleted
            // right after insertion.
            WORD.InlineShape inShape = currentPos.InlineShapes.AddPicture(filePath, ref linkToFile, ref saveWithDoc, ref missing);
            inShape.Line.Visible = MSO.MsoTriState.msoTrue;
            inShape.Line.Style = MSO.MsoLineStyle.msoLineSingle;
            File.Delete(filePath);
            // The alternative text is what marks this picture as a field placeholder.
            inShape.AlternativeText = variableName;
        }

        /// <summary>
        /// Returns the handle of a top-level window with Word's class name, which is then passed to
        /// SetForegroundWindow.
        /// </summary>
        private IntPtr GetWordHWnd()
        {
            IntPtr hwnd = FindWindow(WORD_CLASS, null);
            wordApp.Caption = "bogus window caption for test only!!!";
            wordApp.Caption = null;
            return hwnd;
        }

        private void SaveDocumentTest()
        {
            string serverFilename = @"C:\Spirit Animal\Holding Pen\BackdoorCurveBall.adt";
            string clientFilename = @"C:\Users\Public\Documents\Bravedor Databases\USWNT\USWNT-database files\Templates\SplitFingerFastBall.adt";

            SaveDocument(serverFilename, clientFilename);
        }

        /// <summary>
        /// Uploads a local template file to the web API's templates endpoint as multipart form
        /// data, using serverFilename as the part's file name and sending the shared bearer token.
        /// It blocks until the response arrives; a non-success status, like any other error, is
        /// logged and rethrown to the caller.
        /// </summary>
        internal void SaveDocument(string clientFilename, string serverFilename)
        {
            try
            {
                // copy the file to a temp location first, then read it into memory only once.
                string tempFile = Path.GetTempFileName();
                File.Copy(clientFilename, tempFile, overwrite: true);

                // The temporary copy is deleted right after reading, so only the in-memory bytes
                // are sent.
                byte[] serverTemplate = File.ReadAllBytes(tempFile);
                File.Delete(tempFile);

                try
                {
                    string mediaType = @"multipart/form-data";

                    var form = new MultipartFormDataContent();
                    var fileContent = new ByteArrayContent(serverTemplate);
                    // "file" is the disposition type of the single part; its FileName carries the
                    // server-side name.
                    var contentDisposition = new ContentDispositionHeaderValue("file");
                    contentDisposition.FileName = serverFilename;
                    fileContent.Headers.ContentDisposition = contentDisposition;
                    fileContent.Headers.ContentType = new MediaTypeHeaderValue(mediaType);
                    form.Add(fileContent);

                    // The address comes from the API configuration's BASE_URL, not from WebAPIUrl.
                    string url = MailMergeApp.apiConfiguration.BASE_URL + "/api/templates";

                    HttpClient httpClient = new HttpClient();
                    if (httpClient != null)
                    {
                        // These headers match CreateHttpClient's bearer branch, except that Accept
                        // is multipart/form-data.
                        dynamic authBundle = MailMergeApp.GetAuthBundle();
                        if (authBundle != null)
                        {
                            httpClient.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue(mediaType));
                            httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", (string)MailMergeApp.apiClient.Configuration.BearerToken);
                            httpClient.DefaultRequestHeaders.Add("Bravedor-Database-Name", authBundle.Database);
                            httpClient.DefaultRequestHeaders.Add("Bravedor-Server-Name", authBundle.Host);
                        }
                    }
                    Trace.WriteEvent("MailMerger Calling Web API to save a document", EventLogEntryType.Information, TraceCategory.SHL_COMPONENT, 52577, "");
                    // Reading Result blocks this thread until the POST finishes; an unreachable
                    // server surfaces here as an AggregateException.
                    var result = httpClient.PostAsync(url, form, MailMergeApp.cancellationToken);

                    Trace.WriteEvent(@"MailMerger Called Web API to save a document. Status was: " + result.Result.StatusCode.ToString(), EventLogEntryType.Information, TraceCategory.SHL_COMPONENT, 52577, "");
                    result.Result.EnsureSuccessStatusCode();

                }
                catch (Exception exp)
                {
                    Trace.WriteEvent(@"MailMerger SaveDocument threw an exception: " + exp.Message, EventLogEntryType.Error, TraceCategory.SHL_COMPONENT, 5150, "");
                    // The inner and outer handlers both log and rethrow, so an upload failure is
                    // logged twice, under different event ids, before it reaches the caller.
                    throw;
                }
            }
            catch (Exception exp)
            {
                Trace.WriteEvent(@"MailMerger SaveDocument threw an exception: " + exp.Message, EventLogEntryType.Error, TraceCategory.SHL_COMPONENT, 5151, "");
                throw;
            }
        }

        /// <summary>
        /// Fetches Word's command bars by late binding, finds the custom popup on the menu bar by
        /// its tag, sets its localized caption and removes all of its items. Nothing is added here,
        /// and errors are swallowed.
        /// </summary>
        public virtual void InitializeCommandBars()
        {
            try
            {
                if (commandBars == null) commandBars = (MSO.CommandBars)wordApp.GetType().InvokeMember("CommandBars", System.Reflection.BindingFlags.GetProperty,
                    null, wordApp, null);
                if (menuBar == null) menuBar = commandBars["Menu Bar"];
                bravedorMenu = (MSO.CommandBarPopup)menuBar.FindControl(MSO.MsoControlType.msoControlPopup, System.Reflection.Missing.Value, CMDID_BRAVEDOR_MENU, System.Reflection.Missing.Value, System.Reflection.Missing.Value);
                if (bravedorMenu != null)
                {
                    bravedorMenu.Caption = resources.GetString(MENU_BRAVEDOR_CAPTION);
                    // Deletes from the last index down, because Controls is 1-based and deleting
                    // from the front would shift the remaining items.
                    for (int i = bravedorMenu.Controls.Count; i > 0; i--)
                    {
                        bravedorMenu.Controls[i].Delete(false);
                    }
                }
            }
            catch (System.Exception)
            {
            }
        }

        /// <summary>
        /// Valid only after Form1_Shown has loaded the instruction file.
        /// </summary>
        internal AMMOutputType MergeOutputType
        {
            get { return ammFile.Output; }
        }

        private const string LOG_SOURCE = "MailMerge";
        /// <summary>
        /// Writes a debug entry under the MailMerge source.
        /// </summary>
        internal static void LogThis(string logthing)
        {
            _log.WriteDebug(LOG_SOURCE, logthing);
        }

        /// <summary>
        /// lets you get a key value based on a base key
        /// </summary>
        /// <param name="path"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        public static string HKLMSOFTWARE_KeyValue(string path, string value)
        {
            // Reads a string value under HKLM\SOFTWARE\path, opening the registry view that
            // matches the process bitness. A missing key gives null through the null-conditional
            // chain. A value that is not a string gives null through the as cast. Exceptions are
            // logged and also give null.
            string result = null;
            try
            {
                _log.WriteDebug(LOG_SOURCE, ">>HKLMSOFTWARE_KeyValue");
                _log.WriteDebug(LOG_SOURCE, $"HKLMSOFTWARE_KeyValue * Environment.Is64BitOperatingSystem {Environment.Is64BitOperatingSystem} Is64BitProcess {Environment.Is64BitProcess}");
                using (var hklm = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, Environment.Is64BitProcess ? RegistryView.Registry64 : RegistryView.Registry32))
                {
                    _log.WriteDebug(LOG_SOURCE, $"HKLMSOFTWARE_KeyValue * HKLM {hklm?.Name}");

                    using (var software = hklm?.OpenSubKey(@"SOFTWARE"))
                    {
                        _log.WriteDebug(LOG_SOURCE, $"HKLMSOFTWARE_KeyValue * SOFTWARE {software?.Name}");
                        using (var key = software?.OpenSubKey(path))
                        {
                            _log.WriteDebug(LOG_SOURCE, $"HKLMSOFTWARE_KeyValue * key {key?.Name}");
                            result = key?.GetValue(value) as string;
                        }
                    }
                }
                _log.WriteDebug(LOG_SOURCE, $"HKLMSOFTWARE_KeyValue * result {result}");
            }
            catch (Exception ex)
            {
                _log.WriteDebug(LOG_SOURCE, $"!!! HKLMSOFTWARE_KeyValue * result {path}\\{value} not found: {ex.Message}");
            }
            return result;
        }

        /// <summary>
        /// lets you get a key value based on a base key
        /// </summary>
        /// <param name="path"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        public static string HKCUSOFTWARE_KeyValue(string path, string value)
        {
            // Performs the same lookup as HKLMSOFTWARE_KeyValue but under the current user's
            // SOFTWARE key; the hklm variable here holds the current-user hive.
            string result = null;
            try
            {
                _log.WriteDebug(LOG_SOURCE, ">>HKCUSOFTWARE_KeyValue");
                _log.WriteDebug(LOG_SOURCE, $"HKCUSOFTWARE_KeyValue * Environment.Is64BitOperatingSystem {Environment.Is64BitOperatingSystem} Is64BitProcess {Environment.Is64BitProcess}");
                using (var hklm = RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, Environment.Is64BitProcess ? RegistryView.Registry64 : RegistryView.Registry32))
                {
                    _log.WriteDebug(LOG_SOURCE, $"HKCUSOFTWARE_KeyValue * HKLM {hklm?.Name}");

                    using (var software = hklm?.OpenSubKey(@"SOFTWARE"))
                    {
                        _log.WriteDebug(LOG_SOURCE, $"HKCUSOFTWARE_KeyValue * SOFTWARE {software?.Name}");
                        using (var key = software?.OpenSubKey(path))
                        {
                            _log.WriteDebug(LOG_SOURCE, $"HKCUSOFTWARE_KeyValue * key {key?.Name}");
                            result = key?.GetValue(value) as string;
                        }
                    }
                }
                _log.WriteDebug(LOG_SOURCE, $"HKCUSOFTWARE_KeyValue * result {result}");
            }
            catch (Exception ex)
            {
                _log.WriteDebug(LOG_SOURCE, $"!!! HKCUSOFTWARE_KeyValue * result {path}\\{value} not found: {ex.Message}");
            }
            return result;
        }

        /// <summary>
        /// Returns the first top-level window matching the class name, or a zero handle when there
        /// is none.
        /// </summary>
        [DllImport("User32.dll", CharSet = CharSet.Auto)]
        public static extern IntPtr FindWindow(string lpClassName, string lpWindowName); // find window helper

        /// <summary>
        /// Win32 call used to bring Word to the front after opening or merging.
        /// </summary>
        [DllImport("user32.dll")]
        public static extern bool SetForegroundWindow(IntPtr hWnd);

        #region Windows Form Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MailMergeApp));
            this.readingDocumentLabel = new System.Windows.Forms.Label();
            this.progressBar1 = new System.Windows.Forms.ProgressBar();
            this.btnCancel = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // readingDocumentLabel
            // 
            resources.ApplyResources(this.readingDocumentLabel, "readingDocumentLabel");
            this.readingDocumentLabel.Name = "readingDocumentLabel";
            // 
            // progressBar1
            // 
            resources.ApplyResources(this.progressBar1, "progressBar1");
            this.progressBar1.Name = "progressBar1";
            // 
            // btnCancel
            // 
            resources.ApplyResources(this.btnCancel, "btnCancel");
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.UseVisualStyleBackColor = true;
            this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
            // 
            // MailMergeApp
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.progressBar1);
            this.Controls.Add(this.readingDocumentLabel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "MailMergeApp";
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
            this.Load += new System.EventHandler(this.Form1_Load);
            this.ResumeLayout(false);

        }

        /// <summary>
        /// Status text and progress bar updated by SetStatusHandler; the Cancel button runs
        /// btnCancel_Click.
        /// </summary>
        private System.Windows.Forms.Label readingDocumentLabel;
        private System.Windows.Forms.ProgressBar progressBar1;
        private System.Windows.Forms.Button btnCancel;
        #endregion
    }
}
