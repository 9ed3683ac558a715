/*
 * A wait dialog with a caller-set title and message that raises Cancelled when the user cancels or
 * closes it.
 */
using System;
using System.Windows.Forms;

namespace Bravedor.Outlook.Service.Web
{
    internal partial class LoadingContactsDialog : Form
    {
        public event EventHandler Cancelled;

        public LoadingContactsDialog()
        {
            InitializeComponent();
        }

        public LoadingContactsDialog(string title, string text) : this()
        {
            this.Text = title;
            label1.Text = text;
        }

        private void button1_Click(object sender, EventArgs e)
        {
            // The null check skips raising when nothing is subscribed; the event arguments are
            // null, so handlers must not read them.
            if (Cancelled != null)
                Cancelled(this, null);
        }

        private void LoadingContactsDialog_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Closes for other reasons, such as Windows shutting down or the application exiting,
            // do not raise Cancelled.
            if (e.CloseReason == CloseReason.UserClosing)
            {
                if (Cancelled != null)
                    Cancelled(this, null);
            }
        }
    }
}
