/*
 * Builds WebDatabaseInfo connection records, either from explicit arguments or from a name/value
 * dictionary keyed by the constant names below, and turns the configured database back into such a
 * dictionary. The dictionary path fills a missing Url or virtualName from the configuration
 * service's current Database. Both dictionary members resolve that service through the
 * IServiceProvider held since construction, so they must be called before Dispose clears it.
 */
using System;
using System.Collections.Generic;
using Bravedor.Outlook.Service.Interfaces;
using Bravedor.Outlook.Service.Shared;


namespace Bravedor.Outlook.Service.Web
{
    /// <summary>
    /// A class used to creat instances of WebDatabaseInfo
    /// </summary>
    public class WebDatabaseInfoService : IDatabaseInfoService
    {


        /// <summary>
        /// The provider is stored, not queried here; each dictionary-based call looks up the
        /// configuration service again, so it sees the configuration as it is at that moment.
        /// </summary>
        public WebDatabaseInfoService(IServiceProvider services)
        {
            serviceProvider = services;
        }


        //databaseInfo names
        private const string USERNAME = "username";
        /// <summary>
        /// These strings are the keys shared by CreateIDatabaseInfo and CurrentDatabaseInformation,
        /// so a dictionary produced by one is read back by the other; URL and VIRTUAL use the same
        /// spelling as the registry value names in WebConfigurationService.
        /// </summary>
        private const string HOST = "host";
        private const string DATABASE = "database";
        private const string PASSWORD = "password";
        private const string URL = "Url";
        private const string VIRTUAL = "virtualName";
        private const string DEFAULTDATABASE = "defaultdatabase";

        /// <summary>
        /// Gets names of the required database info.
        /// </summary>
        public System.Collections.Generic.IList<string> DatabaseInfoNames
        {
            // A new list is built on every read, so a caller can change it without affecting later
            // reads; the order is host, database, username, password, Url, virtualName,
            // defaultdatabase.
            get { return new List<string>(new string[] { HOST, DATABASE, USERNAME, PASSWORD, URL, VIRTUAL, DEFAULTDATABASE }); }
        }

        /// <summary>
        /// Host, database, username and password keys must be present or the indexer lookup below
        /// fails. Missing Url or virtualName entries are added to the caller's own dictionary,
        /// which the caller will see afterwards.
        /// </summary>
        public Bravedor.Outlook.Service.Interfaces.IDatabaseInfo CreateIDatabaseInfo(IDictionary<string, string> databaseInfoNameValuePairs)
        {
            if (!databaseInfoNameValuePairs.ContainsKey(URL) || !databaseInfoNameValuePairs.ContainsKey(VIRTUAL))
            {
                IConfigurationService configService = (IConfigurationService)serviceProvider.GetService(typeof(IConfigurationService));
                if (!databaseInfoNameValuePairs.ContainsKey(URL))
                {
                    // The configured Database must be a WebDatabaseInfo or this cast throws; the
                    // property is read again for each missing key.
                    databaseInfoNameValuePairs.Add(URL, ((WebDatabaseInfo)configService.Database).Url);
                }
                if (!databaseInfoNameValuePairs.ContainsKey(VIRTUAL))
                {
                    databaseInfoNameValuePairs.Add(VIRTUAL, ((WebDatabaseInfo)configService.Database).VirtualFolderName);
                }
            }

            bool defaultInfo = false;
            // A missing or unparsable defaultdatabase value gives false; for example "True" or
            // "false" parse, but "yes" yields false.
            if (databaseInfoNameValuePairs.ContainsKey(DEFAULTDATABASE))
            {
                if (!Boolean.TryParse(databaseInfoNameValuePairs[DEFAULTDATABASE], out defaultInfo))
                {
                    defaultInfo = false;
                }
            }
            // The seven-argument constructor is used, so PadFile is left empty and null values
            // become empty strings.
            return new WebDatabaseInfo(databaseInfoNameValuePairs[HOST],
                                    databaseInfoNameValuePairs[DATABASE],
                                    databaseInfoNameValuePairs[USERNAME],
                                    databaseInfoNameValuePairs[PASSWORD],
                                    defaultInfo,
                                    databaseInfoNameValuePairs[URL],
                                    databaseInfoNameValuePairs[VIRTUAL]);
        }

        /// <summary>
        /// Gets the current database information dictionary with database info names as keys
        /// </summary>
        /// <value>The name of the current database.</value>
        public IDictionary<string, string> CurrentDatabaseInformation
        {
            get
            {
                IConfigurationService configService = (IConfigurationService)serviceProvider.GetService(typeof(IConfigurationService));
                IDatabaseInfo databaseInfo = configService.Database;
                // The keys are distinct constants, so ToDictionary cannot hit a duplicate.
                // DefaultDatabase.ToString() gives "True" or "False", which Boolean.TryParse in
                // CreateIDatabaseInfo reads back, so this dictionary can be passed straight to it.
                Dictionary<string, string> dict = System.Linq.Enumerable.ToDictionary(new KeyValuePair<string, string>[]
                                    {new KeyValuePair<string, string>(HOST, databaseInfo.Host), 
                                     new KeyValuePair<string, string>(DATABASE, databaseInfo.Database), 
                                     new KeyValuePair<string, string>(USERNAME, databaseInfo.UserName),
                                     new KeyValuePair<string, string>(PASSWORD, databaseInfo.Password), 
                                     new KeyValuePair<string, string>(URL, ((WebDatabaseInfo)databaseInfo).Url), 
                                     new KeyValuePair<string, string>(VIRTUAL, ((WebDatabaseInfo)databaseInfo).VirtualFolderName),
                                     new KeyValuePair<string, string>(DEFAULTDATABASE, databaseInfo.DefaultDatabase.ToString())
                                    }, p => p.Key, p => p.Value);
                return dict;
            }
        }
        #region IDispose Members


        /// <summary>
        /// Creates information about a web database host
        /// </summary>
        /// <param name="host"></param>
        /// <param name="databaseName"></param>
        /// <param name="user"></param>
        /// <param name="password"></param>
        /// <param name="defaultDatabase"></param>
        /// <param name="url"></param>
        /// <param name="virtualName"></param>
        /// <returns>Database information.</returns>
        public IDatabaseInfo CreateIDatabaseInfo(string host, string databaseName, string user, string password, bool defaultDatabase, string url, string virtualName)
        {
            // This maps the arguments one to one, with no fallback to the configured Url or
            // virtual name.
            return new WebDatabaseInfo(host, databaseName, user, password, defaultDatabase, url, virtualName);
        }

        #endregion

        # region IDisposable Members

        public void Dispose()
        {
            // After this, CurrentDatabaseInformation and the dictionary overload of
            // CreateIDatabaseInfo can no longer resolve the configuration service.
            serviceProvider = null;
        }

        #endregion

        IServiceProvider serviceProvider;
    }
}
