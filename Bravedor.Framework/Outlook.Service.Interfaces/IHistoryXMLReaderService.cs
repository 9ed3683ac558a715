using System;

namespace Bravedor.Outlook.Service.Interfaces
{
    /// <summary>
    /// Reads history XML files.
    /// </summary>
    public interface IHistoryXMLReaderService
    {
    }
}
