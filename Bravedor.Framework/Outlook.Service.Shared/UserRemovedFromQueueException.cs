using System;

namespace Bravedor.Outlook.Service.Shared
{
    /// <summary>
    /// Thrown when the user removed a history from the queue.
    /// </summary>
    public class UserRemovedFromQueueException : Exception
    {
    }
}
