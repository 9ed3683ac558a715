using System;

namespace Bravedor.Outlook.Service.Interfaces
{
    /// <summary>
    /// A contact that history is attached to.
    /// </summary>
    public interface IContact
    {
        /// <summary>
        /// The contact's id in the database.
        /// </summary>
        Guid ID { get; }
    }
}
