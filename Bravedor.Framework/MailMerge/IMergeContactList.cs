using System.Collections;

namespace Bravedor.Framework.MailMerge
{
    /// <summary>
    /// The contacts of a merge, enumerated as IMergeContact.
    /// </summary>
    public interface IMergeContactList : IEnumerable
    {
        /// <summary>
        /// Number of contacts.
        /// </summary>
        int Count { get; }
    }
}
