/*
 * Sends a message's history data to a web history service and turns the service's reply into a
 * result or an exception. The history file text, the subject, and optionally the body and the
 * joined recipient addresses are encrypted before sending. With one format option the message file
 * also goes as an encrypted DIME attachment. Header data are read through the ISynchronizeInvoke
 * service from the provider given to the constructor. Stored credentials are looked up first in
 * the configured database, then in the address books. The two public contact-picking entry points
 * write a history XML into a temp file and pass it to Record, which deletes the data and message
 * files once the data file is found.
 */
using System;
using System.Collections.Generic;
using System.Resources;
using System.Text;
using System.IO;
using System.ComponentModel;
using System.Windows.Forms;
using Bravedor.Outlook.Service.Interfaces;
using Bravedor.Outlook.Service.Shared;
using System.Net;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using Microsoft.Web.Services2.Dime;
using Bravedor.Security.Cryptography;
using Bravedor.Outlook.Service.Web.OutlookHistoryService;
using Bravedor.Shared.Localization;

namespace Bravedor.Outlook.Service.Web
{
    using Security = Bravedor.Security.Cryptography.Security;

    /// <summary>
	/// Summary description for WebHistoryRecorder.
	/// </summary>
    public class WebHistoryRecorder : IRecordToDatabaseService, IDisposable
	{
        /// <summary>
        /// Created by DebugHelper.InitDebugSession in the constructor and used by Record and
        /// ReadHistoryXml to encrypt text; GetDBInfoStringEncrypted and ReadMessage each set up
        /// their own helper instead.
        /// </summary>
        private Security sec;
        /// <summary>
        /// Every service lookup in this class goes through this provider, so a null provider makes
        /// each of those calls throw NullReferenceException.
        /// </summary>
        private IServiceProvider Services = null;

        internal WebHistoryRecorder(IServiceProvider services)
        {
            DebugHelper.InitDebugSession(out sec);
            Services = services;

            // ServicePointManager is static, so from construction on, every HTTPS connection in
            // the process, not only this service's, is checked by the method below.
            ServicePointManager.ServerCertificateValidationCallback = RemoteCertificateValidationCallback;
        }

        /// <summary>
        /// Validates the backend server certificate for web 'https' connections.
        /// </summary>
        private bool RemoteCertificateValidationCallback(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors)
        {
            // A certificate is accepted only when no name mismatch, missing certificate or chain
            // error was reported.
            return sslPolicyErrors == SslPolicyErrors.None;
        }

        /// <summary>
        /// Looked up again on each get; if no ISynchronizeInvoke is registered, the cast yields
        /// null and the Invoke call in Record throws.
        /// </summary>
        private ISynchronizeInvoke SynchronizingObject
        {
            get
            {
                return (ISynchronizeInvoke)Services.GetService(typeof(ISynchronizeInvoke));
            }
        }

		#region IRecordToDatabase Members

		/// <exception cref="Bravedor.Outlook.Service.Shared.HistoryException"></exception>
		/// <exception cref="Bravedor.Outlook.Service.Shared.NoContactsFoundException"></exception>
		/// <exception cref="Bravedor.Outlook.Service.Shared.AddressBookEntryNotFoundException"></exception>
        public string Record(IEmailHistoryInfo historyInfo)
		{
			// Stays empty when the service answers with an empty string; otherwise it ends up
			// holding the GUID text the service returned.
			string ret=String.Empty;
			// When the data file is missing, the FileNotFoundException below is thrown, and the
			// message file is not deleted because the finally block belongs to this branch only.
			if (File.Exists(historyInfo.DataFileName))
			{
				try
				{
					// Returns the encrypted file text, or an empty string for an empty file; that
					// case goes to the exception in the else branch, and the finally block still
					// deletes both files.
					string historyfile=ReadHistoryXml(historyInfo.DataFileName);
                    if (historyfile.Length > 0)
                    {
                        APFWHistoryService SfOLService = new APFWHistoryService();

                        // The cast throws InvalidCastException for any other database info kind;
                        // SetUrl builds the endpoint address from the stored URL.
                        SetUrl(SfOLService, ((WebDatabaseInfo)historyInfo.DatabaseInformation).Url);

                        IEmailMessageInfo emailInfo = historyInfo.MessageInfo;
                        // A new info object is stored on historyInfo itself, so the header data
                        // filled in below are visible through historyInfo.MessageInfo, which the
                        // later steps read.
                        if (emailInfo == null)
                        {
                            historyInfo.MessageInfo = new EmailMessageInfo();
                            emailInfo = historyInfo.MessageInfo;
                        }
                        try
                        {
                            // Invoke runs the header reader on the synchronizing object's thread
                            // and blocks until it finishes; it fills emailInfo, the same object as
                            // historyInfo.MessageInfo, with subject, time, body, recipients and
                            // the address list.
                            SynchronizingObject.Invoke(new GetEmailMessageHeaderDataDelegate(GetEmailMessageHeaderData), new object[] { historyInfo.MessageFileLocation, emailInfo });
                        }
                        catch (Exception e)
                        {
                            throw e;
                        }                        

                        DimeAttachment dimeAttachment = null;
                        HistoryFormatOptions opt = historyInfo.HistoryFormatOptions;

                        // The message file is attached only with BodyBeforeMessage; ReadMessage
                        // returns null on any failure, and then the request goes without an
                        // attachment.
                        if (opt.Equals(HistoryFormatOptions.BodyBeforeMessage))
                        {
                            dimeAttachment = ReadMessage(historyInfo.MessageFileLocation);
                        }
                        if (dimeAttachment != null)
                        {
                            // Clearing first leaves exactly this one attachment on the request
                            // context.
                            SfOLService.RequestSoapContext.Attachments.Clear();
                            SfOLService.RequestSoapContext.Attachments.Add(dimeAttachment);
                        }

                        StringBuilder sb = new StringBuilder();
                        string tempSubj = null;
                        string tempBody = null;
                        string tempAddresses = null;
                        bool doit = historyInfo.RecordToEmailAddresses;
                        // Addresses are joined with '|', so "a@x" and "b@y" become "a@x|b@y"
                        // before encryption; an empty list encrypts an empty string, and with the
                        // flag off tempAddresses stays null.
                        if (doit.Equals(true))
                        {
                            bool first = true;
                            foreach(string email in historyInfo.MessageInfo.MessageAddresses)
                            {
                                if (first.Equals(false))
                                    sb.Append("|");
                                sb.Append(email);
                                first = false;
                            }

                            tempAddresses = sec.EncryptToString(sb.ToString());
                        }

                        opt = historyInfo.HistoryFormatOptions;                        
                        // The body text goes only with BodyOnly; with BodyBeforeMessage the
                        // message file travels as the attachment instead, and with other options
                        // no body is sent.
                        doit = opt.Equals(HistoryFormatOptions.BodyOnly);
                        if (doit.Equals(true) && historyInfo.MessageInfo.Body != null)
                        {
                            tempBody = sec.EncryptToString(historyInfo.MessageInfo.Body);
                        }
                        // A null subject is sent as null rather than as an encrypted empty string.
                        if (historyInfo.MessageInfo.Subject != null)
                        {
                            tempSubj = sec.EncryptToString(historyInfo.MessageInfo.Subject);
                        }                        
                        // A null result means no credentials string is sent, and it also decides
                        // which exception an invalid-logon reply becomes below.
                        IDatabaseInfo dbInfo = GetDBInfoForHistory(historyInfo.DatabaseInformation);
                        // From, To and Cc are copied in order into the service's recipient type;
                        // Bcc addresses are not sent as recipients and reach the service only
                        // through the joined address list.
                        List<OutlookRecipient> from = new List<OutlookRecipient>();
                        foreach (RecipientInfo rInfo in historyInfo.MessageInfo.From)
                        {
                            OutlookRecipient r = new OutlookRecipient();
                            r.EmailAddress = rInfo.EmailAddress;
                            r.Name = rInfo.DisplayName;
                            from.Add(r);
                        }
                        List<OutlookRecipient> to = new List<OutlookRecipient>();
                        foreach (RecipientInfo rInfo in historyInfo.MessageInfo.To)
                        {
                            OutlookRecipient r = new OutlookRecipient();
                            r.EmailAddress = rInfo.EmailAddress;
                            r.Name = rInfo.DisplayName;
                            to.Add(r);
                        }
                        List<OutlookRecipient> cc = new List<OutlookRecipient>();
                        foreach (RecipientInfo rInfo in historyInfo.MessageInfo.Cc)
                        {
                            OutlookRecipient r = new OutlookRecipient();
                            r.EmailAddress = rInfo.EmailAddress;
                            r.Name = rInfo.DisplayName;
                            cc.Add(r);
                        }
                        // An empty reply or a GUID counts as success; any other text is read as an
                        // error type name or message.
                        ret =
                            SfOLService.ProcessOutlookHistory(
                                historyfile,
                                tempAddresses,
                                historyInfo.MessageInfo.MessageDeliveryTime,
                                tempSubj, 
                                tempBody, 
                                dbInfo == null ? null : GetDBInfoStringEncrypted(dbInfo),
                                from.ToArray(),
                                to.ToArray(),
                                cc.ToArray());

                        doit = ret.Equals(String.Empty);
                        if (doit.Equals(false))
                        {
                            // On an invalid-logon reply, a missing stored database entry becomes
                            // AddressBookEntryNotFoundException carrying the history's database
                            // info; otherwise the reply text is wrapped in HistoryException.
                            if (ret == "Bravedor.Framework.InvalidLogonException")
                            {
                                if (dbInfo == null)
                                {
                                    throw new AddressBookEntryNotFoundException(historyInfo.DatabaseInformation);
                                }
                                else
                                {
                                    throw new HistoryException(ret);
                                }
                            }
                            else if (ret.Equals("Bravedor.Outlook.Service.Shared.NoContactsFoundException", StringComparison.InvariantCultureIgnoreCase))
                            {
                                // This reply name is compared case-insensitively, unlike the
                                // invalid-logon name above.
                                throw new NoContactsFoundException(String.Format(Localization.GetText("ContactNotFoundException")));
                            }
                            else
                            {
                                try
                                {
                                    // Any other reply must parse as a GUID: a reply in GUID form
                                    // is returned as ret, while a reply such as "Timeout" fails to
                                    // parse and is thrown as a HistoryException with that text.
                                    Guid id = new Guid(ret);
                                }
                                catch
                                {
                                    throw new HistoryException(ret);
                                }
                            }
                        }
                    }
                    else
                    {
                        // Reached when the history data file exists but is empty; the message text
                        // comes from the assembly's own string resources.
                        throw new ZeroLengthEncrypedFileStringException(String.Format(new BravedorResourceManager("Bravedor.Outlook.Service.Web.strings", typeof(WebHistoryRecorder).Module.Assembly).GetString("ReadHistoryXmlError"), historyInfo.DataFileName));
                    }
				}
				catch(Exception)
				{
					// A bare throw keeps the original stack trace; the finally block runs before
					// the exception reaches the caller.
					throw;
				}
				finally
				{
                    // Both files are removed on success and failure alike, so a caller cannot
                    // retry with the same files; AttachToSelectedContacts relies on this to clean
                    // up its temp file.
                    if (File.Exists(historyInfo.DataFileName))
                        File.Delete(historyInfo.DataFileName);
                    if (File.Exists(historyInfo.MessageFileLocation))
                        File.Delete(historyInfo.MessageFileLocation);
				}
			}
			else
			{
				// Raised before any service call; nothing is deleted on this path.
				throw new FileNotFoundException(String.Format(Localization.GetText("FileNotFoundException"), historyInfo.DataFileName), historyInfo.DataFileName);
			}
            return ret;
		}
        /// <summary>
        /// Prefers the configured primary database if it matches the history's entry on Url and
        /// UserName exactly and on Host and Database ignoring case; otherwise returns the first
        /// matching address book entry, or null when none matches or any step throws.
        /// </summary>
        private IDatabaseInfo GetDBInfoForHistory(IDatabaseInfo historyDBInfo)
        {
            try
            {
            IDatabaseInfo primaryDBInfo = ((IConfigurationService)Services.GetService(typeof(IConfigurationService))).Database;

                WebDatabaseInfo info = primaryDBInfo as WebDatabaseInfo;
                WebDatabaseInfo hInfo = historyDBInfo as WebDatabaseInfo;
                // When the primary database is not web-based, info is already null and the
                // comparison is skipped, going straight to the address book search.
                if (info != null &&
                    (!hInfo.Url.Equals(info.Url) ||
                       !hInfo.Host.ToLower().Equals(info.Host.ToLower()) ||
                       !hInfo.Database.ToLower().Equals(info.Database.ToLower()) ||
                       !hInfo.UserName.Equals(info.UserName)))
                    info = null;

                if (info == null)
                {
                    IOutlookAddressBookService addressSvc = (IOutlookAddressBookService)Services.GetService(typeof(IOutlookAddressBookService));
                    // The foreach casts each entry to WebDatabaseInfo, so a non-web address book
                    // entry throws, which the catch below turns into a null result.
                    foreach (WebDatabaseInfo dbInfo in addressSvc.AddressBooks)
                    {
                        if (hInfo.Url.Equals(dbInfo.Url) &&
                            hInfo.Host.ToLower().Equals(dbInfo.Host.ToLower()) &&
                            hInfo.Database.ToLower().Equals(dbInfo.Database.ToLower()) &&
                            hInfo.UserName.Equals(dbInfo.UserName))
                        {
                            info = dbInfo;
                            break;
                        }
                    }
                }
                return info;
            }
            catch (System.Exception)
            {
            }
            return null;
        }

        /// <summary>
        /// Joins Host, Database, UserName, Password and DefaultDatabase.ToString() with '|' in that
        /// order, for example "srv|sales|ann|pw|" followed by the last value, and encrypts the
        /// result with a freshly created helper.
        /// </summary>
        private string GetDBInfoStringEncrypted(IDatabaseInfo databaseInfo)
        {
            Security sec;
            DebugHelper.InitDebugSession(out sec);
            string format = "{0}|{1}|{2}|{3}|{4}";
            object[] args = {databaseInfo.Host,
									databaseInfo.Database,
									databaseInfo.UserName,
									databaseInfo.Password,
									databaseInfo.DefaultDatabase.ToString()
            };
            format = string.Format(format, args);
            return sec.EncryptToString(format);
        }

		#endregion // IRecordToDatabase Members

		#region IDisposable Members

		/// <summary>
		/// Dispose of the object.  Do we care about an explicit destructor?
		/// 
		/// Nope
		/// </summary>
		public void Dispose()
		{}

		#endregion // IDispose Members

        private void SetUrl(APFWHistoryService service, string url)
        {
            if (url.EndsWith("/"))
                url = url.Substring(0, url.Length - 1);
            if (url.StartsWith("http").Equals(false))
                url = "http://" + url;
            service.Url = url + "/APFWOutlookSrvc/APFWHistoryService.asmx";
        }

		/// <summary>
		/// Returns the whole file encrypted, or an empty string unencrypted for an empty file so
		/// Record can detect that case by length.
		/// </summary>
		private string ReadHistoryXml(string filename)
		{
			string ret = "";
			
			// File.OpenText reads the file as UTF-8 text.
			StreamReader sr=File.OpenText(filename);
			string data=sr.ReadToEnd();
			sr.Close();

            if (data.Length > 0)
            {
                ret = sec.EncryptToString(data);
            }
			return ret;
		}

        /// <summary>
        /// Reads the raw message bytes, encrypts them with a fresh helper, and wraps them in a
        /// MemoryStream as an octet-stream attachment; a null, empty or missing file name, or any
        /// exception, gives null.
        /// </summary>
        private DimeAttachment ReadMessage(string filename)
        {
            DimeAttachment ret = null;

            if (filename != null &&
                filename.Length > 0 &&
                File.Exists(filename))
            {                
                FileStream fs = null;
                try
                {
                    fs = new FileStream(filename, FileMode.Open, FileAccess.Read);

                    Security securityHelper;
                    DebugHelper.InitDebugSession(out securityHelper);

                    byte[] ba = new byte[fs.Length];
                    fs.Read(ba, 0, ba.Length);

                    MemoryStream ms = new MemoryStream(securityHelper.Encrypt(ba));

                    // Closing again in the finally block is harmless, since a FileStream may be
                    // closed more than once.
                    fs.Close();

                    ret = new DimeAttachment("application/octet-stream", TypeFormat.MediaType, ms);
                }
                catch (Exception)
                {
                    // If we wind up here we should just allow it to continue processing and we'll use the default meta data.
                }
                finally
                {
                    // Closed on failure too, so the message file can be deleted after the send.
                    if (fs != null)
                        fs.Close();
                }
            }

            return ret;
        }

        /// <summary>
        /// Matches GetEmailMessageHeaderData so Record can pass it to ISynchronizeInvoke.Invoke.
        /// </summary>
        private delegate void GetEmailMessageHeaderDataDelegate(string fileName, IEmailMessageInfo emailData);
        /// <summary>
        /// Parses the message file into a fresh info object, overwrites subject, delivery time and
        /// body on emailData, and merges recipients into its existing lists. From, To and Cc
        /// entries are added when Contains finds no equal RecipientInfo, so duplicate detection
        /// depends on that type's equality. New To and Cc entries are also appended to
        /// MessageAddresses without checking it, while Bcc addresses go only to MessageAddresses
        /// and are skipped when that exact string is already there.
        /// </summary>
        private void GetEmailMessageHeaderData(string fileName, IEmailMessageInfo emailData)
        {
            bool test = File.Exists(fileName);
			if (test.Equals(false))
				throw new FileNotFoundException(String.Format(Shared.Localization.GetText("FileNotFoundExceptionMessageText"), fileName), fileName);

			EmailMessageInfo info = new EmailMessageInfo();
			// The same synchronizing object is handed on to the parser.
			EmailMessageInfo.PopulateMessageInfo(fileName, info, (ISynchronizeInvoke)Services.GetService(typeof(ISynchronizeInvoke)));

			emailData.Subject = info.Subject;
			emailData.MessageDeliveryTime = info.MessageDeliveryTime;
			emailData.Body = info.Body;
            foreach (RecipientInfo recipInfo in info.From)
            {
                RecipientInfo infoRecip = new RecipientInfo(recipInfo.EmailAddress, recipInfo.DisplayName);
                if (!emailData.From.Contains(infoRecip))
                {
                    emailData.From.Add(infoRecip);
                }
            }
            foreach (RecipientInfo recipInfo in info.To)
            {
                RecipientInfo infoRecip = new RecipientInfo(recipInfo.EmailAddress, recipInfo.DisplayName);
                if (!emailData.To.Contains(infoRecip))
                {
                    emailData.MessageAddresses.Add(recipInfo.EmailAddress);
                    emailData.To.Add(infoRecip);
                }
            }
            foreach (RecipientInfo recipInfo in info.Cc)
            {
                RecipientInfo infoRecip = new RecipientInfo(recipInfo.EmailAddress, recipInfo.DisplayName);
                if (!emailData.Cc.Contains(infoRecip))
                {
                    emailData.MessageAddresses.Add(recipInfo.EmailAddress);
                    emailData.Cc.Add(infoRecip);
                }
            }
            foreach (RecipientInfo recipInfo in info.Bcc)
            {
                if (!emailData.MessageAddresses.Contains(recipInfo.EmailAddress))
                {
                    emailData.MessageAddresses.Add(recipInfo.EmailAddress);
                }
            }
        }

        /// <summary>
        /// Shows the contact picker, seeded with the first sender, then writes a history XML for
        /// the chosen contacts and records it. It returns the service answer, or null when nothing
        /// is chosen or any step fails. A failure is shown to the user in a message box.
        /// </summary>
        private string AttachToSelectedContacts(IWin32Window parent, IEmailHistoryInfo historyInfo, bool startWithNewContact)
        {
            // GetTempFileName creates an empty file on disk right away; Record deletes it after a
            // send, and it is deleted below when nothing is sent.
            string tempHistoryFileName = Path.GetTempFileName();
            try
            {
                OutlookContact[] outlookContacts = null;

                // The picker is seeded only when a first sender exists; otherwise outlookContacts
                // stays null.
                if (historyInfo.MessageInfo.From.Count > 0 && historyInfo.MessageInfo.From[0] != null)
                {
                    outlookContacts = new OutlookContact[1];
                    outlookContacts[0] = new OutlookContact();

                    outlookContacts[0].Name = historyInfo.MessageInfo.From[0].DisplayName;
                    outlookContacts[0].EmailAddress = historyInfo.MessageInfo.From[0].EmailAddress;
                }

                WebServiceHelper helper = new WebServiceHelper(Services);
                IConfigurationService configurationService = (IConfigurationService)Services.GetService(typeof(IConfigurationService));
                IHistoryXMLWriterService historyService = (IHistoryXMLWriterService)Services.GetService(typeof(IHistoryXMLWriterService));

                // Passed by ref, so the picker may change the target database; the values read
                // back from dbItem are where the history is recorded.
                WebABDatabaseItem dbItem = new WebABDatabaseItem(historyInfo.DatabaseInformation.PadFile,
                                                                 historyInfo.DatabaseInformation.UserName,
                                                                 historyInfo.DatabaseInformation.Password,
                                                                 historyInfo.DatabaseInformation.DefaultDatabase,
                                                                 0,
                                                                 historyInfo.DatabaseInformation.Host,
                                                                 historyInfo.DatabaseInformation.Database,
                                                                 ((WebDatabaseInfo)historyInfo.DatabaseInformation).Url,
                                                                 ((WebDatabaseInfo)historyInfo.DatabaseInformation).VirtualFolderName
                                                                 );             
                // Also passed by ref; the user's private choice from the picker flows into both
                // the XML file and the new history info.
                bool historyPrivateOption = configurationService.HistoryAttachPrivateOption;
                OutlookContact[] contacts = helper.GetContacts(parent, 
                    (WebDatabaseInfo)historyInfo.DatabaseInformation,
                    outlookContacts, 
                    startWithNewContact, 
                    ref dbItem, 
                    ref historyPrivateOption);

                // When the picker returns null or no contacts, nothing is recorded and the finally
                // block deletes the empty temp file.
                if (contacts != null && contacts.Length > 0)
                {
                    try
                    {
                        WebDatabaseInfo info = new WebDatabaseInfo(dbItem.Host, dbItem.Database, dbItem.UserName, dbItem.Password, dbItem.DefaultDatabase, dbItem.URL, dbItem.VirutalName);

                        // The XML writer takes IContact values, so each picked ID is wrapped in a
                        // ContactHelper.
                        ContactHelper[] cont = new ContactHelper[contacts.Length];
                        for (int i = 0; i < contacts.Length; i++)
                        {
                            cont[i] = new ContactHelper(contacts[i].ID);
                        }

                        EmailMessageInfo msgInfo = new EmailMessageInfo();
                        // The message file is parsed again into a separate info object for the XML
                        // writer; historyInfo.MessageInfo is not touched by this call.
                        EmailMessageInfo.PopulateMessageInfo(historyInfo.MessageFileLocation, msgInfo, (ISynchronizeInvoke)Services.GetService(typeof(ISynchronizeInvoke)));

                        // Writes the history XML into the temp file that Record reads next as its
                        // data file.
                        historyService.CreateHistoryXMLFile(
                            tempHistoryFileName,
                            historyInfo.MessageFileLocation,
                            OutlookHistoryType.OutlookHistory,
                            historyInfo.HistoryFormatOptions,
                            historyPrivateOption,
                            false,
                            false,
                            false,
                            false,
                            QuickAttachContactType.NoneSelected,
                            false,
                            cont,
                            info,
                            msgInfo
                            );

                        // Address recording is turned off, so no joined address list is sent;
                        // MessageInfo is shared with the caller's object, so Record's header merge
                        // adds to the caller's lists.
                        EmailHistoryInfo histInfo = new EmailHistoryInfo();
                        for (int i = 0; i < contacts.Length; i++)
                        {
                            histInfo.Contacts.Add(contacts[i].ID);
                        }
                        histInfo.CreateMissingContacts = false;
                        histInfo.DatabaseInformation = info;
                        histInfo.DataFileName = tempHistoryFileName;
                        histInfo.ExcludeMyRecord_QuickAttach = false;
                        histInfo.ExcludeMyRecord_AutoAttach = false;
                        histInfo.HistoryFormatOptions = historyInfo.HistoryFormatOptions;
                        histInfo.HistoryInfo = new HistoryProcessInfo();
                        histInfo.HistoryPrivateOption = historyPrivateOption;
                        histInfo.HistoryType = OutlookHistoryType.OutlookHistory;
                        histInfo.MessageFileLocation = historyInfo.MessageFileLocation;
                        histInfo.MessageInfo = historyInfo.MessageInfo;
                        histInfo.QuickAttachContactType = QuickAttachContactType.NoneSelected;
                        histInfo.RecordToEmailAddresses = false;
                        histInfo.RecordToSenderAddress = false;

                        // Record outputs the huid or empty string.
                        return Record(histInfo);
                    }
                    catch (Exception e)
                    {
                        // Failures after contacts are chosen, including exceptions thrown by
                        // Record, are shown here and give null.
                        MessageBox.Show(e.Message);
                        return null;
                    }
                }
                else
                {
                    return null;
                }
            }
            catch (Exception e)
            {
                // Catches failures before the picker returns, such as a missing service or a
                // database info that is not web-based.
                MessageBox.Show(e.Message);
                return null;
            }
            finally
            {
                // Record deletes the temp file after a send; this removes it when Record was never
                // reached or did not get that far.
                if (File.Exists(tempHistoryFileName))
                    File.Delete(tempHistoryFileName);
            }
        }

        /// <summary>
        /// A minimal IContact that only carries the picked contact's ID for the XML writer.
        /// </summary>
        private class ContactHelper : IContact
        {
            private Guid id;

            internal ContactHelper(Guid id)
            {
                this.id = id;
            }

            public Guid ID
            {
                get
                {
                    return id;
                }
            }
        }        

        /// <summary>
        /// Opens the picker in its new-contact mode before recording.
        /// </summary>
        public string CreateNewContactRecord(IWin32Window parent, IEmailHistoryInfo historyInfo)
        {
            return AttachToSelectedContacts(parent, historyInfo, true);
        }

        /// <summary>
        /// Opens the picker to choose existing contacts before recording.
        /// </summary>
        public string SelectContactsRecord(IWin32Window parent, IEmailHistoryInfo historyInfo)
        {
            return AttachToSelectedContacts(parent, historyInfo, false);
        }
    }

    /// <summary>
    /// Thrown by Record when the history data file is empty, so no encrypted text can be sent.
    /// </summary>
    internal class ZeroLengthEncrypedFileStringException : System.ApplicationException
    {
        public ZeroLengthEncrypedFileStringException() { }
        public ZeroLengthEncrypedFileStringException(string message) : base(message) { }
    }
}
