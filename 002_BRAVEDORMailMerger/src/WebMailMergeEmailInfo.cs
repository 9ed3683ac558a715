/*
 * Holds the e-mail settings for one merge and sends one merged message per contact. The
 * constructor reads the subject, the client attachment paths and an Account node from the e-mail
 * XML, and LoadAccount copies the sender and SMTP settings into fields. SendMail reads those
 * fields for each contact. It builds an HTML alternate view in which relative image sources under
 * the temp folder become linked resources, adds the attachments and sends the message over SMTP.
 * When a history object is given, it also writes the message as an .eml file to the temp folder
 * and records it. GetSMTPExceptionMessage turns common SMTP failures into a readable message.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using Bravedor.Framework.MailMerge;
using System.Text.RegularExpressions;
using System.IO;
using System.Net.Mail;
using System.Net;
using System.Windows.Forms;
using System.Threading;
using Bravedor.Security.Cryptography;



namespace BRAVEDORMailMerger
{
    /// <summary>
    /// Email information for Mail Merge
    /// </summary>
    internal class WebMailMergeEmailInfo : WebMailMergeInfo, IEmailMailMergeInfo
    {
        /// <summary>
        /// Sender and SMTP account settings filled only by LoadAccount; any whose XML node is
        /// missing keep their default (null, false or 0).
        /// </summary>
        private string subject;
        private string email;
        private string realName;
        private string organization;
        private string replyAddress;
        private string server;
        private bool authenticate;
        private string accountName;
        private string password;
        private int port;
        private bool useSSL;
        /// <summary>
        /// Stays null unless the XML has at least one Attachment node or SetAttachments gets a
        /// non-null array; SendMail skips attachments when it is null or empty.
        /// </summary>
        private List<string> attachments;

        /// <summary>
        /// Key and IV strings passed with the stored SMTP password to security.Decrypt when
        /// authentication is on.
        /// </summary>
        private const string hexKey = "YOUR_HEX_KEY";
        private const string hexIV = "YOUR_HEX_IV";

        /// <summary>
        /// The base class keeps the output type, contacts and template; this constructor only reads
        /// the e-mail specific nodes.
        /// </summary>
        internal WebMailMergeEmailInfo(OutputType outType, ContactDataList contactList, string templateName, XmlNode emailNode) : base(outType, contactList, templateName)
        {
            // A null node leaves every e-mail field unset, so Subject returns null and no
            // attachments or account are loaded.
            if (emailNode != null)
            {
                XmlNode node = emailNode.SelectSingleNode("Subject");
                if (node != null) 
                {
                    subject = node.InnerText;
                }

                // Attachment paths are read from the ClientAttachments/Attachment elements, in
                // document order.
                XmlNodeList attachNodes = emailNode.SelectNodes("ClientAttachments/Attachment");
                // The list is created once any Attachment node exists, even if every node is
                // empty, so it can end up empty but not null.
                if(attachNodes != null && attachNodes.Count > 0)
                {
                    attachments = new List<string>();
                    foreach(XmlNode n in attachNodes)
                    {
                        if(n.InnerText.Length > 0)
                        {
                            attachments.Add(n.InnerText);
                        }
                    }
                }

                // Account settings are optional; without this node the sender address stays null.
                XmlNode accountNode = emailNode.SelectSingleNode("Account");
                if (accountNode != null)
                {
                    LoadAccount(accountNode);
                }
            }
        }

        /// <summary>
        /// Replaces the whole attachment list with a copy of the array; a null argument keeps the
        /// current list.
        /// </summary>
        public void SetAttachments(string[] newAttachments)
        {
            if(newAttachments != null)
            {
                attachments = new List<string>(newAttachments);
            }
        }

        /// <summary>
        /// Email subject
        /// </summary>
        public string Subject
        {
            get
            {
                return this.subject;
            }
        }

        /// <summary>
        /// Validation type
        /// </summary>
        public MailMergeValidationType ValidationType
        {
            // Always HtmlBody, matching the HTML alternate view that SendMail builds.
            get
            {
                return MailMergeValidationType.HtmlBody;
            }
        }

        /// <summary>
        /// Email field list
        /// </summary>
        /// <param name="ui"></param>
        /// <returns></returns>
        public string[] EmailFieldNameList(IMailMergeUI ui)
        {
            // Both field lists are always empty arrays, whatever UI is passed.
            return new string[] { };
        }

        /// <summary>
        /// Validation field list
        /// </summary>
        /// <param name="ui"></param>
        /// <returns></returns>
        public string[] ValidationFieldList(IMailMergeUI ui)
        {
            return new string[] { };
        }


        /// <summary>
        /// Each child element is optional and read independently; a missing one leaves its field as
        /// it was.
        /// </summary>
        private void LoadAccount(XmlNode accountNode)
        {
            XmlNode node = accountNode.SelectSingleNode("EmailAddress");
            if (node != null)
            {
                this.email = node.InnerText;
            }
            node = accountNode.SelectSingleNode("RealName");
            if (node != null)
            {
                this.realName = node.InnerText;
            }
            node = accountNode.SelectSingleNode("Organization");
            if (node != null)
            {
                this.organization = node.InnerText;
            }
            node = accountNode.SelectSingleNode("ReplyAddress");
            if (node != null)
            {
                this.replyAddress = node.InnerText;
            }
            node = accountNode.SelectSingleNode("SMTPServer");
            if (node != null)
            {
                this.server = node.InnerText;
            }
            node = accountNode.SelectSingleNode("AuthenticateSMTP");
            // TryParse writes false when the text is not "true" or "false" (case ignored), so bad
            // text turns authentication or SSL off.
            if (node != null)
            {
                bool.TryParse(node.InnerText, out this.authenticate);
            }
            node = accountNode.SelectSingleNode("AccountName");
            if (node != null)
            {
                this.accountName = node.InnerText;
            }
            node = accountNode.SelectSingleNode("SMTPPassword");
            if (node != null)
            {
                this.password = node.InnerText;
            }
            node = accountNode.SelectSingleNode("UseSSL");
            if (node != null)
            {
                bool.TryParse(node.InnerText, out this.useSSL);
            }
            node = accountNode.SelectSingleNode("Port");
            if(node != null)
            {
                // Non-numeric text sets the port to 0, the same as a missing node.
                int.TryParse(node.InnerText, out this.port);
            }
        }


        /// <summary>
        /// Called once per contact through the UI's SendEmail and CreateEmailDraft. A failure while
        /// setting the sender, From or To address is logged, shown in a dialog and rethrown. The
        /// outermost catch then logs its message and ends the send for that contact.
        /// </summary>
        internal void SendMail(IMergeContact contact, string messageText, HistoryInfo history)
        {
            MailMergeApp.LogThis("SEND_EMAIL_BEGIN");
            ContactData c = contact as ContactData;

            // Nothing is sent, and no history is written, when the account address or the
            // contact's address is empty.
            if (this.email.Length > 0 && c.EmailAddress.Length > 0)
            {
                try
                {
                    MailMessage message = new MailMessage();
                    // Sender and From get the same address and display name.
                    try
                    {
                        message.Sender = new MailAddress(this.email, realName);
                    }
                    catch (Exception ex)
                    {
                        Bravedor.Shared.Diagnostics.ErrorLog.WriteError(Bravedor.Shared.Diagnostics.ErrorLog.EMAIL_EVENT, ex.Message);

                        string name = "{Empty String}";
                        if (string.IsNullOrEmpty(realName).Equals(false))
                        {
                            name = realName;
                        }

                        Bravedor.Shared.Diagnostics.ErrorLog.WriteError(Bravedor.Shared.Diagnostics.ErrorLog.EMAIL_EVENT, string.Format("Errror creating From address {0}, {1}", this.email, name));
                        Bravedor.Shared.Diagnostics.ErrorLog.WriteError(Bravedor.Shared.Diagnostics.ErrorLog.EMAIL_EVENT, ex.ToString());
                        MessageBox.Show(string.Format("Error Setting Message.Sender  From Email - {1}, From Full Name {2}. Error = {0}", ex.ToString(), this.email, name));
                        // Rethrowing skips the rest of the method; the outermost catch only logs
                        // the message, so the caller never sees the error.
                        throw;
                    }
                    try
                    {
                        message.From = new MailAddress(this.email, realName);
                    }
                    catch (Exception ex)
                    {
                        Bravedor.Shared.Diagnostics.ErrorLog.WriteError(Bravedor.Shared.Diagnostics.ErrorLog.EMAIL_EVENT, ex.Message);

                        string name = "{Empty String}";
                        if (string.IsNullOrEmpty(realName).Equals(false))
                        {
                            name = realName;
                        }

                        Bravedor.Shared.Diagnostics.ErrorLog.WriteError(Bravedor.Shared.Diagnostics.ErrorLog.EMAIL_EVENT, string.Format("Errror creating From address {0}, {1}", this.email, name));
                        Bravedor.Shared.Diagnostics.ErrorLog.WriteError(Bravedor.Shared.Diagnostics.ErrorLog.EMAIL_EVENT, ex.ToString());
                        MessageBox.Show(string.Format("Error Setting Message.To.  From Email - {1}, From Full Name {2}. Error = {0}", ex.ToString(), this.email, name));
                        throw;
                    }
                    // A bad reply address is logged and shown, but sending goes on without a
                    // Reply-To.
                    try
                    {
                        if (string.IsNullOrEmpty(this.replyAddress).Equals(false))
                        {
                            message.ReplyToList.Add(new MailAddress(this.replyAddress));
                        }
                    }
                    catch (Exception ex)
                    {
                        Bravedor.Shared.Diagnostics.ErrorLog.WriteError(Bravedor.Shared.Diagnostics.ErrorLog.EMAIL_EVENT, ex.Message);
                        Bravedor.Shared.Diagnostics.ErrorLog.WriteError(Bravedor.Shared.Diagnostics.ErrorLog.EMAIL_EVENT, ex.ToString());
                        MessageBox.Show(string.Format("Error Setting ReplyTo.  Replay Address - {0}, Error - {1}",  this.replyAddress, ex.ToString()));
                    }
                    // May be null when the XML had no Subject node.
                    message.Subject = this.subject;

                    try
                    {
                        MailAddress address = null;
                        // The display name is added only when the contact has a non-empty full
                        // name.
                        if (string.IsNullOrEmpty(c.FullName).Equals(true))
                        {
                            address = new MailAddress(c.EmailAddress);
                        }
                        else
                        {
                            address = new MailAddress(c.EmailAddress, c.FullName);
                        }
                        message.To.Add(address);
                    }
                    catch (Exception ex)
                    {
                        Bravedor.Shared.Diagnostics.ErrorLog.WriteError(Bravedor.Shared.Diagnostics.ErrorLog.EMAIL_EVENT, ex.Message);

                        string name = "{Empty String}";
                        if (string.IsNullOrEmpty(c.FullName).Equals(false))
                        {
                            name = c.FullName;
                        }

                        Bravedor.Shared.Diagnostics.ErrorLog.WriteError(Bravedor.Shared.Diagnostics.ErrorLog.EMAIL_EVENT, string.Format("Errror creating to address {0}, {1}", c.EmailAddress, name));
                        Bravedor.Shared.Diagnostics.ErrorLog.WriteError(Bravedor.Shared.Diagnostics.ErrorLog.EMAIL_EVENT, ex.ToString());
                        MessageBox.Show(string.Format("Error Setting Message.To.  Contact Email - {1}, Contact Full Name {2}. Error = {0}", ex.ToString(), c.EmailAddress, name));
                        throw;
                    }


                    
                    // Assigned in both the try and the catch, so the view added below is never
                    // null.
                    AlternateView alternate = null;
                    try
                    {
                        Dictionary<string, string> imgReplace = new Dictionary<string, string>();
                        List<LinkedResource> resources = new List<LinkedResource>();
                        // Joining lines with spaces lets the regex, whose '.' does not match a
                        // newline, catch img tags that were split across lines.
                        string[] lines = messageText.Split(new string[] { Environment.NewLine }, StringSplitOptions.None);
                        messageText = string.Join(" ", lines);
                        // Group 2 is the src value. For example, with src="img/logo.png", group 2
                        // is img/logo.png.
                        Regex rx = new Regex("(<img.*? src=\")(.*?)(\".*?>)");
                        // The full temp path keeps its trailing separator, so it works both as the
                        // prefix for relative sources and as the bound checked below.
                        string tempRoot = Path.GetFullPath(Path.GetTempPath());
                        foreach(Match m in rx.Matches(messageText))
                        {
                            string path = m.Groups[2].Value;
                            // a web address or an absolute path stays as it is
                            if (path.IndexOf(':') >= 0 || Path.IsPathRooted(path))
                            {
                                continue;
                            }
                            // Relative sources resolve under the temp folder. For example,
                            // img/logo.png becomes <temp>\img/logo.png made absolute, while
                            // ../x.png resolves outside the folder and is rejected next.
                            string imagePath = Path.GetFullPath(tempRoot + path);
                            // A source that climbs out of the temp folder is left alone. A
                            // repeated source is also skipped, so each file gets a single linked
                            // resource.
                            if (!imagePath.StartsWith(tempRoot, StringComparison.OrdinalIgnoreCase) || imgReplace.ContainsKey(path))
                            {
                                continue;
                            }
                            // Opening a missing or unreadable file throws here, which sends
                            // control to the catch below.
                            LinkedResource resource = new LinkedResource(imagePath);
                            // A new GUID per image gives each resource a Content-ID that is unique
                            // within the message.
                            resource.ContentId = Guid.NewGuid().ToString();
                            resources.Add(resource);

                            // The src text will point to the attached resource through the cid:
                            // scheme.
                            imgReplace.Add(path, "cid:" + resource.ContentId);
                        }

                        // String.Replace changes every occurrence of the source text anywhere in
                        // the body, not only inside the img tag.
                        foreach(var pair in imgReplace)
                        {
                            messageText = messageText.Replace(pair.Key, pair.Value);
                        }

                        // A null content encoding lets the library choose it for the HTML text.
                        alternate = AlternateView.CreateAlternateViewFromString(messageText, null, "text/html");

                        foreach(var resource in resources)
                        {
                            alternate.LinkedResources.Add(resource);
                        }
                    }
                    catch (Exception)
                    {
                        // the body goes without its linked images
                        alternate = AlternateView.CreateAlternateViewFromString(messageText, null, "text/html");
                    }

                    message.AlternateViews.Add(alternate);
                    message.IsBodyHtml = true;
                    // mono sends a lone alternate view as the body, without its linked images (and outside the MIME parts)
                    message.Body = string.Empty;

                    // A file that cannot be attached is logged and skipped; the other attachments
                    // are still added.
                    if (this.attachments != null && this.attachments.Count > 0)
                    {
                        foreach (var fileName in this.attachments)
                        {
                            try
                            {
                                Attachment attachment = new Attachment(fileName);
                                message.Attachments.Add(attachment);
                            }
                            catch (Exception ex)
                            {
                                Bravedor.Shared.Diagnostics.ErrorLog.WriteError(Bravedor.Shared.Diagnostics.ErrorLog.EMAIL_EVENT, ex.Message);
                            }
                        }
                    }

                    string logMessage = string.Empty;
                    try 
                    {
                        // The same client object is later switched to pickup-directory delivery to
                        // write the history copy.
                        SmtpClient client = new SmtpClient();
                        client.Host = this.server;
                        client.Port = port;
                        client.EnableSsl = useSSL;
                        // The stored password is decrypted only when authentication is on. Double
                        // quotes are then removed from the result before it is used as the
                        // credential.
                        if (authenticate==true)
                        {
                            string cipher = string.Empty;
                            Security security = null;
                            DebugHelper.InitDebugSession(out security);
                            cipher = security.Decrypt(password, hexKey, hexIV);
                            cipher = cipher.Replace("\"", "");
                            client.Credentials = new NetworkCredential(this.accountName, cipher);
                        }

                        client.DeliveryMethod = SmtpDeliveryMethod.Network;

                        logMessage = string.Format("Host = {0} Port = {1} EnableSSL = {2}", this.server, this.port, this.useSSL.ToString());

                        try
                        {
                            // With no recipient the network send is skipped, but the history copy
                            // below is still written.
                            if (message.To.Count > 0)
                            {
                                client.Send(message);
                            }
                        }
                        catch (Exception x)
                        {
                            // A send failure is logged and shown, then execution continues, so
                            // history is still recorded for this contact.
                            MailMergeApp.LogThis(string.Format("SMTP_Send_Failed_{0}", x.ToString()));
                            MessageBox.Show(x.Message, "SMTP Send Failed Again But We Will Carry On");
                        }

                        //we need to a EML file to attach to the history
                        if(history != null)
                        {
                            MailMergeApp.LogThis("SendMail_HistoryToBeRecorded");
                            try
                            {
                                // Pickup-directory delivery writes the message as a file instead
                                // of connecting. SSL is turned off here because SmtpClient does
                                // not allow SSL with that delivery method.
                                client.EnableSsl = false;
                                client.DeliveryMethod = SmtpDeliveryMethod.SpecifiedPickupDirectory;
                                client.PickupDirectoryLocation = Path.GetTempPath();
                                client.Send(message);

                                Thread.Sleep(2);
                                // The newest .eml file in the temp folder by last write time is
                                // taken as the file just written. Another .eml written there at
                                // the same moment could be picked instead.
                                string fileName = new DirectoryInfo(client.PickupDirectoryLocation).GetFiles("*.eml").OrderByDescending(f => f.LastWriteTime).First().FullName;

                                // AttachDocument picks an Email history entry with the .eml file
                                // attached. Otherwise a Call entry is written with no attachment
                                // and the body as details.
                                if (history.AttachDocument)
                                {
                                    MailMergeApp.LogThis("SendMail_History_AttachmentDocument");
                                    history.CreateHistory(contact, fileName, messageText, SystemHistoryType.Email);
                                }
                                else
                                {
                                    MailMergeApp.LogThis("SendMail_History_NoAttachmentDocument");
                                    history.CreateHistory(contact, "", messageText, SystemHistoryType.Call);
                                }
                            }
                            catch (Exception es)
                            {
                                // A failure to write or find the .eml file is logged only; the
                                // e-mail has already been handled.
                                MailMergeApp.LogThis(string.Format("SendMail_FailedCreatingEML_For_History{0}", es.Message));
                            }
                        }
                        // Skipped when an exception reaches the catches below.
                        client.Dispose();
                    }
                    catch (SmtpFailedRecipientsException sfrException)
                    {
                        // SmtpFailedRecipientsException derives from SmtpException, so its catch
                        // must come first; here it is only logged.
                        MailMergeApp.LogThis(string.Format("SendMail_Failed_{0}", sfrException.Message));
                        MailMergeApp.LogThis(string.Format("SendMail_Failed_{0}", sfrException.ToString()));
                        MailMergeApp.LogThis(string.Format("SendMail_Failed_{0}", logMessage));
                    }
                    catch (SmtpException smException)
                    {
                        // The wrapped ApplicationException thrown next is caught by the outermost
                        // catch, which logs only its message.
                        string msg = GetSMTPExceptionMessage(smException, this.server, this.port);
                        MailMergeApp.LogThis(string.Format("SendMail_Failed_{0}", msg));
                        MailMergeApp.LogThis(string.Format("SendMail_Failed_{0}", smException.ToString()));
                        throw new ApplicationException(msg, smException);
                    }
                    catch (Exception ex)
                    {
                        MailMergeApp.LogThis(string.Format("SendMail_Failed_{0}", ex.Message));
                        MailMergeApp.LogThis(string.Format("SendMail_Failed_{0}", ex.ToString()));
                    }
                    // Not reached when one of the address steps rethrows.
                    message.Dispose();
                }
                catch (Exception ex)
                {
                    MailMergeApp.LogThis(string.Format("SendMail_Exception_{0}", ex.Message));
                }

            }
        }
        /// <summary>
        /// Checks the inner exception first. ConnectFailure and NameResolutionFailure from a
        /// WebException map to resource messages formatted with server and port. Any other inner
        /// exception falls through to the exception's own message.
        /// </summary>
        public static string GetSMTPExceptionMessage(SmtpException e, string server, int port)
        {
            if (e.InnerException != null)
            {
                Bravedor.Shared.Diagnostics.ErrorLog.WriteError( Bravedor.Shared.Diagnostics.ErrorLog.EMAIL_EVENT, e.InnerException.ToString());
                WebException webEx = e.InnerException as WebException;
                if (webEx != null)
                {
                    if (webEx.Status == WebExceptionStatus.ConnectFailure)
                    {
                        return string.Format(Strings.SmtpConnectFailureMessage, server, port);
                    }

                    if (webEx.Status == WebExceptionStatus.NameResolutionFailure)
                    {
                        return string.Format(Strings.SmtpNameResolutionFailureMessage, server, port);
                    }
                }
            }
            else if (e.StatusCode == SmtpStatusCode.MustIssueStartTlsFirst) //error 530
            {
                // Status 530 is only checked when there is no inner exception.
                return string.Format(Strings.SmtpMustIssueStartTlsFirstMessage, server, port);
            }
            // Used whenever no specific message applies.
            return e.Message;
        }
    }
}
