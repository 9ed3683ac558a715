using System;

namespace Bravedor.Outlook.Service.Shared
{
    /// <summary>
    /// The kind of history recorded.
    /// </summary>
    public enum OutlookHistoryType
    {
        /// <summary>History of an Outlook e-mail.</summary>
        OutlookHistory
    }
}
