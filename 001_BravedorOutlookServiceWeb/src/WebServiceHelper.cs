/*
 * Connects the add-in to the history web service and its address books. For TestLogOn, credentials
 * come from the registry through GetAuthBundle and go out as a basic-auth preauth request. Contact
 * creation finds the matching address book with GetWebDBInfo, encrypts its connection settings
 * with GetDBInfoStringEncrypted and then calls the service proxy. One APFWHistoryService proxy is
 * created on first use and reused, and SetUrl rewrites its Url on every fetch, so all callers
 * share that instance. Errors on the contact paths go to LogException, which shows a message box
 * and writes a log entry, and the methods then return Guid.Empty or null instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Bravedor.Outlook.Service.Interfaces;
using Bravedor.Outlook.Service.Web.OutlookHistoryService;
using Bravedor.Security.Cryptography;
using Microsoft.Win32;
using System.Net.Http.Headers;
using System.Net.Http;
using System.Dynamic;
using Bravedor.Shared.Encryption;
using System.Net;

namespace Bravedor.Outlook.Service.Web
{
    public class WebServiceHelper
    {
        private IServiceProvider services;
        /// <summary>
        /// Created on first use by GetWebService and kept for the helper's lifetime; each fetch
        /// points it at a new URL.
        /// </summary>
        APFWHistoryService webService;
        /// <summary>
        /// Key passed to BlowFish in Decrypt to recover the password stored in the registry.
        /// </summary>
        const string SYNC_KEY = "020305070B0D1113";

        internal WebServiceHelper(IServiceProvider services)
        {
            // All logging and address-book lookups go through services, so a null provider is
            // rejected at construction.
            if (services == null) throw new ArgumentNullException("services");
            this.services = services;
        }

        public string GetDBInfoStringEncrypted(IDatabaseInfo databaseInfo)
        {
            //build db connection string. pipe delimited
            //matches the format in History.cs class
            string dbinfoEncrypted = "{0}|{1}|{2}|{3}|{4}";
            // Five pipe-separated fields in a fixed order: host, database, user, password and the
            // default flag, for example "srv|crm|ann|pw|True".
            string dbinfo = string.Format(dbinfoEncrypted, databaseInfo.Host, databaseInfo.Database,
                    databaseInfo.UserName, databaseInfo.Password, databaseInfo.DefaultDatabase);

            Bravedor.Security.Cryptography.Security Secure;
            // DebugHelper supplies, through the out parameter, the Security instance that does the
            // encryption.
            DebugHelper.InitDebugSession(out Secure);
            return Secure.EncryptToString(dbinfo);
        }

        public bool TestLogon(WebDatabaseInfo databaseInfo)
        {
            bool isSuccess = false;
            
            if (databaseInfo != null)
            {
                string user = databaseInfo.UserName;
                string password = databaseInfo.Password;

                string db = databaseInfo.Database;

                // Only user, password and database are passed on; the request URL comes from the
                // registry through GetAuthBundle, not from databaseInfo.
                isSuccess = TestLogOn(user, password, db);
            }
            return isSuccess;
        }

        public bool TestLogOn(string user, string password, string database)
        {
            bool testedPositive = false;
            // create new http client, construct url
            // attempt to call the test web service method
            // determine if details are acurate
            HttpClient client = new HttpClient();
            dynamic authBundle = GetAuthBundle();

            // When the registry key is missing, GetAuthBundle returns null, nothing is sent and
            // the result stays false.
            if (authBundle != null)
            {
                client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                // The Basic scheme sends "user:password" as UTF-8 bytes in Base64, so "a:b"
                // becomes "YTpi".
                var authStringBytes = System.Text.Encoding.UTF8.GetBytes(user + ":" + password);
                string authStringEnc = System.Convert.ToBase64String(authStringBytes);
                client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Basic", authStringEnc);
                // The database name goes in its own custom request header, next to the
                // credentials.
                client.DefaultRequestHeaders.Add("Bravedor-Database-Name", database);

                //generate the web method url
                var httpRequestMessage = new HttpRequestMessage
                {
                    RequestUri = new Uri(authBundle.WebAPIUrl + "/preauth"),
                    Method = HttpMethod.Get
                };

                try
                {
                    // Wait blocks until the response arrives. Only status 200 counts as success,
                    // and any exception, such as an unreachable host, leaves the result false.
                    client.SendAsync(httpRequestMessage).ContinueWith(taskwithmessage =>
                    {
                        var response = taskwithmessage.Result;
                        testedPositive = response.StatusCode == HttpStatusCode.OK;
                    }).Wait();
                }
                catch (Exception)
                {
                    //this really means credentials/url are wrong
                }
            }
            client.Dispose();
                        
            return testedPositive;
        }

        /// <summary>
        /// Reads the first address-book registry key under the current user and returns an
        /// ExpandoObject with User, Password, Host, Database and WebAPIUrl, or null when the key
        /// does not exist.
        /// </summary>
        internal static dynamic GetAuthBundle()
        {
            //fetch user and password settings from the registry
            dynamic authBundle = new ExpandoObject();

            // get username from registry
            RegistryKey RegKey =
                Registry.CurrentUser.OpenSubKey(@"Software\BRAVEDOR\APFWOutlookAddressBooks\1");
            
            if (RegKey != null)
            {
                var userObj = RegKey.GetValue("user");
                // Each missing value becomes an empty string, so every member is set whenever the
                // key exists.
                string user = userObj != null ? userObj.ToString() : string.Empty;

                // get pass from registry
                var passObj = RegKey.GetValue("password");
                string pass = passObj != null ? passObj.ToString() : string.Empty;
                // The stored password is held encrypted and is decrypted before it goes into the
                // bundle.
                pass = Decrypt(pass);

                //need host database and web api url
                var hostObj = RegKey.GetValue("host");
                string host = hostObj != null ? hostObj.ToString() : string.Empty;

                var databaseObj = RegKey.GetValue("database");
                string database = databaseObj != null ? databaseObj.ToString() : string.Empty;

                var urlObj = RegKey.GetValue("WebAPIURL");
                string api_url = urlObj != null ? urlObj.ToString() : string.Empty;

                authBundle.User = user;
                authBundle.Password = pass;
                authBundle.Host = host;
                authBundle.Database = database;
                authBundle.WebAPIUrl = api_url;
                RegKey.Close();
            }
            else
            {
                // No address book to sign in with.
                authBundle = null;
            }

            return authBundle;
        }

        static string Decrypt(string inpass)
        {
            string val = string.Empty;
            BlowFish b = new BlowFish(SYNC_KEY);
            // Decrypts in ECB mode with the fixed key and returns the result unchanged.
            val = b.Decrypt_ECB(inpass);

            return val;
        }

        APFWHistoryService GetWebService(WebDatabaseInfo databaseInfo)
        {
            return GetWebService(databaseInfo.Url);
        }

        APFWHistoryService GetWebService(string url)
        {
            // The proxy is built once; later calls reuse it and only change its Url.
            if (webService == null)
            {
                webService = new APFWHistoryService();
            }
            SetUrl(webService, url);
            return webService;
        }

        void SetUrl(APFWHistoryService service, string url)
        {
            if (url.EndsWith("/"))
            {
                url = url.Substring(0, url.Length - 1);
            }
            if (url.StartsWith("http").Equals(false))
            {
                url = "http://" + url;
            }
            service.Url = url + "/APFWOutlookSrvc/APFWHistoryService.asmx";
        }

        public Guid CreateContact(ref CreateContactRequest request, IDatabaseInfo idi, bool useDupeCheckPref)
        {
            Guid id = Guid.Empty;
            try
            {
                WebDatabaseInfo databaseInfo = GetWebDBInfo(idi);//so that user does not have to enter username password whichis set up in control panel > Address Books > web address book
                // If no address book matches, this exception is caught below, logged with a
                // message box, and the caller gets Guid.Empty.
                if (databaseInfo == null)
                    throw new ApplicationException(string.Format(WebErrorMessageHandlerService.ErrorMessages.GetMessage(typeof(Shared.AddressBookEntryNotFoundException).ToString()), idi.Host, idi.Database, idi.UserName));
                id = CreateContact(ref request, databaseInfo, useDupeCheckPref);
            }
            catch (Exception se)
            {
                LogException(se);
            }
            return id;
        }

        public Guid CreateContact(ref CreateContactRequest request, WebDatabaseInfo databaseInfo, bool useDupeCheckPref)
        {
            Guid id = Guid.Empty;
            try
            {
                // The database settings travel to the service as a single encrypted string
                // alongside the request.
                string dbinfoEncrypted = GetDBInfoStringEncrypted(databaseInfo);

                APFWHistoryService service = GetWebService(databaseInfo);
                // An infinite timeout makes the call wait as long as the service takes.
                service.Timeout = System.Threading.Timeout.Infinite;
                // The request is passed by ref, so changes the proxy makes to it reach the caller.
                id = service.CreateContact(ref request, dbinfoEncrypted);
            }
            catch (Exception se)
            {
                LogException(se);
            }
            return id;
        }

        void LogException(Exception se)
        {
            // The one-argument form always shows a message box.
            LogException(se, true);
        }
        /// <summary>
        /// Log Exception
        /// </summary>
        /// <param name="se">Exception of passed</param>
        /// <param name="showMessageBox">Shows MessageBox if true, hides if false</param>
        void LogException(Exception se, bool showMessageBox)
        {
            ILoggingService loggingService = (ILoggingService)services.GetService(typeof(ILoggingService));
            // Without a logging service, nothing is shown and nothing is logged.
            if (loggingService != null)
            {
                IConfigDebug configDebug = null;
                try
                {
                    // The configuration service is cast to IConfigDebug; a failed cast is
                    // swallowed and counts as not being in debug mode.
                    configDebug = (IConfigDebug)services.GetService(typeof(IConfigurationService));
                }
                catch
                {
                }
                string message = se.Message;
                // Debug mode logs the full exception text with its stack trace. Otherwise, an HTML
                // error page in the message is replaced by the "cannot be reached" text.
                if (configDebug != null && configDebug.IsDebug.Equals(true))
                {
                    message = se.ToString();
                }
                else
                {
                    if (message.ToLower().Contains("<html>") && message.ToLower().Contains("</html>"))
                    {
                        message = strings.WebServiceCanNotBeReachedError;
                    }
                }
                if (showMessageBox)
                {
                    MessageBox.Show(message, strings.BRAVEDORShortName, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                }
                try
                {
                    // Failures while writing the log entry are ignored, so logging never throws
                    // back to the caller.
                    loggingService.LogMessage(new Shared.LogInfo(message, se.Source, System.Diagnostics.EventLogEntryType.Error));
                }
                catch
                {
                }
            }
        }

        public WebDatabaseInfo GetWebDBInfo(IDatabaseInfo databaseInfo)
        {
            //so that history service can use web address book settings for authentication 
            List<IDatabaseInfo> l = ((IOutlookAddressBookService)services.GetService(typeof(IOutlookAddressBookService))).AddressBooks;
            WebDatabaseInfo webDatabaseInfo = null;
            // The match is by database name alone, using a case-sensitive Equals. The first match
            // wins, and null means no address book matched.
            if (l.Count > 0)
            {
                for (int i = 0; i < l.Count; ++i)
                {
                    // Each entry is cast to WebDatabaseInfo, so any other IDatabaseInfo type in
                    // the list throws here.
                    WebDatabaseInfo a = (WebDatabaseInfo)l[i];
                    if (a.Database.Equals(databaseInfo.Database).Equals(true))
                    {
                        webDatabaseInfo = a;
                        break;
                    }
                }
            }

            return webDatabaseInfo;
        }

        public OutlookContact[] GetContacts(IWin32Window parent, WebDatabaseInfo databaseInfo, OutlookContact[] selectedContacts, bool createNewContact, ref WebABDatabaseItem item, ref bool makePrivate)
        {
            try
            {
                APFWHistoryService service = GetWebService(databaseInfo);
                SelectContactsDialog dlg = new SelectContactsDialog(services, service, databaseInfo, selectedContacts, createNewContact);
                // item and makePrivate are written only when the dialog returns OK. Otherwise they
                // keep the caller's values and null is returned.
                if (dlg.ShowDialog(parent).Equals(DialogResult.OK))
                {
                    item = dlg.SelectedDatabaseItem;
                    makePrivate = dlg.PrivateHistory;
                    return dlg.AttachContacts;
                }
            }
            catch (Exception se)
            {
                //make sure only one message box is shown
                LogException(se);
            }
            return null;
        }
    }
}
