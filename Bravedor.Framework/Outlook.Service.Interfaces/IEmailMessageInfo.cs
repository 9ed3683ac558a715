using System;
using System.Collections.Generic;
using Bravedor.Outlook.Service.Shared;

namespace Bravedor.Outlook.Service.Interfaces
{
    /// <summary>
    /// The headers and body of an e-mail message.
    /// </summary>
    public interface IEmailMessageInfo
    {
        /// <summary>
        /// The message subject.
        /// </summary>
        string Subject { get; set; }

        /// <summary>
        /// When the message was sent or delivered.
        /// </summary>
        DateTime MessageDeliveryTime { get; set; }

        /// <summary>
        /// The message body as text.
        /// </summary>
        string Body { get; set; }

        /// <summary>
        /// The senders.
        /// </summary>
        List<RecipientInfo> From { get; }

        /// <summary>
        /// The To recipients.
        /// </summary>
        List<RecipientInfo> To { get; }

        /// <summary>
        /// The Cc recipients.
        /// </summary>
        List<RecipientInfo> Cc { get; }

        /// <summary>
        /// The recipients' e-mail addresses that history is recorded to.
        /// </summary>
        List<string> MessageAddresses { get; }
    }
}
