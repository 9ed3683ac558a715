namespace Bravedor.Framework.MailMerge
{
    /// <summary>
    /// A merge to fax.
    /// </summary>
    public interface IFaxMailMergeInfo : IMailMergeInfo
    {
    }
}
