/*
 * Extends the general merge information with the quote's product lines, quote number and quote
 * template, all fixed at construction.
 */
using System.Collections.Generic;
using Bravedor.Framework.MailMerge;

namespace BRAVEDORMailMerger
{
    /// <summary>
    /// Quote mail merge information
    /// </summary>
    public class WebQuoteMailMergeInfo : WebMailMergeInfo, IQuoteMailMergeInfo
    {
        private List<WebMailMergeProductInfo> products;
        private string number;
        /// <summary>
        /// Separate from the base class template: QuoteTemplate returns this value, while
        /// MergeTemplate returns the constructor's templateName.
        /// </summary>
        private string template;

        internal WebQuoteMailMergeInfo(OutputType outType, ContactDataList contactList, string templateName, List<WebMailMergeProductInfo> productList, string quoteNumber, string quoteTemplate)
            : base(outType, contactList, templateName)
        {
            this.products = productList;
            this.number = quoteNumber;
            this.template = quoteTemplate;
        }

        /// <summary>
        /// Product list
        /// </summary>
        public IMailMergeProductInfo[] ProductList
        {
            get
            {
                // Each read builds a new array, so changing the array does not change the stored
                // list, though the product objects are shared.
                return this.products.ToArray();
            }
        }

        /// <summary>
        /// Quote number
        /// </summary>
        public string QuoteNumber
        {
            get
            {
                return this.number;
            }
        }

        /// <summary>
        /// Quote template
        /// </summary>
        public string QuoteTemplate
        {
            get
            {
                return this.template;
            }
        }
    }
}
