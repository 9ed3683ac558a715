using System;
using System.Windows.Forms;

namespace BRAVEDORMailMerger
{
    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            // Must run before any form exists. Only the first command-line argument is passed on;
            // others are ignored.
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            //Create application intance and pass command line arguments
            Form oApplication = args.Length > 0 ? new MailMergeApp(args[0]) : new MailMergeApp();
            Application.Run(oApplication);
        }
    }
}
