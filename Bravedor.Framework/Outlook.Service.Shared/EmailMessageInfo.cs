using System;
using System.Collections.Generic;
using System.ComponentModel;
using Bravedor.Outlook.Service.Interfaces;
using MimeKit;

namespace Bravedor.Outlook.Service.Shared
{
    /// <summary>
    /// The headers and body of a saved e-mail message (a MIME file).
    /// </summary>
    public class EmailMessageInfo : IEmailMessageInfo
    {
        private List<RecipientInfo> from = new List<RecipientInfo>();
        private List<RecipientInfo> to = new List<RecipientInfo>();
        private List<RecipientInfo> cc = new List<RecipientInfo>();
        private List<RecipientInfo> bcc = new List<RecipientInfo>();
        private List<string> messageAddresses = new List<string>();

        private delegate void PopulateMessageInfoDelegate(string fileName, EmailMessageInfo info, ISynchronizeInvoke synchronizingObject);

        /// <summary>
        /// Fills info from the message file: subject, date, text body and the From, To, Cc and
        /// Bcc mailboxes (a mailbox without a name is named by its address). The file is read on
        /// the synchronizing object's thread when one is given and the caller is on another.
        /// </summary>
        public static void PopulateMessageInfo(string fileName, EmailMessageInfo info, ISynchronizeInvoke synchronizingObject)
        {
            if (synchronizingObject != null && synchronizingObject.InvokeRequired)
            {
                synchronizingObject.Invoke(new PopulateMessageInfoDelegate(PopulateMessageInfo), new object[] { fileName, info, null });
                return;
            }

            MimeMessage message = MimeMessage.Load(fileName);
            info.Subject = message.Subject;
            info.MessageDeliveryTime = message.Date.LocalDateTime;
            info.Body = message.TextBody != null ? message.TextBody : message.HtmlBody;
            AddRecipients(message.From, info.From);
            AddRecipients(message.To, info.To);
            AddRecipients(message.Cc, info.Cc);
            AddRecipients(message.Bcc, info.Bcc);
        }

        private static void AddRecipients(InternetAddressList addresses, List<RecipientInfo> recipients)
        {
            foreach (MailboxAddress mailbox in addresses.Mailboxes)
            {
                string name = string.IsNullOrEmpty(mailbox.Name) ? mailbox.Address : mailbox.Name;
                recipients.Add(new RecipientInfo(mailbox.Address, name));
            }
        }

        #region IEmailMessageInfo Members

        public string Subject { get; set; }
        public DateTime MessageDeliveryTime { get; set; }
        public string Body { get; set; }

        public List<RecipientInfo> From
        {
            get { return from; }
        }

        public List<RecipientInfo> To
        {
            get { return to; }
        }

        public List<RecipientInfo> Cc
        {
            get { return cc; }
        }

        public List<string> MessageAddresses
        {
            get { return messageAddresses; }
        }

        #endregion

        /// <summary>
        /// The Bcc recipients.
        /// </summary>
        public List<RecipientInfo> Bcc
        {
            get { return bcc; }
        }
    }
}
