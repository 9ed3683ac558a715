using Bravedor.Framework.MailMerge;

namespace BRAVEDORMailMerger
{
    /// <summary>
    /// Print Information
    /// </summary>
    internal class WebMailMergePrintInfo : WebMailMergeInfo, IPrinterMailMergeInfo
    {
        /// <summary>
        /// Both flags are fixed at construction and only read afterwards.
        /// </summary>
        private bool recordPrintHistory;
        private bool attachDocument;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="outType"></param>
        /// <param name="contactList"></param>
        /// <param name="templateName"></param>
        /// <param name="recHistory"></param>
        /// <param name="attach"></param>
        public WebMailMergePrintInfo(OutputType outType, ContactDataList contactList, string templateName, bool recHistory, bool attach)
            : base(outType, contactList, templateName)
        {
            this.recordPrintHistory = recHistory;
            this.attachDocument = attach;
        }

        /// <summary>
        /// Regarding
        /// </summary>
        public string Regarding
        {
            get
            {
                // This is always an empty string, so printed output carries no regarding text.
                return "";
            }
        }

        /// <summary>
        /// Attach document to the contacts
        /// </summary>
        public bool AttachDocumentToContact
        {
            get
            {
                return this.attachDocument;
            }
        }

        /// <summary>
        /// To record history or not
        /// </summary>
        public bool RecordHistory
        {
            get
            {
                return this.recordPrintHistory;
            }
        }
    }
}
