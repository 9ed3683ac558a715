namespace Bravedor.Framework.MailMerge
{
    /// <summary>
    /// A merge field: its name, label and how to read its value from a contact.
    /// </summary>
    public interface IMailMergeFieldDescriptor
    {
        /// <summary>
        /// Name of the field.
        /// </summary>
        string FieldName { get; }

        /// <summary>
        /// Kind of data.
        /// </summary>
        FieldDataType BRAVEDORFieldType { get; }

        /// <summary>
        /// Label of the field.
        /// </summary>
        string DisplayName { get; }

        /// <summary>
        /// Decimal places of numbers.
        /// </summary>
        int DecimalPrecision { get; }

        /// <summary>
        /// The field's value for a contact.
        /// </summary>
        object GetValue(IMergeContact contact);
    }
}
