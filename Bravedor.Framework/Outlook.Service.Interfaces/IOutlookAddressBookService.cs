using System;
using System.Collections.Generic;

namespace Bravedor.Outlook.Service.Interfaces
{
    /// <summary>
    /// The address books (databases) configured for Outlook.
    /// </summary>
    public interface IOutlookAddressBookService
    {
        /// <summary>
        /// Every configured address book.
        /// </summary>
        List<IDatabaseInfo> AddressBooks { get; }

        /// <summary>
        /// The default address book, else the first one, else null.
        /// </summary>
        IDatabaseInfo FirstAddressBook { get; }
    }
}
