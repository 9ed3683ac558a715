using System;
using System.Text;
using System.Xml;
using Bravedor.Outlook.Service.Interfaces;

namespace Bravedor.Outlook.Service.Shared
{
    /// <summary>
    /// Writes the history XML file (the data file) that WebHistoryRecorder.Record encrypts and
    /// sends to the history service as the first argument of ProcessOutlookHistory. Shape (UTF-8):
    /// <code>
    /// &lt;history type="OutlookHistory"              OutlookHistoryType name
    ///          format="SubjectAndMessage"           HistoryFormatOptions name
    ///          private="true"                       xs:boolean: make the history private
    ///          excludeMyRecordQuickAttach="false"   xs:boolean
    ///          excludeMyRecordAutoAttach="false"    xs:boolean
    ///          recordToEmailAddresses="false"       xs:boolean: also record to the contacts of the addresses
    ///          recordToSenderAddress="false"        xs:boolean
    ///          quickAttachContactType="NoneSelected"
    ///          createMissingContacts="false"&gt;     xs:boolean
    ///   &lt;database host="..." name="..." user="..." default="true"/&gt;   no password: that goes apart, encrypted
    ///   &lt;message delivered="2026-12-01T10:30:00+00:00"&gt;            xs:dateTime
    ///     &lt;subject&gt;...&lt;/subject&gt;
    ///     &lt;body&gt;...&lt;/body&gt;                  absent when format is SubjectOnly
    ///     &lt;from address="..." name="..."/&gt;     one per sender; likewise &lt;to .../&gt; and &lt;cc .../&gt;
    ///   &lt;/message&gt;
    ///   &lt;contacts&gt;
    ///     &lt;contact id="0f8fad5b-d9cb-469f-a165-70867728950e"/&gt;   one per chosen contact (Guid "D" form)
    ///   &lt;/contacts&gt;
    /// &lt;/history&gt;
    /// </code>
    /// </summary>
    public class HistoryXMLReaderWriterService : IHistoryXMLWriterService, IHistoryXMLReaderService
    {
        private IServiceProvider serviceProvider;

        public HistoryXMLReaderWriterService(IServiceProvider services)
        {
            serviceProvider = services;
        }

        #region IHistoryXMLWriterService Members

        /// <summary>
        /// Writes the history of the message to historyFileName, replacing the file.
        /// </summary>
        public void CreateHistoryXMLFile(string historyFileName, string messageFileLocation, OutlookHistoryType historyType,
            HistoryFormatOptions formatOptions, bool historyPrivate, bool excludeMyRecordQuickAttach,
            bool excludeMyRecordAutoAttach, bool recordToEmailAddresses, bool recordToSenderAddress,
            QuickAttachContactType quickAttachContactType, bool createMissingContacts, IContact[] contacts,
            IDatabaseInfo databaseInfo, IEmailMessageInfo messageInfo)
        {
            XmlWriterSettings settings = new XmlWriterSettings();
            settings.Encoding = new UTF8Encoding(false);
            settings.Indent = true;
            using (XmlWriter writer = XmlWriter.Create(historyFileName, settings))
            {
                writer.WriteStartElement("history");
                writer.WriteAttributeString("type", historyType.ToString());
                writer.WriteAttributeString("format", formatOptions.ToString());
                writer.WriteAttributeString("private", XmlConvert.ToString(historyPrivate));
                writer.WriteAttributeString("excludeMyRecordQuickAttach", XmlConvert.ToString(excludeMyRecordQuickAttach));
                writer.WriteAttributeString("excludeMyRecordAutoAttach", XmlConvert.ToString(excludeMyRecordAutoAttach));
                writer.WriteAttributeString("recordToEmailAddresses", XmlConvert.ToString(recordToEmailAddresses));
                writer.WriteAttributeString("recordToSenderAddress", XmlConvert.ToString(recordToSenderAddress));
                writer.WriteAttributeString("quickAttachContactType", quickAttachContactType.ToString());
                writer.WriteAttributeString("createMissingContacts", XmlConvert.ToString(createMissingContacts));

                writer.WriteStartElement("database");
                writer.WriteAttributeString("host", databaseInfo.Host);
                writer.WriteAttributeString("name", databaseInfo.Database);
                writer.WriteAttributeString("user", databaseInfo.UserName);
                writer.WriteAttributeString("default", XmlConvert.ToString(databaseInfo.DefaultDatabase));
                writer.WriteEndElement();

                writer.WriteStartElement("message");
                writer.WriteAttributeString("delivered", XmlConvert.ToString(messageInfo.MessageDeliveryTime, XmlDateTimeSerializationMode.Local));
                writer.WriteElementString("subject", messageInfo.Subject);
                if (!formatOptions.Equals(HistoryFormatOptions.SubjectOnly) && messageInfo.Body != null)
                {
                    writer.WriteElementString("body", messageInfo.Body);
                }
                WriteRecipients(writer, "from", messageInfo.From);
                WriteRecipients(writer, "to", messageInfo.To);
                WriteRecipients(writer, "cc", messageInfo.Cc);
                writer.WriteEndElement();

                writer.WriteStartElement("contacts");
                foreach (IContact contact in contacts)
                {
                    writer.WriteStartElement("contact");
                    writer.WriteAttributeString("id", contact.ID.ToString());
                    writer.WriteEndElement();
                }
                writer.WriteEndElement();

                writer.WriteEndElement();
            }
        }

        #endregion

        private static void WriteRecipients(XmlWriter writer, string elementName, System.Collections.Generic.List<RecipientInfo> recipients)
        {
            foreach (RecipientInfo recipient in recipients)
            {
                writer.WriteStartElement(elementName);
                writer.WriteAttributeString("address", recipient.EmailAddress);
                writer.WriteAttributeString("name", recipient.DisplayName);
                writer.WriteEndElement();
            }
        }
    }
}
