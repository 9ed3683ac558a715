using System;
using Bravedor.Outlook.Service.Interfaces;

namespace Bravedor.Outlook.Service.Shared
{
    /// <summary>
    /// Thrown when the database of a history matches no configured address book.
    /// </summary>
    public class AddressBookEntryNotFoundException : Exception
    {
        private IDatabaseInfo addressBook;

        public AddressBookEntryNotFoundException(IDatabaseInfo addressBook)
        {
            this.addressBook = addressBook;
        }

        /// <summary>
        /// The database that was not found.
        /// </summary>
        public IDatabaseInfo AdrressBook
        {
            get { return addressBook; }
        }
    }
}
