/*
 * Reads and writes up to three web address book entries, kept as numbered subkeys under a
 * current-user registry key; each holds host, database, credentials, URL, virtual folder and pad
 * file values. AddressBooks and FirstAddressBook build WebDatabaseInfo objects through
 * CreateDatabaseInfoFromKeyValues, which drops any slot without a host. SaveAddressBook writes one
 * slot. RemoveAddressBook shifts the later slots down, blanks the last one and repoints the
 * configured database if the removed book was the configured one. The unnamed default value of the
 * root key names the default slot.
 */
using System;
using System.Collections.Generic;

using Microsoft.Win32;

using Bravedor.Outlook.Service.Interfaces;

namespace Bravedor.Outlook.Service.Web
{
    public class WebOutlookAddressBookService : IWebOutlookAddressBookService, IOutlookAddressBookService, IDisposable
    {
        #region fields
        /// <summary>
        /// Dispose closes this key and sets it to null, so the two properties can't be read
        /// afterwards; the write methods open Registry.CurrentUser themselves.
        /// </summary>
        private RegistryKey rootKey = Registry.CurrentUser;
        private readonly IServiceProvider services;

        public const string REGISTRY_KEY = @"Software\Bravedor\APFWOutlookAddressBooks";
        private const string AB_KEY_1 = @"Software\Bravedor\APFWOutlookAddressBooks\1";
        public const string PADFILE_VALUE_KEY = "padfile";
        public const string HOST_VALUE_KEY = "host";
        public const string DATABASE_VALUE_KEY = "database";
        public const string USER_VALUE_KEY = "user";
        public const string PASSWORD_VALUE_KEY = "password";
        public const string URL_VALUE_KEY = "Url";
        public const string VIRTUAL_VALUE_KEY = "virtualName";

        #endregion

        #region constructors
        public WebOutlookAddressBookService(IServiceProvider services)
        {
            this.services = services;
        }

        #endregion

        #region properties
        /// <summary>
        /// Returns null, not an empty list, when the root key is missing or has no subkeys.
        /// Otherwise it returns a list without the hostless slots, which can therefore be shorter
        /// than the number of subkeys.
        /// </summary>
        public List<IDatabaseInfo> AddressBooks
        {
            get
            {
                RegistryKey apfwRootKey = this.rootKey.OpenSubKey(REGISTRY_KEY);

                if (apfwRootKey == null)
                {
                    return null;
                }

                string[] allAddressBooks = apfwRootKey.GetSubKeyNames();
                // In slot order, which mono's registry does not keep.
                Array.Sort(allAddressBooks);
                int defaultKey = 0;
                int tmp;

                // The unnamed default value picks the default slot, and the cast expects it stored
                // as an integer. When it is absent, the fallback 0 matches no slot numbered from
                // 1. Example: a default of 2 with subkeys 1, 2 and 3 flags only slot 2.
                object key = apfwRootKey.GetValue("", 0);
                if (key != null && key.ToString() != string.Empty)
                {
                    defaultKey = (int)key;
                }

                if (allAddressBooks.Length > 0)
                {
                    List<IDatabaseInfo> result = new List<IDatabaseInfo>(allAddressBooks.Length);
                    foreach (string addressBookKey in allAddressBooks)
                    {
                        RegistryKey addressBook = apfwRootKey.OpenSubKey(addressBookKey, false);
                        // A subkey name that isn't a number gets defaultKey + 1, which never
                        // equals defaultKey, so that slot is never flagged as default.
                        if(!Int32.TryParse(addressBookKey, out tmp))
                        {
                            tmp = defaultKey + 1;
                        }
                        IDatabaseInfo dbInfo = this.CreateDatabaseInfoFromKeyValues(addressBook, tmp == defaultKey);
                        addressBook.Close();
                        if (dbInfo != null)
                        {
                            result.Add(dbInfo);
                        }
                    }
                    apfwRootKey.Close();
                    return result;
                }

                apfwRootKey.Close();
                return null;
            }
        }

        public IDatabaseInfo FirstAddressBook
        {
            get
            {
                // If the root key is missing, GetValue on null throws, the catch falls back to
                // "1", and the null check below returns null.
                RegistryKey apfwRootKey = this.rootKey.OpenSubKey(REGISTRY_KEY);
                object defaultKey = null;
                try
                {
                    defaultKey = apfwRootKey.GetValue("");
                    // An absent default value, or one of "0", means slot 1.
                    if (defaultKey == null || defaultKey.ToString().Trim() == "0")
                    {
                        defaultKey = "1";
                    }
                }
                catch (Exception)
                {
                    defaultKey = "1";
                }
                // The result is null when the address books key or the slot is missing, or the slot
                // has no host.
                if (apfwRootKey == null)
                {
                    return null;
                }
                // OpenSubKey returns null for a missing slot and CreateDatabaseInfoFromKeyValues
                // turns that into null, which is why the Close below is guarded.
                RegistryKey defaultAddressBook = apfwRootKey.OpenSubKey(defaultKey.ToString());
                IDatabaseInfo firstAddressBook = this.CreateDatabaseInfoFromKeyValues(defaultAddressBook, true);
                if (defaultAddressBook != null)
                {
                    defaultAddressBook.Close();
                }
                apfwRootKey.Close();
                return firstAddressBook;
            }
        }

        #endregion

        #region private

        private IDatabaseInfo CreateDatabaseInfoFromKeyValues(RegistryKey key, bool defaultDatabase)
        {
            if (key == null)
            {
                return null;
            }
            string database = null;

            string host = null;
			// Only the host and database reads are inside the try. A missing or empty host ends
			// here with null, which is how blanked slots drop out of both properties.
			try
			{
                host = (string)key.GetValue(HOST_VALUE_KEY);
				if (host == null || host == string.Empty)
				{
					return null;
				}
                database = (string)key.GetValue(DATABASE_VALUE_KEY);
			}
			catch (Exception)
			{
			}

            // These casts sit outside the try, so a non-string value here throws to the caller.
            string user = (string)key.GetValue(USER_VALUE_KEY);
            string password = (string)key.GetValue(PASSWORD_VALUE_KEY);
            string url = (string)key.GetValue(URL_VALUE_KEY);
            string virtualFolderName = (string)key.GetValue(VIRTUAL_VALUE_KEY);
            string padFile = (string)key.GetValue(PADFILE_VALUE_KEY);

            return new WebDatabaseInfo(host, database, user, password, defaultDatabase, url, virtualFolderName, padFile);
        }

        #endregion

        #region IWebOutlookAddressBookService

        public void Dispose()
        {
            this.rootKey.Close();
            this.rootKey = null;
        }

        public void SaveAddressBook(int abPosition, WebDatabaseInfo addressBookEntry)
        {
            // Positions run from 1 to 3, matching the numeric subkey names the readers parse.
            if (abPosition < 1 || abPosition > 3)
            {
                throw new ArgumentOutOfRangeException("abPosition", "Needs to be 1, 2 or 3");
            }
            if (addressBookEntry == null)
            {
                throw new ArgumentNullException("addressBookEntry");
            }

            using (RegistryKey apfwRootKey = Registry.CurrentUser.CreateSubKey(REGISTRY_KEY))
			{
				if (apfwRootKey != null)
				{
					// CreateSubKey opens the slot if it already exists, so saving to a taken
					// position overwrites its values.
					using (RegistryKey key = apfwRootKey.CreateSubKey(abPosition.ToString(), RegistryKeyPermissionCheck.ReadWriteSubTree))
					{
						if (key != null)
						{
							key.SetValue(URL_VALUE_KEY, addressBookEntry.Url);
							// The pad file name is the position followed by the database name;
							// e.g. position 2 and database Sales give 2Sales.pad.
							key.SetValue(PADFILE_VALUE_KEY, string.Format("{0}{1}.pad", abPosition.ToString(), addressBookEntry.Database));
							key.SetValue(PASSWORD_VALUE_KEY, addressBookEntry.Password);
							key.SetValue(USER_VALUE_KEY, addressBookEntry.UserName);
							key.SetValue(DATABASE_VALUE_KEY, addressBookEntry.Database);
							key.SetValue(HOST_VALUE_KEY, addressBookEntry.Host);
							key.SetValue(VIRTUAL_VALUE_KEY, addressBookEntry.VirtualFolderName);
							key.Close();
						}
					}
					apfwRootKey.Close();
				}
			}
        }

        /// <summary>
        /// Removes the address book at the given position and moves any address book that once
        /// was lower to the new lower position.
        /// </summary>
        /// <param name="abPosition">1, 2, or 3 the address book to remove</param>
        /// <returns>the number of APFW ab entries in the registry</returns>
        public int RemoveAddressBook(int abPosition)
        {
            if (abPosition < 1 || abPosition > 3)
            {
                throw new ArgumentOutOfRangeException("abPosition", "Needs to be 1, 2 or 3");
            }
            // Position maps to list index position - 1, which relies on the list holding the slots
            // in order with none skipped. The count also names the slot to blank, because after
            // the shift the last filled slot is a duplicate.
            List<IDatabaseInfo> addressBooksBefore = this.AddressBooks;
            int addressBooksBeforeCount = addressBooksBefore.Count;
            int abPositionToClear = addressBooksBeforeCount;
            bool removeFromConfig = false;
            WebDatabaseInfo removedAddressBook = (WebDatabaseInfo)addressBooksBefore[abPosition - 1];
            // See if the address book removed was the from config
            IConfigurationService config = (IConfigurationService)this.services.GetService(typeof(IConfigurationService));
            // Checked before the registry changes, while the removed entry can still be read.
            if (removedAddressBook.Equals(config.Database).Equals(true))
            {
                removeFromConfig = true;
            }
            // Example with three books: removing position 1 copies book 2 into slot 1 and book 3
            // into slot 2, then slot 3 is blanked. Removing position 2 copies book 3 into slot 2
            // and blanks slot 3. Removing the last book only blanks its slot.
            switch (abPosition)
            {
                case 1:
                    if (addressBooksBeforeCount > 1)
                    {
                        this.SaveAddressBook(1, (WebDatabaseInfo)addressBooksBefore[1]);
                        if (addressBooksBeforeCount.Equals(3))
                        {
                            this.SaveAddressBook(2, (WebDatabaseInfo)addressBooksBefore[2]);
                        }
                    }
                    break;
                case 2:
                    if(addressBooksBeforeCount > 2)
                    {
                        this.SaveAddressBook(2, (WebDatabaseInfo)addressBooksBefore[2]);
                    }
                    break;
                case 3:
                    break;
            }

            // Blanks the values instead of deleting the subkey; readers skip the slot because its
            // host is empty.
            using (RegistryKey apfwRootKey = Registry.CurrentUser.CreateSubKey(REGISTRY_KEY))
			{
				if (apfwRootKey != null)
				{
					using (RegistryKey key = apfwRootKey.CreateSubKey(abPositionToClear.ToString(), RegistryKeyPermissionCheck.ReadWriteSubTree))
					{
						if (key != null)
						{
							key.SetValue(URL_VALUE_KEY, string.Empty);
							key.SetValue(PADFILE_VALUE_KEY, string.Empty);
							key.SetValue(PASSWORD_VALUE_KEY, string.Empty);
							key.SetValue(USER_VALUE_KEY, string.Empty);
							key.SetValue(DATABASE_VALUE_KEY, string.Empty);
							key.SetValue(HOST_VALUE_KEY, string.Empty);
							key.SetValue(VIRTUAL_VALUE_KEY, string.Empty);
							key.Close();
						}
					}
					apfwRootKey.Close();
				}
			}
            
            if (removeFromConfig)
            {
                // The configured database moves to the default slot as it reads after the shift;
                // this is null if that slot is now blank.
                config.Database = this.FirstAddressBook;
            }
            // Blanked slots are skipped, so the count drops by one; when none remain the list is
            // empty and 1 is returned instead of 0.
            int count = this.AddressBooks.Count;
            return count.Equals(0) ? 1 : count;
        }

        #endregion
    }
}
