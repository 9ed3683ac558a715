using System;

namespace Bravedor.Outlook.Service.Interfaces
{
    /// <summary>
    /// The address books of the web provider.
    /// </summary>
    public interface IWebOutlookAddressBookService : IOutlookAddressBookService
    {
    }
}
