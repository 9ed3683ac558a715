/*
 * Holds one product line for a quote merge: name, item number, quantity, adjusted price and total,
 * all set once and read through read-only properties.
 */
using Bravedor.Framework.MailMerge;

namespace BRAVEDORMailMerger
{
    /// <summary>
    /// Product information for mail merge
    /// </summary>
    public class WebMailMergeProductInfo : IMailMergeProductInfo
    {
        private decimal productQuantity;
        private string productItemNumber;
        private string productName;
        private decimal productAdjustedPrice;
        private decimal productTotal;

        /// <summary>
        /// The arguments come in the order name, number, quantity, adjusted price, total. Total is
        /// stored as given and not worked out from quantity and price.
        /// </summary>
        internal WebMailMergeProductInfo(string name, string number, decimal quantity, decimal adjPrice, decimal total)
        {
            this.productName = name;
            this.productItemNumber = number;
            this.productQuantity = quantity;
            this.productAdjustedPrice = adjPrice;
            this.productTotal = total;

        }
        /// <summary>
        /// Quantity
        /// </summary>
        public decimal Quantity
        {
            get
            {
                return this.productQuantity;
            }
        }

        /// <summary>
        /// Item number
        /// </summary>
        public string ItemNumber
        {
            get
            {
                return this.productItemNumber;
            }
        }

        /// <summary>
        /// Name
        /// </summary>
        public string Name
        {
            get
            {
                return this.productName;
            }
        }

        /// <summary>
        /// Adjusted price
        /// </summary>
        public decimal AdjustedPrice
        {
            get
            {
                return this.productAdjustedPrice;
            }
        }

        /// <summary>
        /// Total
        /// </summary>
        public decimal Total
        {
            get
            {
                return this.productTotal;
            }
        }
    }
}
