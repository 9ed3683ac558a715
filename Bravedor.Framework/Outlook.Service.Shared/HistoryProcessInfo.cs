using System;

namespace Bravedor.Outlook.Service.Shared
{
    /// <summary>
    /// Processing state of a queued history.
    /// </summary>
    public class HistoryProcessInfo
    {
    }
}
