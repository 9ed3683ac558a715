namespace Bravedor.Framework.MailMerge
{
    /// <summary>
    /// One line of a quote.
    /// </summary>
    public interface IMailMergeProductInfo
    {
        /// <summary>
        /// Quantity.
        /// </summary>
        decimal Quantity { get; }

        /// <summary>
        /// Item number.
        /// </summary>
        string ItemNumber { get; }

        /// <summary>
        /// Product name.
        /// </summary>
        string Name { get; }

        /// <summary>
        /// Price of one item.
        /// </summary>
        decimal AdjustedPrice { get; }

        /// <summary>
        /// Price of the line.
        /// </summary>
        decimal Total { get; }
    }
}
