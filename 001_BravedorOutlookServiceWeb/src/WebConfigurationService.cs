using System;
using Microsoft.Win32;
using System.Collections.Generic;
using Bravedor.Outlook.Service.Shared;
using Bravedor.Outlook.Service.Interfaces;

namespace Bravedor.Outlook.Service.Web
{
    /// <summary>
    /// Configuration service for the web add-in. Every setting sits in one registry subkey under
    /// the base class's root key.
    /// </summary>
    public class WebConfigurationService : ConfigurationService, IWebConfigurationService
    {
        public WebConfigurationService(IServiceProvider services) : base(services){ }

        //all config services have the same values but in different places
        private const string REGISTRY_KEY = @"Software\Bravedor\OutlookHistoryService\Web";
        protected override string RegistryKey
        {
            get { return REGISTRY_KEY; }
        }
        protected const string DATABASE_URL_VALUE_KEY = "Url";
        protected const string DATABASE_VIRTUAL_VALUE_KEY = "virtualName";
        private const string PADFILE_VALUE_KEY = "padfile";
        private const string USER_VALUE_KEY = "user";
        private const string PASSWORD_VALUE_KEY = "password";
        private const string DATABASE_VALUE_KEY = "database";
        private const string HOST_VALUE_KEY = "host";
        private const string URL_VALUE_KEY = "Url";
        

        /// <summary>
       /// The Database Infomation for the service
       /// </summary>
        public override IDatabaseInfo Database
        {

            get
            {
                WebDatabaseInfoService ws = (WebDatabaseInfoService)serviceProvider.GetService(typeof(WebDatabaseInfoService));
                string host = null, database = null, userName = null, password = null, url = null, virtualName = null;

                // Until the key is first written there is nothing stored, as with a missing host.
                using (RegistryKey configKey = rootKey.OpenSubKey(REGISTRY_KEY))
                {
                    if (configKey != null)
                    {
                        host = (string)configKey.GetValue(HOST_VALUE_KEY);
                        database = (string)configKey.GetValue(DATABASE_VALUE_KEY);
                        userName = (string)configKey.GetValue(USER_VALUE_KEY);
                        password = (string)configKey.GetValue(PASSWORD_VALUE_KEY);
                        url = (string)configKey.GetValue(DATABASE_URL_VALUE_KEY);
                        virtualName = (string)configKey.GetValue(DATABASE_VIRTUAL_VALUE_KEY);
                    }
                }

                // A missing host value means no web connection has been saved under this key yet.
                // A saved empty string is not null, so a cleared configuration goes down the
                // validation branch instead.
                if (host == null)
                {//first time config is being displayed
                    IDatabaseInfo idi = ((IOutlookAddressBookService)serviceProvider.GetService(typeof(IOutlookAddressBookService))).FirstAddressBook;
                    if (idi != null)
                    {
                        // Writing the first address book back through the setter stores it, so the
                        // next read finds a host and takes the other branch.
                        Database = idi;
                        return idi;
                    }
                    else
                    {
                        throw new ConfigurationServiceNoAddressBooksException("No address books are configured");
                    }
                }
                else
                {//we have a host configured
                    // The stored connection is rebuilt as a non-default entry and then swapped for
                    // the matching address book entry where one exists.
                    IDatabaseInfo di = ws.CreateIDatabaseInfo(host, database, userName, password, false, url, virtualName);

                    //first check the default database and validate it against the addressbook information
                    di = CheckConfiguredDatabaseInfoAgainstAddressbook(di);

                    if (di == null)
                    {
                        throw new ConfigurationServiceNoAddressBooksException("No address books are configured");
                    }

                    return di;    
                }


            }


            set
            {
                // The key is opened writable, and created if needed, because the setter stores
                // values. The getter opens the fixed path directly, without creating it.
                using (RegistryKey configKey = OpenCreateKey(rootKey, RegistryKey, true))
                {
                    if (configKey != null)
                    {
                        // A null value blanks every field rather than deleting the values. Readers
                        // then see empty strings, not nulls.
                        if (value == null)
                        {
                            //setting config to empty
                            string valueSet = string.Empty;
                            configKey.SetValue(HOST_VALUE_KEY, valueSet);
                            configKey.SetValue(DATABASE_VALUE_KEY, valueSet);
                            configKey.SetValue(USER_VALUE_KEY, valueSet);
                            configKey.SetValue(PASSWORD_VALUE_KEY, valueSet);
                            configKey.SetValue(DATABASE_URL_VALUE_KEY, valueSet);
                            configKey.SetValue(DATABASE_VIRTUAL_VALUE_KEY, valueSet);
                            return;
                        }

                        string val;
                        val = (value.Host != null ? value.Host : string.Empty);
                        configKey.SetValue(HOST_VALUE_KEY, val);
                        val = (value.Database != null ? value.Database : string.Empty);
                        configKey.SetValue(DATABASE_VALUE_KEY, val);
                        val = (value.UserName != null ? value.UserName : string.Empty);
                        configKey.SetValue(USER_VALUE_KEY, val);
                        val = (value.Password != null ? value.Password : string.Empty);
                        configKey.SetValue(PASSWORD_VALUE_KEY, val);
                        // This cast assumes every IDatabaseInfo given here is a WebDatabaseInfo.
                        // Any other implementation throws InvalidCastException after the first
                        // four values are already written.
                        val = ((WebDatabaseInfo)value).Url;
                        if(val == null)
                        {
                            val = string.Empty;
                        }
                        configKey.SetValue(DATABASE_URL_VALUE_KEY, val);
                        val = ((WebDatabaseInfo)value).VirtualFolderName;
                        if (val == null)
                        {
                            val = string.Empty;
                        }
                        configKey.SetValue(DATABASE_VIRTUAL_VALUE_KEY, val);
                    }
                    else
                        throw new ConfigurationServiceException(string.Format(Localization.GetText("NullRegistryKeyExceptionMessage"), rootKey, RegistryKey));
                }
            }
        }

        /// <summary>
        /// Matches the stored connection against the current address books and returns the entry to
        /// use. Returns null only when there are no address books at all.
        /// </summary>
        private IDatabaseInfo CheckConfiguredDatabaseInfoAgainstAddressbook(IDatabaseInfo configuredDatabaseIn)
        {
            IOutlookAddressBookService oabService = ((IOutlookAddressBookService)serviceProvider.GetService(typeof(IOutlookAddressBookService)));

            //get list of contact folders
            List<IDatabaseInfo> addressBooks = oabService.AddressBooks;
            WebDatabaseInfo configuredDatabase = (WebDatabaseInfo)configuredDatabaseIn;
            int count = addressBooks.Count;
            
            //not got any contact folder to merge the configuration into
            if (count.Equals(0))
                return null;

            //check for equality in addressbook for configured database
            System.Collections.IEnumerator myEnumerator = addressBooks.GetEnumerator();
            // The first pass uses full equality: host, database, user and URL ignoring case, user
            // trimmed, plus password and virtual folder name. An exact match is returned without
            // any registry write.
            while (myEnumerator.MoveNext())
            {//first pass to check for equality - if some just return it
                if (configuredDatabase.Equals(myEnumerator.Current))
                {//got an equal return it
                    return configuredDatabase;
                }
            }

            myEnumerator.Reset();
            while (myEnumerator.MoveNext())
            {//second pass to check properties - set the default to the result if applicable
                // In the second pass the user name and password are compared case-sensitively,
                // while host, database and URL are lowercased.
                WebDatabaseInfo wdi = (WebDatabaseInfo)myEnumerator.Current;
                    //normalise props
                string exHost = (wdi.Host == null ? string.Empty : wdi.Host.ToLower());
                string exDatabase = (wdi.Database == null ? string.Empty : wdi.Database.ToLower());
                string exUsername = (wdi.UserName == null ? string.Empty : wdi.UserName);
                string exPassword = (wdi.Password == null ? string.Empty : wdi.Password);
                string exUrl = (wdi.Url == null ? string.Empty : wdi.Url.ToLower());

                string cdHost = (configuredDatabase.Host == null ? string.Empty : configuredDatabase.Host.ToLower());
                string cdDatabase = (configuredDatabase.Database == null ? string.Empty : configuredDatabase.Database.ToLower());
                string cdUsername = (configuredDatabase.UserName == null ? string.Empty : configuredDatabase.UserName);
                string cdPassword = (configuredDatabase.Password == null ? string.Empty : configuredDatabase.Password);
                string cdUrl = (configuredDatabase.Url == null ? string.Empty : configuredDatabase.Url.ToLower());

                // This match ignores the password and the virtual folder name. The book's values
                // are stored so the registry follows the address book's current form.
                if (exHost.Equals(cdHost) && exDatabase.Equals(cdDatabase) && exUsername.Equals(cdUsername) && exUrl.Equals(cdUrl))
                {//got a full match - return it
                    //explorer may change the user name to different case make sure configured database is assigned to registry as the new default
                    Database = wdi;
                    return wdi;
                }
                else if (exHost.Equals(cdHost) && exDatabase.Equals(cdDatabase) && exUsername.Equals(cdUsername) && exPassword.Equals(cdPassword) && cdUrl.Equals(string.Empty) && !exUrl.Equals(string.Empty))
                {//allthough this is not perfect it is as close as we can get to matching - this happens if the url is now set to the folder name but the stored one still has it blank
                    //explorer may change the user name to different case make sure configured database is assigned to registry as the new default
                    Database = wdi;
                    return wdi;
                }
            }

            //no match found - return the first addressed book - setting but not returning the database to the db - we won't find an address book with no properties anyway
            Database = oabService.FirstAddressBook;
            // With no match, the first address book replaces the stored configuration.
            // FirstAddressBook is read twice, once to store it and once to return it.
            return oabService.FirstAddressBook;
        }

        private const string INSTALL_PATH_VALUE_KEY = @"InstallPath";
        public string InstallPath
        {
            get
            {
                string installPath = null;
                // Opened read-only. If the key can't be opened, the result is null.
                using (RegistryKey configKey = OpenCreateKey(rootKey, RegistryKey))
                {
                    if (configKey != null)
                    {
                        try
                        {
                            installPath = configKey.GetValue(INSTALL_PATH_VALUE_KEY) as string;
                        }
                        catch (Exception e)
                        {
                            string message = e.Message;
                            // Reading IsDebug opens the registry key again. Its own failures are
                            // swallowed, so the logging here can't recurse back into this
                            // property.
                            if (IsDebug.Equals(true))
                            {
                                message = e.ToString();
                            }
                            LogMessage(new LogInfo(message, typeof(WebConfigurationService).ToString(), System.Diagnostics.EventLogEntryType.Error));
                        }
                    }
                }
                return installPath;
            }
        }

        private const string IS_DEBUG_VALUE_KEY = @"Debug";
        private const bool IS_DEBUG_DEFAULT_VALUE = false;
		public bool IsDebug
		{
			get
			{
                bool returnValue = false;
                using (RegistryKey configKey = OpenCreateKey(rootKey, RegistryKey))
                {
                    if (configKey != null)
                    {
                        try
                        {
                            // Any non-boolean or unreadable value falls back to false. For
                            // example, "True" gives true, while "yes" throws and gives false.
                            returnValue = Convert.ToBoolean(configKey.GetValue(IS_DEBUG_VALUE_KEY, IS_DEBUG_DEFAULT_VALUE));
                        }
                        catch (Exception)
                        {
                           //not logging this due to potential for huge loops
                        }
                    }
                }
                return returnValue;	 
			}
		}

       
    }
}
