namespace Bravedor.Framework.MailMerge
{
    /// <summary>
    /// Kind of data a merge field holds.
    /// </summary>
    public enum FieldDataType
    {
        /// <summary>Text.</summary>
        Text,
        /// <summary>A picture (a Bitmap, or null when the contact has none).</summary>
        Image
    }
}
