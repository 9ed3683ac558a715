/*
 * Checks three rules of the mail merger. A malformed AMM file and one with an unknown version each
 * show one message, in order. An e-mail body gets its temp-folder images embedded, while other
 * image sources stay as written. SMTP failures turn into their own message strings. The AMM check
 * runs the app through MergerRun, which collects the text of every message box. The e-mail check
 * sends through WebMailMergeEmailInfo to an SmtpSink and reads back the raw messages the sink
 * kept. The SMTP check calls the static message mapper directly.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Mail;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Xml;
using Bravedor.Framework.MailMerge;
using BRAVEDORMailMerger;
using Bravedor.Tests.Outlook;
using Xunit;

namespace Bravedor.Tests.MailMerger
{
    /// <summary>
    /// The rules the mail merger's jobs rest on: a corrupt or unsupported AMM file, the e-mail body's images and the
    /// SMTP error messages.
    /// </summary>
    [Collection("Web provider")]
    public class MailMergerRuleTests
    {
        /// <summary>
        /// The first contact has an e-mail address and a full name; the second has only a name. The
        /// e-mail test sends to index 0.
        /// </summary>
        private const string Contacts = "<Contacts><Contact Id=\"a\"><Field Name=\"TBL_CONTACT.EMAIL\">a@example.com</Field>" +
            "<Field Name=\"TBL_CONTACT.FULLNAME\">Ann</Field></Contact><Contact Id=\"b\"><Field Name=\"TBL_CONTACT.FULLNAME\">Bob</Field></Contact></Contacts>";

        [Fact]
        public void CorruptAndUnsupportedFilesShowTheirMessagesAndEnd()
        {
            // MergerRun creates its own temp folder, makes it the current directory and deletes it
            // on dispose, so job.amm goes with it.
            using (MergerRun run = new MergerRun())
            {
                string amm = Path.Combine(run.Folder, "job.amm");
                // The root element is never closed, so the file is not well-formed XML and is
                // expected to give Strings.CorruptFile.
                File.WriteAllText(amm, "<AMM Version=\"1\"><Output>Save</Output>");
                run.Run(amm);
                // This file is well-formed but declares Version 2, so it is expected to give
                // Strings.UnsupportedVersion.
                File.WriteAllText(amm, "<AMM Version=\"2\"><Output>Save</Output></AMM>");
                run.Run(amm);

                // Both runs add to the same Messages list. The expected list has exactly one
                // message per file, corrupt first, so any extra message box would fail the check.
                Assert.Equal(new[] { Strings.CorruptFile, Strings.UnsupportedVersion }, run.Messages);
            }
        }

        [Fact]
        public void EmailBodyLinksImagesInTheTempFolderOnly()
        {
            // Tests in one xUnit collection never run in parallel, so this reset of shared
            // provider state cannot race the history tests.
            WebProvider.Reset("Sales");
            // The name is unique and ends in _files. The body refers to it by this relative name
            // under the temp path.
            string folder = Guid.NewGuid().ToString("N") + "_files";
            Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), folder));
            // Only a.png is written to the folder. gone.png, used in the second mail, never
            // exists.
            File.WriteAllBytes(Path.Combine(Path.GetTempPath(), folder, "a.png"), new byte[] { 137, 80, 78, 71 });
            // The listener is bound to port 0, so the OS picks a free port and Port reports it.
            using (SmtpSink smtp = new SmtpSink())
            {
                XmlDocument doc = new XmlDocument();
                doc.LoadXml("<Email><Subject>S</Subject><Account><EmailAddress>me@example.com</EmailAddress><SMTPServer>127.0.0.1</SMTPServer>" +
                    "<Port>" + smtp.Port + "</Port></Account></Email>");
                ContactDataList contacts = Read("<AMM Version=\"1\"><Output>Email</Output>" + Contacts + "</AMM>").Contacts;
                WebMailMergeEmailInfo info = new WebMailMergeEmailInfo(OutputType.Email, contacts, "t.doc", doc.DocumentElement);

                // The body has five img tags: the temp-folder image twice, a path climbing with
                // ../../, an http URL and a rooted path. Only the two temp-folder references are
                // expected to become cid: links.
                info.SendMail(contacts[0], "<p><img src=\"" + folder + "/a.png\">\r\n<img src=\"../../etc/b.png\"> <img src=\"" + folder +
                    "/a.png\"> <img src=\"http://example.com/logo.png\"> <img src=\"/srv/logo.png\"></p>", null);
                // The image here names a missing file. Task.Run with a 20 s Wait turns a hang into
                // a failed assertion instead of a stuck test.
                Assert.True(Task.Run(() => info.SendMail(contacts[0], "<p>Bye <img src=\"" + folder + "/gone.png\"></p>", null)).Wait(20000));

                // Undoes quoted-printable soft line breaks ('=' at line end) and the =3D escape of
                // '=', so the HTML can be searched as written.
                string mail = smtp.Mails[0].Replace("=\n", string.Empty).Replace("=3D", "=");
                Assert.Contains("<img src=\"cid:", mail);
                Assert.DoesNotContain(folder + "/a.png", mail);
                Assert.Contains("<img src=\"../../etc/b.png\">", mail);
                Assert.Contains("<img src=\"http://example.com/logo.png\"> <img src=\"/srv/logo.png\">", mail);
                // Exactly one Content-ID: the image referenced twice is embedded once, and no
                // other img gets a resource.
                Assert.Single(Regex.Matches(mail, "content-id:", RegexOptions.IgnoreCase));
                Assert.Contains("Bye", smtp.Mails[1]);
            }
            Directory.Delete(Path.Combine(Path.GetTempPath(), folder), true);
        }

        [Fact]
        public void SmtpErrorsGiveTheirMessages()
        {
            // An SmtpException wrapping a WebException is mapped by the inner Status. The strings
            // are formatted with host and port, for example "mail" and 25.
            Assert.Equal(string.Format(Strings.SmtpConnectFailureMessage, "mail", 25), WebMailMergeEmailInfo.GetSMTPExceptionMessage(
                new SmtpException("x", new WebException("y", WebExceptionStatus.ConnectFailure)), "mail", 25));
            Assert.Equal(string.Format(Strings.SmtpNameResolutionFailureMessage, "mail", 25), WebMailMergeEmailInfo.GetSMTPExceptionMessage(
                new SmtpException("x", new WebException("y", WebExceptionStatus.NameResolutionFailure)), "mail", 25));
            // When there is no inner WebException, the SMTP status code MustIssueStartTlsFirst
            // picks its own message.
            Assert.Equal(string.Format(Strings.SmtpMustIssueStartTlsFirstMessage, "mail", 25), WebMailMergeEmailInfo.GetSMTPExceptionMessage(
                new SmtpException(SmtpStatusCode.MustIssueStartTlsFirst), "mail", 25));
            // A status with no message of its own, here Timeout, falls back to the SmtpException's
            // own Message, "other".
            Assert.Equal("other", WebMailMergeEmailInfo.GetSMTPExceptionMessage(
                new SmtpException("other", new WebException("y", WebExceptionStatus.Timeout)), "mail", 25));
        }

        /// <summary>
        /// Writes the XML to a temp file, loads it and deletes the file at once. Callers use the
        /// returned AMMFile only after the file is gone.
        /// </summary>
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
