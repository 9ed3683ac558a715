using System;
using System.IO;
using System.Xml;
using Bravedor.Outlook.Service.Interfaces;
using Bravedor.Outlook.Service.Shared;
using Microsoft.Win32;
using Xunit;

namespace Bravedor.Tests.Outlook
{
    /// <summary>
    /// The Outlook add-in framework's stored options, texts, message reading and history XML.
    /// </summary>
    public class FrameworkTests
    {
        private static readonly string MessageFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "..", "data", "history-message.eml");

        [Fact]
        public void HistoryOptionsReadBackWhatWasWrittenAndFallBackWhenAbsent()
        {
            string key = @"Software\Bravedor\FrameworkTests\" + Guid.NewGuid().ToString("N");
            ConfigurationService config = new OptionsConfiguration(key);

            Assert.Equal(HistoryFormatOptions.SubjectAndMessage, config.FormatSendOption);
            Assert.Equal(RecordHistoryOption.RecordToRecipients, config.DefaultSendRecordHistoryOption);
            Assert.False(config.HistorySendPrivateOption);
            Assert.False(config.HistoryAttachPrivateOption);

            config.FormatSendOption = HistoryFormatOptions.IncludeAttachments;
            config.DefaultSendRecordHistoryOption = RecordHistoryOption.SelectContacts;
            config.HistorySendPrivateOption = true;

            ConfigurationService reread = new OptionsConfiguration(key);
            Assert.Equal(HistoryFormatOptions.IncludeAttachments, reread.FormatSendOption);
            Assert.Equal(RecordHistoryOption.SelectContacts, reread.DefaultSendRecordHistoryOption);
            Assert.True(reread.HistorySendPrivateOption);
            Assert.True(reread.HistoryAttachPrivateOption);
            using (RegistryKey stored = Registry.CurrentUser.OpenSubKey(key))
            {
                Assert.Equal("IncludeAttachments", stored.GetValue("HistoryFormatOption"));
                Assert.Equal("SelectContacts", stored.GetValue("DefaultRecordHistoryType"));
            }
        }

        [Fact]
        public void GetValueMapsEachRecordHistoryOptionTextBack()
        {
            foreach (RecordHistoryOption option in Enum.GetValues(typeof(RecordHistoryOption)))
            {
                string text = Localization.GetText(option);

                Assert.NotEqual(option.ToString(), text);
                Assert.Equal(option, (RecordHistoryOption)Localization.GetValue(typeof(RecordHistoryOption), text));
            }
        }

        [Fact]
        public void PopulateMessageInfoReadsHeadersAndRecipients()
        {
            EmailMessageInfo info = new EmailMessageInfo();

            EmailMessageInfo.PopulateMessageInfo(MessageFile, info, null);

            Assert.Equal("Quarterly figures", info.Subject);
            Assert.Equal(new DateTimeOffset(2026, 12, 1, 10, 30, 0, TimeSpan.Zero).LocalDateTime, info.MessageDeliveryTime);
            Assert.StartsWith("Hello Bob,", info.Body);
            Assert.Equal(new[] { new RecipientInfo("ann@example.com", "Ann Smith") }, info.From);
            Assert.Equal(2, info.To.Count);
            Assert.Contains(new RecipientInfo("BOB@example.com", "Bob Jones"), info.To);
            Assert.Contains(new RecipientInfo("carol@example.com", "carol@example.com"), info.To);
            Assert.Equal(new[] { new RecipientInfo("dave@example.com", "Dave Brown") }, info.Cc);
            Assert.Equal("eve@example.com", Assert.Single(info.Bcc).EmailAddress);
        }

        [Fact]
        public void CreateHistoryXMLFileWritesTheContactsDatabaseAndMessage()
        {
            EmailMessageInfo message = new EmailMessageInfo();
            EmailMessageInfo.PopulateMessageInfo(MessageFile, message, null);
            Guid first = Guid.NewGuid(), second = Guid.NewGuid();
            string historyFile = Path.GetTempFileName();
            IHistoryXMLWriterService writer = new HistoryXMLReaderWriterService(null);

            writer.CreateHistoryXMLFile(historyFile, MessageFile, OutlookHistoryType.OutlookHistory,
                HistoryFormatOptions.SubjectAndMessage, true, false, false, false, false,
                QuickAttachContactType.NoneSelected, false, new IContact[] { new Contact(first), new Contact(second) },
                new SalesDatabase(), message);

            XmlDocument doc = new XmlDocument();
            doc.Load(historyFile);
            File.Delete(historyFile);
            XmlElement history = doc.DocumentElement;
            Assert.Equal("true", history.GetAttribute("private"));
            Assert.Equal("SubjectAndMessage", history.GetAttribute("format"));
            XmlNodeList contacts = history.SelectNodes("contacts/contact/@id");
            Assert.Equal(2, contacts.Count);
            Assert.Equal(first, new Guid(contacts[0].Value));
            Assert.Equal(second, new Guid(contacts[1].Value));
            XmlElement database = (XmlElement)history.SelectSingleNode("database");
            Assert.Equal("dbhost", database.GetAttribute("host"));
            Assert.Equal("Sales", database.GetAttribute("name"));
            Assert.Equal("jo", database.GetAttribute("user"));
            Assert.Equal("Quarterly figures", history.SelectSingleNode("message/subject").InnerText);
            Assert.StartsWith("Hello Bob,", history.SelectSingleNode("message/body").InnerText);
            Assert.Equal("bob@example.com", history.SelectSingleNode("message/to/@address").Value);
        }

        private class OptionsConfiguration : ConfigurationService
        {
            private string key;

            public OptionsConfiguration(string key) : base(null)
            {
                this.key = key;
            }

            protected override string RegistryKey
            {
                get { return key; }
            }

            public override IDatabaseInfo Database { get; set; }
        }

        private class Contact : IContact
        {
            public Contact(Guid id)
            {
                ID = id;
            }

            public Guid ID { get; private set; }
        }

        private class SalesDatabase : IDatabaseInfo
        {
            public string Host { get { return "dbhost"; } }
            public string Database { get { return "Sales"; } }
            public string UserName { get { return "jo"; } }
            public string Password { get { return "secret"; } }
            public bool DefaultDatabase { get { return true; } }
            public string PadFile { get { return "sales.pad"; } }
        }
    }
}
