namespace Bravedor.Framework.MailMerge
{
    /// <summary>
    /// A merge that adds a quote (from a quote template) to each document.
    /// </summary>
    public interface IQuoteMailMergeInfo : IMailMergeInfo
    {
        /// <summary>
        /// The quoted products.
        /// </summary>
        IMailMergeProductInfo[] ProductList { get; }

        /// <summary>
        /// Number of the quote.
        /// </summary>
        string QuoteNumber { get; }

        /// <summary>
        /// The quote template file.
        /// </summary>
        string QuoteTemplate { get; }
    }
}
