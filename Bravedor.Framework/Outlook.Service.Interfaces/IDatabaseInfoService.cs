using System;
using System.Collections.Generic;

namespace Bravedor.Outlook.Service.Interfaces
{
    /// <summary>
    /// Creates database information from name/value pairs and gives the current one.
    /// </summary>
    public interface IDatabaseInfoService : IDisposable
    {
        /// <summary>
        /// The names a database information is made of.
        /// </summary>
        IList<string> DatabaseInfoNames { get; }

        /// <summary>
        /// Creates database information from name/value pairs named by DatabaseInfoNames.
        /// </summary>
        IDatabaseInfo CreateIDatabaseInfo(IDictionary<string, string> databaseInfoNameValuePairs);

        /// <summary>
        /// The configured database as name/value pairs.
        /// </summary>
        IDictionary<string, string> CurrentDatabaseInformation { get; }
    }
}
