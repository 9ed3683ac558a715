using System;

namespace Bravedor.Outlook.Service.Interfaces
{
    /// <summary>
    /// The connection details of one database (address book).
    /// </summary>
    public interface IDatabaseInfo
    {
        /// <summary>
        /// The database server.
        /// </summary>
        string Host { get; }

        /// <summary>
        /// The database name.
        /// </summary>
        string Database { get; }

        /// <summary>
        /// The user that logs on to the database.
        /// </summary>
        string UserName { get; }

        /// <summary>
        /// The user's password.
        /// </summary>
        string Password { get; }

        /// <summary>
        /// True for the default address book.
        /// </summary>
        bool DefaultDatabase { get; }

        /// <summary>
        /// The address book file the entry comes from.
        /// </summary>
        string PadFile { get; }
    }
}
