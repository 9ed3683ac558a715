using System;
using Microsoft.Win32; 

using System.Collections.Generic;
using Bravedor.Outlook.Service.Shared;
using Bravedor.Outlook.Service.Interfaces;
using System.Collections;

namespace Bravedor.Outlook.Service.Web
{
    public class DatabaseControlHelper
    {
        
        /// <summary>
        /// ConfiguredDatabase is read first, so when it throws because no slot holds a valid
        /// address book, the control is left unchanged.
        /// </summary>
        public static void LoadControl(Bravedor.Outlook.Service.Shared.SelectBravedorDatabaseControl controlToLoad)
        {
            LoadDatabases(ConfiguredDatabase, controlToLoad);
        }
        
        //load the databases every time this is called, so that whenever this is shown there is an up-to-date list of databases,
        //assuming you call LoadControl every time its shown
        private static void LoadDatabases(IDatabaseInfo configuredDB, Bravedor.Outlook.Service.Shared.SelectBravedorDatabaseControl controlToLoad)
        {
            //create the list
            List<IDatabaseInfo> l = new List<IDatabaseInfo>();
            //need to go through each of the registered databases and add it to the list
            using (RegistryKey apfw = Registry.CurrentUser.OpenSubKey(@"Software\Bravedor\APFWOutlookAddressBooks"))
            {
                
                //check APFWOutlookAddressBooks for which databases exist
                int nDefaultABIndex = 0;
                // The unnamed default value holds the default slot number, and 0 is used when it
                // is absent. It must be stored as a DWORD, since unboxing any other type to Int32
                // fails.
                object objDefAB = apfw.GetValue("", 0);
                if ((objDefAB != null) && (objDefAB.ToString() != String.Empty))
                {
                    nDefaultABIndex = (Int32)objDefAB;
                }
                // Only subkeys "1" to "3" are scanned, so higher slot numbers are never listed.
                for (int db = 1; db < 4; db++)
                {
                    RegistryKey ab = apfw.OpenSubKey(db.ToString());
                    if (ab != null)
                    {
                        string path, user, password, host, database, url, virtualName;
                        path = (string)ab.GetValue("padfile");
                        user = (string)ab.GetValue("user");
                        password = (string)ab.GetValue("password");
                        host = (string)ab.GetValue("host");
                        database = (string)ab.GetValue("database");
                        url = (string)ab.GetValue("Url");
                        virtualName = (string)ab.GetValue("virtualName");
                        ab.Close();
                        // padfile and user must exist as string values. An entry is listed only
                        // when both are non-empty and the item reports IsValid.
                        if ((path.Length != 0) && (user.Length != 0))
                        {
                            WebABDatabaseItem di = new WebABDatabaseItem(path, user, password, db == nDefaultABIndex, db, host, database, url, virtualName);
                            if (di.IsValid)
                                l.Add(di);
                        }
                    }
                }
            }
            controlToLoad.Items = l;
            controlToLoad.SelectedItem = configuredDB;
        }
        
        protected Microsoft.Win32.RegistryKey rootKey = Registry.CurrentUser;
        public DatabaseControlHelper()
        {
 
        }
        /// <summary>
        /// Returns the slot named by the default value when its padfile is set, otherwise the first
        /// valid slot of 1 to 3. Throws ConfigurationServiceNoAddressBooksException when no slot is
        /// valid.
        /// </summary>
        public static IDatabaseInfo ConfiguredDatabase
        {
            get
            {
                //find the one in the registry with registered==true
                RegistryKey apfw = Registry.CurrentUser;
                string path = null, user = null, password = null;
                int dbnum = 0;
                string host = null,
                database = null,
				 url = null,
                    virtualName = null;
                bool registered = false;
                //check APFWOutlookAddressBooks for the registered one in the last open database
                using (RegistryKey configKey = apfw.OpenSubKey(@"Software\Bravedor\APFWOutlookAddressBooks"))
                {
                    // No address books key: no address book has been set up at all.
                    if (configKey == null)
                        throw new ConfigurationServiceNoAddressBooksException();
                    int nDefaultABIndex = 0;
                    object objDefAB = configKey.GetValue("", 0);
                    // 0 means there is no default slot, so lookup goes straight to the fallback
                    // scan.
                    if ((objDefAB != null) && (objDefAB.ToString() != String.Empty) && ((Int32)objDefAB != 0))
                        {
                            nDefaultABIndex = (Int32)objDefAB;
                        RegistryKey abKey = configKey.OpenSubKey(nDefaultABIndex.ToString());
                        if (abKey != null)
                        {
                            path = (string)abKey.GetValue("padfile");
                            user = (string)abKey.GetValue("user");
                            password = (string)abKey.GetValue("password");
                            host = (string)abKey.GetValue("host");
                            database = (string)abKey.GetValue("database");
                            url = (string)abKey.GetValue("Url");
                            virtualName = (string)abKey.GetValue("virtualName");
                            dbnum = (Int32)objDefAB;
                            registered = true;
                            abKey.Close();
                        }
                    }
                }
                // Reached when the default is 0, its subkey is missing, or its padfile is empty.
                if ((path == null) || (path == String.Empty))
                {
                    using (RegistryKey abKey = apfw.OpenSubKey(@"Software\Bravedor\APFWOutlookAddressBooks"))
                    {
                        int nDefaultABIndex = 0;
                        object objDefAB = abKey.GetValue("", 0);
                        if ((objDefAB != null) && (objDefAB.ToString() != String.Empty))
                            nDefaultABIndex = (Int32)objDefAB;
                        for (int db = 1; db < 4; db++)
                        {
                            RegistryKey ab = abKey.OpenSubKey(db.ToString());
                            if (ab != null)
                            {
                                path = (string)ab.GetValue("padfile");
                                user = (string)ab.GetValue("user");
                                password = (string)ab.GetValue("password");
                                host = (string)ab.GetValue("host");
                                database = (string)ab.GetValue("database");
                                url = (string)ab.GetValue("Url");
                                virtualName = (string)ab.GetValue("virtualName");
                                // For example, a default of 2 with no subkey "2" falls back to
                                // slot 1, which is returned with registered false.
                                registered = (db == nDefaultABIndex);
                                ab.Close();
                                // if we reach here this means that the current open database is not registered for the
                                // ab module, so we'll check if any of the databases are registered, and if so then
                                // use the last registered db
                                WebABDatabaseItem di = new WebABDatabaseItem(path, user, password, registered, db, host, database, url, virtualName);
                                if (di.IsValid)
                                    return di;
                            }
                        }
                    }
                    
                    throw new ConfigurationServiceNoAddressBooksException();
                }
                
                
                WebABDatabaseItem dii = new WebABDatabaseItem(path, user, password, registered, dbnum, host, database, url, virtualName);
                // A default slot whose padfile is set but whose item is not valid yields null
                // here, and the other slots are not tried.
                if (dii.IsValid)
                    return dii;
                return null;
            }
        }

        /// <summary>
        /// Checks the configuredDatabase against the available possible databases that are stored in the addresbookservice of BRAVEDOR
        /// if configureddatabase doesn't exist, returns the firstaddressbook.
        /// </summary>
        /// <param name="serviceProvider"></param>
        /// <param name="configuredDatabase"></param>
        /// <returns></returns>
        private static IDatabaseInfo CheckConfiguredDatabaseInfoAgainstAddressbook(IServiceProvider serviceProvider, IDatabaseInfo configuredDatabase)
        {
            IOutlookAddressBookService addressBookService = (IOutlookAddressBookService)serviceProvider.GetService(typeof(IOutlookAddressBookService));
            
            List<IDatabaseInfo> dbs = addressBookService.AddressBooks;
            int ct = dbs.Count;
            // No address books gives null, not the configured database.
            if (ct.Equals(0))
                return null;

            //go through the dbs in addressbookservice and check if configured one matches if so, return configured one
            IEnumerator dbEnumerator = dbs.GetEnumerator();
            while (dbEnumerator.MoveNext())
            {
                // The first pass needs full equality and returns the caller's instance.
                if (configuredDatabase.Equals(dbEnumerator.Current))
                    return configuredDatabase;
            }
            // dbEnumerator holds the boxed List enumerator, so Reset rewinds that same object and
            // the second pass starts again at the first item.
            dbEnumerator.Reset(); //rewind to beginning

            //if we get to here we need to match only up to db, host, and user (it is possible that a db's host has a path and port and it doesn't match from the outlookaddressbookservice)
            while (dbEnumerator.MoveNext())
            {
                IDatabaseInfo d = (IDatabaseInfo)dbEnumerator.Current;
                // Database and host are compared case-insensitively and the user name exactly. A
                // match returns the service's own instance. Database and Host must be non-null on
                // both sides.
                if (d.Database.ToLower().Equals(configuredDatabase.Database.ToLower()) &&  //database name
                    d.Host.ToLower().Equals(configuredDatabase.Host.ToLower()) &&       //host
                    d.UserName.Equals(configuredDatabase.UserName))                     //username
                    return d;                                                           //return the database from outlookaddressbookservice
                    
            }

            //if we get to here return the first address book
            return addressBookService.FirstAddressBook;
            
            
        }

    }
}
