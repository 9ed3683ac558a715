using System;
using System.Windows.Forms;

using Bravedor.Outlook.Service.Interfaces;
using Bravedor.Outlook.Service.Web.OutlookHistoryService;

namespace Bravedor.Outlook.Service.Web
{
    /// <summary>
    /// Dialog that creates a new contact in a database through the history web service.
    /// </summary>
    public partial class NewContact : Form
    {
        private IServiceProvider services;
        private IDatabaseInfo database;
        private OutlookContact createdContact;

        public NewContact(IServiceProvider services)
        {
            InitializeComponent();
            this.services = services;
        }

        /// <summary>
        /// Shows the dialog, prefilled from contact when one is given. A name given only as a
        /// whole is split at its last space into first and last name.
        /// </summary>
        /// <param name="owner">window the dialog belongs to</param>
        /// <param name="contact">contact to prefill from, or null; on OK the created contact with its new ID</param>
        /// <param name="database">database to create the contact in</param>
        /// <returns>OK when the contact was created</returns>
        public DialogResult Display(IWin32Window owner, ref OutlookContact contact, IDatabaseInfo database)
        {
            this.database = database;
            if (contact != null)
            {
                string firstName = contact.FirstName;
                string lastName = contact.LastName;
                if (string.IsNullOrEmpty(firstName) && string.IsNullOrEmpty(lastName) && !string.IsNullOrEmpty(contact.Name))
                {
                    string name = contact.Name.Trim();
                    int space = name.LastIndexOf(' ');
                    firstName = space > 0 ? name.Substring(0, space) : string.Empty;
                    lastName = name.Substring(space + 1);
                }
                this.firstNameTxt.Text = firstName;
                this.lastNameTxt.Text = lastName;
                this.companyTxt.Text = contact.Company;
                this.emailTxt.Text = contact.EmailAddress;
            }

            DialogResult result = ShowDialog(owner);
            if (result == DialogResult.OK)
            {
                contact = this.createdContact;
            }
            return result;
        }

        /// <summary>
        /// Creates the contact; the dialog stays open when the service gives no ID (the helper has
        /// shown why).
        /// </summary>
        private void btnOK_Click(object sender, EventArgs e)
        {
            OutlookContact contact = new OutlookContact();
            contact.FirstName = this.firstNameTxt.Text.Trim();
            contact.LastName = this.lastNameTxt.Text.Trim();
            contact.Name = (contact.FirstName + " " + contact.LastName).Trim();
            contact.Company = this.companyTxt.Text.Trim();
            contact.EmailAddress = this.emailTxt.Text.Trim();

            CreateContactRequest request = new CreateContactRequest();
            request.Contact = contact;
            Cursor.Current = Cursors.WaitCursor;
            Guid id = new WebServiceHelper(this.services).CreateContact(ref request, this.database, true);
            Cursor.Current = Cursors.Default;
            if (id != Guid.Empty)
            {
                this.createdContact = request.Contact != null ? request.Contact : contact;
                this.createdContact.ID = id;
                this.DialogResult = DialogResult.OK;
            }
        }
    }
}
