// OutlookHost does the Outlook add-in's part for the web history service provider, and no more.
// It needs the address books in the registry (HKCU\Software\Bravedor\APFWOutlookAddressBooks) and the
// history service running at the address books' Url. Run it with mono:
//
//   mono OutlookHost.exe options
//       shows the options page in a window; OK saves what was changed.
//   mono OutlookHost.exe record MESSAGE.eml
//       queues a copy of the saved message with its history data file (written from the message, to be
//       recorded to the recipients' contacts) and records it; prints the service's answer, or the message
//       the error rules give and whether the queue would retry.
//   mono OutlookHost.exe select MESSAGE.eml
//       opens the contact picker for a copy of the message and records it to the contacts chosen.
//   mono OutlookHost.exe newcontact MESSAGE.eml
//       the same, starting with a new contact filled in from the sender.
//   mono OutlookHost.exe save SLOT HOST DATABASE USER PASSWORD URL [VIRTUALNAME]
//       saves address book SLOT (1-3); PASSWORD as the registry keeps it.
//   mono OutlookHost.exe remove SLOT
//       removes address book SLOT; the ones after it move down.
using System;
using System.IO;
using System.Windows.Forms;

using Bravedor.Outlook.Service.Interfaces;
using Bravedor.Outlook.Service.Shared;
using Bravedor.Outlook.Service.Web;

namespace OutlookHost
{
    /// <summary>
    /// Creates the provider and calls its services as the add-in does.
    /// </summary>
    static class Program
    {
        [STAThread]
        static int Main(string[] args)
        {
            Application.EnableVisualStyles();
            WebHistoryQueueProvider provider = new WebHistoryQueueProvider();
            string command = args.Length > 0 ? args[0] : string.Empty;
            switch (command)
            {
                case "options":
                    ShowOptions((IUserInterface)provider.GetService(typeof(IUserInterface)));
                    return 0;
                case "record":
                    return Record(provider, Queue(provider, args[1]));
                case "select":
                case "newcontact":
                    EmailHistoryInfo info = Queue(provider, args[1]);
                    EmailMessageInfo message = new EmailMessageInfo();
                    EmailMessageInfo.PopulateMessageInfo(info.MessageFileLocation, message, null);
                    info.MessageInfo = message;
                    IRecordToDatabaseService recorder = (IRecordToDatabaseService)provider.GetService(typeof(IRecordToDatabaseService));
                    string answer = command == "select" ? recorder.SelectContactsRecord(null, info) : recorder.CreateNewContactRecord(null, info);
                    Console.WriteLine(answer == null ? "nothing recorded" : "recorded: " + answer);
                    return answer == null ? 1 : 0;
                case "save":
                    AddressBooks(provider).SaveAddressBook(int.Parse(args[1]),
                        new WebDatabaseInfo(args[2], args[3], args[4], args[5], false, args[6], args.Length > 7 ? args[7] : null));
                    return 0;
                case "remove":
                    Console.WriteLine("address books left: " + AddressBooks(provider).RemoveAddressBook(int.Parse(args[1])));
                    return 0;
            }
            Console.Error.WriteLine("usage: OutlookHost options | record MESSAGE | select MESSAGE | newcontact MESSAGE | save SLOT HOST DATABASE USER PASSWORD URL [VIRTUALNAME] | remove SLOT");
            return 2;
        }

        /// <summary>
        /// Shows the options page in a window whose OK button saves it.
        /// </summary>
        static void ShowOptions(IUserInterface options)
        {
            Form form = new Form();
            Control page = options.OptionsControl;
            Button ok = new Button();
            ok.Text = "OK";
            ok.DialogResult = DialogResult.OK;
            ok.Location = new System.Drawing.Point(page.Width - 80, page.Height + 5);
            form.Text = options.TitleText;
            form.ClientSize = new System.Drawing.Size(page.Width, page.Height + 35);
            form.Controls.Add(page);
            form.Controls.Add(ok);
            form.AcceptButton = ok;
            if (form.ShowDialog() == DialogResult.OK)
            {
                options.Save();
            }
        }

        /// <summary>
        /// Puts a copy of the message and its data file, written from the message, into the queue folder,
        /// as the add-in queues a sent e-mail.
        /// </summary>
        static EmailHistoryInfo Queue(WebHistoryQueueProvider provider, string messageFile)
        {
            IConfigurationService config = (IConfigurationService)provider.GetService(typeof(IConfigurationService));
            string name = Path.Combine(provider.QueuePath, Guid.NewGuid().ToString());
            Directory.CreateDirectory(provider.QueuePath);
            EmailHistoryInfo info = new EmailHistoryInfo();
            info.DatabaseInformation = config.Database;
            info.HistoryFormatOptions = config.FormatSendOption;
            info.HistoryPrivateOption = config.HistorySendPrivateOption;
            info.RecordToEmailAddresses = true;
            info.MessageFileLocation = name + ".eml";
            info.DataFileName = name + ".xml";
            File.Copy(messageFile, info.MessageFileLocation);
            EmailMessageInfo message = new EmailMessageInfo();
            EmailMessageInfo.PopulateMessageInfo(info.MessageFileLocation, message, null);
            ((IHistoryXMLWriterService)provider.GetService(typeof(IHistoryXMLWriterService))).CreateHistoryXMLFile(
                info.DataFileName, info.MessageFileLocation, OutlookHistoryType.OutlookHistory, info.HistoryFormatOptions,
                info.HistoryPrivateOption, false, false, true, false, QuickAttachContactType.NoneSelected, false,
                new IContact[0], info.DatabaseInformation, message);
            return info;
        }

        /// <summary>
        /// Records the queued history; a failure goes through the error rules as in the queue.
        /// </summary>
        static int Record(WebHistoryQueueProvider provider, EmailHistoryInfo info)
        {
            try
            {
                Console.WriteLine("recorded: " + ((IRecordToDatabaseService)provider.GetService(typeof(IRecordToDatabaseService))).Record(info));
                return 0;
            }
            catch (Exception e)
            {
                bool retry;
                string message = ((IErrorMessageHandlerService)provider.GetService(typeof(IErrorMessageHandlerService))).ProcessErrorEvent(e, 1, DateTime.Now, out retry);
                Console.WriteLine("not recorded: " + message + (retry ? " (the queue retries)" : " (removed from the queue)"));
                return 1;
            }
        }

        static WebOutlookAddressBookService AddressBooks(WebHistoryQueueProvider provider)
        {
            return (WebOutlookAddressBookService)provider.GetService(typeof(IOutlookAddressBookService));
        }
    }
}
