using Bravedor.Framework.MailMerge;
using Bravedor.Shared.Utilities;
using System;


namespace BRAVEDORMailMerger
{
    /// <summary>
    /// Mail merge user interface
    /// </summary>
    internal class WebMailMergeUI : IMailMergeUI
    {
        /// <summary>
        /// SendEmail and CreateEmailDraft both need app.info to be a WebMailMergeEmailInfo. Both
        /// send at once, so a draft is sent rather than saved.
        /// </summary>
        private MailMergeApp app;
        /// <summary>
        /// The user may cancel unless this is turned off.
        /// </summary>
        private bool allowCancel = true;
        private bool cancel;
        private int total;
        private int current;
        private string displayKey;
        private string curFormat;
        /// <summary>
        /// The constructor replaces this starting value with the installed Word version.
        /// </summary>
        private OfficeVersion version = OfficeVersion.Version12;
        private HistoryInfo history;

        public WebMailMergeUI(MailMergeApp application, HistoryInfo historyInfo)
        {
            this.app = application;
            this.history = historyInfo;
            version = OfficeUtilities.WordInstalled;
        }



        public bool Cancelled
        {
            get
            {
                return this.cancel;
            }
            set
            {
                this.cancel = value;
            }
        }

        /// <summary>
        /// Total records
        /// </summary>
        public int TotalRecords
        {
            get
            {
                return this.total;
            }
            set
            {
                this.total = value;
            }
        }

        /// <summary>
        /// Current record
        /// </summary>
        public int CurrentRecord
        {
            get
            {
                return this.current;
            }
            set
            {
                this.current = value;
            }
        }

        /// <summary>
        /// Display string key
        /// </summary>
        public string DisplayStringKey
        {
            get
            {
                return this.displayKey;
            }
            set
            {
                this.displayKey = value;
            }
        }

        /// <summary>
        /// Office version
        /// </summary>
        public OfficeVersion MSOfficeVersion
        {
            get
            {
                return this.version;
            }
            set
            {
                this.version = value;
            }
        }

        /// <summary>
        /// Allow user cancel
        /// </summary>
        public bool AllowUserCancel
        {
            get
            {
                return this.allowCancel;
            }
            set
            {
                this.allowCancel = value;
            }
        }

        /// <summary>
        /// Currency number format
        /// </summary>
        public string CurrencyNumberFormat
        {
            get
            {
                return this.curFormat;
            }
            set
            {
                this.curFormat = value;
            }
        }

        /// <summary>
        /// Get localized string
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        public string GetLocalizedString(string key)
        {
            // Always returns an empty string, whatever the key.
            return "";
        }

        /// <summary>
        /// Set status
        /// </summary>
        public void SetStatus()
        {
            // Sends the current key and counters to the app, so set them before calling this.
            app.SetStatus(DisplayStringKey, CurrentRecord, TotalRecords);
        }

        /// <summary>
        /// Show exception message
        /// </summary>
        /// <param name="e"></param>
        public void ShowExceptionMessage(Exception e)
        {
            // Only the message is shown, without the stack trace.
            System.Windows.Forms.MessageBox.Show(e.Message, Strings.BRAVEDOR_Title);
        }

        /// <summary>
        /// Create history
        /// </summary>
        /// <param name="contact"></param>
        /// <param name="regarding"></param>
        /// <param name="details"></param>
        /// <param name="type"></param>
        public void CreateHistory(IMergeContact contact, string regarding, string details, SystemHistoryType type)
        {
            // None of the history overloads does anything without history info, and each one
            // ignores the regarding argument.
            if(history != null)
            {
                history.CreateHistory(contact, "", details, type);
            }
        }

        /// <summary>
        /// Create history
        /// </summary>
        /// <param name="contact"></param>
        /// <param name="regarding"></param>
        /// <param name="type"></param>
        public void CreateHistory(IMergeContact contact, string regarding, SystemHistoryType type)
        {
            if (history != null)
            {
                // This records the entry with an empty attachment and empty details.
                history.CreateHistory(contact, "", "", type);
            }
        }

        /// <summary>
        /// Create history
        /// </summary>
        /// <param name="contact"></param>
        /// <param name="regarding"></param>
        /// <param name="attachmentName"></param>
        /// <param name="details"></param>
        /// <param name="type"></param>
        public void CreateHistory(IMergeContact contact, string regarding, string attachmentName, string details, SystemHistoryType type)
        {
            if(history != null)
            {
                // The attachment name passes through, while regarding is dropped.
                history.CreateHistory(contact, attachmentName, details, type);
            }
        }

        /// <summary>
        /// Send fax
        /// </summary>
        /// <param name="contact"></param>
        /// <param name="mergeInfo"></param>
        /// <param name="mergeDocument"></param>
        public void SendFax(IMergeContact contact, IFaxMailMergeInfo mergeInfo, object mergeDocument)
        {

        }

        /// <summary>
        /// Send email
        /// </summary>
        /// <param name="contact"></param>
        /// <param name="messageBody"></param>
        public void SendEmail(IMergeContact contact, string messageBody)
        {
            ((WebMailMergeEmailInfo)app.info).SendMail(contact, messageBody, history);
        }

        /// <summary>
        /// Create email draft
        /// </summary>
        /// <param name="contact"></param>
        /// <param name="fields"></param>
        /// <param name="messageBody"></param>
        public void CreateEmailDraft(IMergeContact contact, string[] fields, string messageBody)
        {
            ((WebMailMergeEmailInfo)app.info).SendMail(contact, messageBody, history);
        }

        /// <summary>
        /// This does nothing when the last email has been sent.
        /// </summary>
        public void LastEmailSent()
        {

        }
    }
}
