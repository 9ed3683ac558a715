namespace Bravedor.Shared.Utilities
{
    /// <summary>
    /// Versions of Microsoft Office, by their major version number.
    /// </summary>
    public enum OfficeVersion
    {
        /// <summary>
        /// Office 2007.
        /// </summary>
        Version12 = 12
    }
}
