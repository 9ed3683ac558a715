using System;

namespace Bravedor.Outlook.Service.Shared
{
    /// <summary>
    /// Which contacts quick attach chose.
    /// </summary>
    public enum QuickAttachContactType
    {
        /// <summary>Quick attach chose no contact.</summary>
        NoneSelected
    }
}
