using System;
using System.IO;
using System.Net;
using System.Net.Mail;
using System.Text.RegularExpressions;
using System.Xml;
using Bravedor.Framework.MailMerge;
using BRAVEDORMailMerger;
using Bravedor.Tests.Outlook;
using Xunit;

namespace Bravedor.Tests.MailMerger
{
    /// <summary>
    /// The rules the mail merger's jobs rest on: reading the AMM file, leaving out contacts without an address,
    /// the e-mail body's images and the SMTP error messages.
    /// </summary>
    [Collection("Web provider")]
    public class MailMergerRuleTests
    {
        private const string Contacts = "<Contacts><Contact Id=\"a\"><Field Name=\"TBL_CONTACT.EMAIL\">a@example.com</Field>" +
            "<Field Name=\"TBL_CONTACT.FULLNAME\">Ann</Field></Contact><Contact Id=\"b\"><Field Name=\"TBL_CONTACT.FULLNAME\">Bob</Field></Contact></Contacts>";

        [Fact]
        public void AmmFileIsMissingCorruptUnsupportedOrRead()
        {
            Assert.Equal(AMMFileState.Missing, new AMMFile(Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".amm")).State);
            Assert.Equal(AMMFileState.Corrupt, Read("<AMM Version=\"1\"><Output>Save</Output>").State);
            Assert.Equal(AMMFileState.Corrupt, Read("<Merge Version=\"1\"><Output>Save</Output></Merge>").State);
            Assert.Equal(AMMFileState.Corrupt, Read("<AMM Version=\"1\"><Output>Fax</Output></AMM>").State);
            Assert.Equal(AMMFileState.UnsupportedVersion, Read("<AMM Version=\"2\"><Output>Save</Output></AMM>").State);

            AMMFile file = Read("<AMM Version=\"1\"><Output>printer</Output><Template>t.doc</Template><QuoteNumber>Q1</QuoteNumber>" +
                "<Fields><Field Name=\"P\" DisplayName=\"Photo\" Type=\"Image\" /><Field Name=\"N\" Precision=\"2\" /></Fields>" +
                "<Products><Product Name=\"Beans\" Quantity=\"1.5\" Total=\"3\" /></Products>" +
                "<History><AttachDocument>true</AttachDocument><Database>Sales</Database></History></AMM>");
            Assert.Equal(AMMFileState.Valid, file.State);
            Assert.Equal(AMMOutputType.Printer, file.Output);
            Assert.Equal(FieldDataType.Image, file.Fields["P"].BRAVEDORFieldType);
            Assert.Equal("N", file.Fields["N"].DisplayName);
            Assert.Equal(2, file.Fields["N"].DecimalPrecision);
            Assert.Equal(1.5m, file.Products[0].Quantity);
            Assert.True(file.History.AttachDocument);
            Assert.Null(file.attachments);
        }

        [Fact]
        public void ContactsWithoutAddressAreLeftOutOfEmailMergesOnly()
        {
            AMMFile email = Read("<AMM Version=\"1\"><Output>Email</Output>" + Contacts + "</AMM>");
            AMMFile save = Read("<AMM Version=\"1\"><Output>Save</Output>" + Contacts + "</AMM>");

            Assert.Equal(1, email.Contacts.Count);
            Assert.True(email.Contacts.HadInvalidContacts);
            Assert.Equal(2, save.Contacts.Count);
            Assert.False(save.Contacts.HadInvalidContacts);
        }

        [Fact]
        public void EmailBodyLinksImagesInTheTempFolderOnly()
        {
            WebProvider.Reset("Sales");
            string folder = Guid.NewGuid().ToString("N") + "_files";
            Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), folder));
            File.WriteAllBytes(Path.Combine(Path.GetTempPath(), folder, "a.png"), new byte[] { 137, 80, 78, 71 });
            using (SmtpSink smtp = new SmtpSink())
            {
                XmlDocument doc = new XmlDocument();
                doc.LoadXml("<Email><Subject>S</Subject><Account><EmailAddress>me@example.com</EmailAddress><SMTPServer>127.0.0.1</SMTPServer>" +
                    "<Port>" + smtp.Port + "</Port></Account></Email>");
                ContactDataList contacts = Read("<AMM Version=\"1\"><Output>Email</Output>" + Contacts + "</AMM>").Contacts;
                WebMailMergeEmailInfo info = new WebMailMergeEmailInfo(OutputType.Email, contacts, "t.doc", doc.DocumentElement);

                info.SendMail(contacts[0], "<p><img src=\"" + folder + "/a.png\">\r\n<img src=\"../../etc/b.png\"></p>", null);

                string mail = smtp.Mails[0].Replace("=\n", string.Empty).Replace("=3D", "=");
                Assert.Contains("<img src=\"cid:", mail);
                Assert.Contains("<img src=\"../../etc/b.png\">", mail);
                Assert.Single(Regex.Matches(mail, "content-id:", RegexOptions.IgnoreCase));
            }
            Directory.Delete(Path.Combine(Path.GetTempPath(), folder), true);
        }

        [Fact]
        public void SmtpErrorsGiveTheirMessages()
        {
            Assert.Equal(string.Format(Strings.SmtpConnectFailureMessage, "mail", 25), WebMailMergeEmailInfo.GetSMTPExceptionMessage(
                new SmtpException("x", new WebException("y", WebExceptionStatus.ConnectFailure)), "mail", 25));
            Assert.Equal(string.Format(Strings.SmtpNameResolutionFailureMessage, "mail", 25), WebMailMergeEmailInfo.GetSMTPExceptionMessage(
                new SmtpException("x", new WebException("y", WebExceptionStatus.NameResolutionFailure)), "mail", 25));
            Assert.Equal(string.Format(Strings.SmtpMustIssueStartTlsFirstMessage, "mail", 25), WebMailMergeEmailInfo.GetSMTPExceptionMessage(
                new SmtpException(SmtpStatusCode.MustIssueStartTlsFirst), "mail", 25));
            Assert.Equal("other", WebMailMergeEmailInfo.GetSMTPExceptionMessage(
                new SmtpException("other", new WebException("y", WebExceptionStatus.Timeout)), "mail", 25));
        }

        private static AMMFile Read(string xml)
        {
            string path = Path.GetTempFileName();
            File.WriteAllText(path, xml);
            AMMFile file = new AMMFile(path);
            File.Delete(path);
            return file;
        }
    }
}
