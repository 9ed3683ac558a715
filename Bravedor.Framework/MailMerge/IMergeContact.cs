namespace Bravedor.Framework.MailMerge
{
    /// <summary>
    /// A contact to merge; its values are read through IMailMergeFieldDescriptor.GetValue.
    /// </summary>
    public interface IMergeContact
    {
    }
}
