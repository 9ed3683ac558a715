using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Tcp;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using System.Xml;
using BRAVEDORMailMerger;
using BRAVEDORMailMerger.Interfaces;
using Bravedor.Tests.Outlook;
using Xunit;

namespace Bravedor.Tests.MailMerger
{
    /// <summary>
    /// Runs the mail merger in this process as "BRAVEDORMailMerger.exe FILE.amm" runs it: a MailMergeApp on an AMM
    /// file, its message loop until it ends. Message boxes are closed and their texts kept; the steps of a test (a
    /// person's clicks) run in turn on a timer. The registry holds the address book of user alice on the stand-in
    /// server (BRAVEDOR_TEST_SERVER_URL), whose data folder BRAVEDOR_TEST_SERVER_DATA names.
    /// </summary>
    internal sealed class MergerRun : IDisposable
    {
        internal const string Anna = "2f7a3c44-9d1e-4b6a-8c2d-000000000001";
        internal const string Ben = "2f7a3c44-9d1e-4b6a-8c2d-000000000002";
        internal static readonly string ServerData = Environment.GetEnvironmentVariable("BRAVEDOR_TEST_SERVER_DATA");
        private static bool clientChannel;

        internal readonly string Folder = Path.Combine(Path.GetTempPath(), "merger-" + Guid.NewGuid().ToString("N"));
        internal readonly string Regarding = "Merger test " + Guid.NewGuid().ToString("N");
        internal readonly List<string> Messages = new List<string>();
        internal MailMergeApp App;
        private readonly string oldDirectory = Environment.CurrentDirectory;

        internal MergerRun()
        {
            WebProvider.Reset("Sales");
            Directory.CreateDirectory(Folder);
            Environment.CurrentDirectory = Folder;
            Environment.SetEnvironmentVariable("OFFICE_STUB_PRINTER", Path.Combine(Folder, "printer"));
            File.WriteAllText(Path.Combine(Folder, "letter.doc"),
                "Dear { DOCVARIABLE [ACTFIELD]TBL_CONTACT.FULLNAME } from { DOCVARIABLE [ACTFIELD]MY:TBL_CONTACT.FULLNAME }\n" +
                "[DOCUMENT VARIABLES]\n[ACTFIELD]TBL_CONTACT.FULLNAME=<Contact>\n[ACTFIELD]MY:TBL_CONTACT.FULLNAME=<MY:Contact>\n");
        }

        public void Dispose()
        {
            Environment.CurrentDirectory = oldDirectory;
            Directory.Delete(Folder, true);
        }

        /// <summary>
        /// Writes job.amm: the output, the further elements, the fields and the contacts Anna and Ben (and Chloe, who
        /// has no e-mail address) with My Record; with history, a History element with this run's Regarding.
        /// </summary>
        internal string Amm(string output, string elements, bool history)
        {
            string path = Path.Combine(Folder, "job.amm");
            File.WriteAllText(path, "<AMM Version=\"1\"><Output>" + output + "</Output>" + elements +
                "<Fields><Field Name=\"TBL_CONTACT.FULLNAME\" DisplayName=\"Contact\" /><Field Name=\"TBL_CONTACT.CITY\" DisplayName=\"City\" /></Fields>" +
                "<Contacts><MyRecord Id=\"me\"><Field Name=\"TBL_CONTACT.FULLNAME\">Alice Miller</Field></MyRecord>" +
                Contact(Anna, "Anna Adams", "anna.adams@northwind.example") + Contact(Ben, "Ben Hughes", "ben.hughes@contoso.example") +
                Contact("2f7a3c44-9d1e-4b6a-8c2d-000000000003", "Chloe Owens", "") + "</Contacts>" +
                (history ? "<History><AttachDocument>true</AttachDocument><Regarding>" + Regarding +
                    "</Regarding><Database>Sales</Database><User>alice</User><Password>secret1</Password></History>" : "") + "</AMM>");
            return path;
        }

        internal static string Contact(string id, string name, string email)
        {
            return "<Contact Id=\"" + id + "\"><Field Name=\"TBL_CONTACT.FULLNAME\">" + name + "</Field><Field Name=\"TBL_CONTACT.EMAIL\">" +
                email + "</Field></Contact>";
        }

        /// <summary>
        /// Runs the program on the file until it ends; each step runs on a timer until it returns true.
        /// </summary>
        internal void Run(string amm, params Func<bool>[] steps)
        {
            // Mono's WinForms synchronization context posts (the history service's answers among them) through one
            // control, made by the first thread that used it and maybe ended since: for this run, one of this thread.
            Control poster = new Control();
            poster.CreateControl();
            typeof(WindowsFormsSynchronizationContext).GetField("invoke_control", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, poster);
            App = new MailMergeApp(amm);
            int next = 0;
            Exception failure = null;
            DateTime end = DateTime.Now.AddSeconds(40);
            System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer();
            timer.Interval = 200;
            timer.Tick += delegate
            {
                timer.Stop();
                foreach (Form box in Application.OpenForms.Cast<Form>().Where(f => f.GetType().Name == "MessageBoxForm").ToArray())
                {
                    Messages.Add((string)box.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(box));
                    box.BeginInvoke(new MethodInvoker(box.Close));
                }
                try
                {
                    if (DateTime.Now > end)
                    {
                        throw new TimeoutException("step " + next + " of " + steps.Length);
                    }
                    if (next < steps.Length && steps[next]())
                    {
                        next++;
                    }
                    timer.Start();
                }
                catch (Exception x)
                {
                    failure = x;
                    RemoteBravedorMailMergerObjectFactory.Shutdown();
                    Application.ExitThread();
                }
            };
            timer.Start();
            Application.Run(App);
            timer.Dispose();
            if (failure != null)
            {
                throw new Exception("the run failed", failure);
            }
            Assert.Equal(steps.Length, next);
        }

        /// <summary>
        /// Clicks, once the step is over, the first visible button with this text (the Office stand-in's Save, Print,
        /// Quit and menu buttons, the dialogs' buttons).
        /// </summary>
        internal static bool Click(string text)
        {
            Button button = Application.OpenForms.Cast<Form>().SelectMany(f => All(f)).OfType<Button>()
                .FirstOrDefault(b => b.Visible && b.Text == text);
            if (button != null)
            {
                button.BeginInvoke(new MethodInvoker(button.PerformClick));
            }
            return button != null;
        }

        /// <summary>
        /// The open form of type T, or null.
        /// </summary>
        internal static T Open<T>() where T : Form
        {
            return Application.OpenForms.OfType<T>().FirstOrDefault();
        }

        /// <summary>
        /// The text box of the stand-in window of a document, as the person types in it.
        /// </summary>
        internal static TextBox Window(string document)
        {
            Form form = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Text == document);
            return form == null ? null : All(form).OfType<TextBox>().FirstOrDefault();
        }

        internal static IEnumerable<Control> All(Control parent)
        {
            foreach (Control c in parent.Controls)
            {
                yield return c;
                foreach (Control d in All(c))
                {
                    yield return d;
                }
            }
        }

        /// <summary>
        /// The program's remoting object, reached as the Office add-in reaches it: the channel address from its file.
        /// </summary>
        internal static IAPFWOfficeAddin Remote()
        {
            if (!clientChannel)
            {
                ChannelServices.RegisterChannel(new TcpClientChannel(), false);
                clientChannel = true;
            }
            string uri = File.ReadAllText(Path.Combine(Path.GetTempPath(),
                "BRAVEDORMailMergerId=" + System.Diagnostics.Process.GetCurrentProcess().Id + ".uri"));
            return (IAPFWOfficeAddin)Activator.GetObject(typeof(IAPFWOfficeAddin), uri + "/BRAVEDORMailMerger.soap");
        }

        /// <summary>
        /// The histories the server recorded for this run's Regarding.
        /// </summary>
        internal List<XmlDocument> Histories()
        {
            Assert.False(string.IsNullOrEmpty(ServerData), "BRAVEDOR_TEST_SERVER_DATA names the stand-in server's data folder");
            List<XmlDocument> list = new List<XmlDocument>();
            string dir = Path.Combine(ServerData, "histories");
            foreach (string file in Directory.Exists(dir) ? Directory.GetFiles(dir, "*.xml") : new string[0])
            {
                XmlDocument doc = new XmlDocument();
                doc.Load(file);
                XmlNode regarding = doc.SelectSingleNode("/history/regarding");
                if (regarding != null && regarding.InnerText == Regarding)
                {
                    list.Add(doc);
                }
            }
            return list;
        }

        /// <summary>
        /// The file uploaded to /api/templates under this name, or null.
        /// </summary>
        internal static string Uploaded(string name)
        {
            string file = Path.Combine(ServerData ?? string.Empty, "templates", name);
            return File.Exists(file) ? File.ReadAllText(file) : null;
        }
    }

    /// <summary>
    /// An SMTP server on a free loopback port that keeps each message it receives.
    /// </summary>
    internal sealed class SmtpSink : IDisposable
    {
        private readonly TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
        internal readonly List<string> Mails = new List<string>();

        internal SmtpSink()
        {
            listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        internal int Port
        {
            get { return ((IPEndPoint)listener.LocalEndpoint).Port; }
        }

        private void Serve()
        {
            try
            {
                while (true)
                {
                    using (TcpClient client = listener.AcceptTcpClient())
                    using (StreamReader reader = new StreamReader(client.GetStream(), Encoding.ASCII))
                    using (StreamWriter writer = new StreamWriter(client.GetStream(), Encoding.ASCII) { AutoFlush = true, NewLine = "\r\n" })
                    {
                        writer.WriteLine("220 sink");
                        string line;
                        while ((line = reader.ReadLine()) != null && !line.StartsWith("QUIT", StringComparison.OrdinalIgnoreCase))
                        {
                            if (line.StartsWith("DATA", StringComparison.OrdinalIgnoreCase))
                            {
                                writer.WriteLine("354 go on");
                                StringBuilder mail = new StringBuilder();
                                while ((line = reader.ReadLine()) != null && line != ".")
                                {
                                    mail.AppendLine(line);
                                }
                                lock (Mails)
                                {
                                    Mails.Add(mail.ToString());
                                }
                            }
                            writer.WriteLine("250 ok");
                        }
                        writer.WriteLine("221 bye");
                    }
                }
            }
            catch (Exception)
            {
                // stopped
            }
        }

        public void Dispose()
        {
            listener.Stop();
        }
    }
}
