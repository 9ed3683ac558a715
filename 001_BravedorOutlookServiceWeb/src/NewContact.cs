using System;
using System.Windows.Forms;

using Bravedor.Outlook.Service.Interfaces;
using Bravedor.Outlook.Service.Web.OutlookHistoryService;

namespace Bravedor.Outlook.Service.Web
{
    /// <summary>
    /// Dialog that creates a new contact in a database through the history web service.
    /// </summary>
    public class NewContact : Form
    {
        private IServiceProvider services;
        private IDatabaseInfo database;
        private OutlookContact createdContact;

        private Label firstNameLbl;
        private TextBox firstNameTxt;
        private Label lastNameLbl;
        private TextBox lastNameTxt;
        private Label companyLbl;
        private TextBox companyTxt;
        private Label emailLbl;
        private TextBox emailTxt;
        private Button btnOK;
        private Button btnCancel;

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

        private void InitializeComponent()
        {
            this.firstNameLbl = new Label();
            this.firstNameTxt = new TextBox();
            this.lastNameLbl = new Label();
            this.lastNameTxt = new TextBox();
            this.companyLbl = new Label();
            this.companyTxt = new TextBox();
            this.emailLbl = new Label();
            this.emailTxt = new TextBox();
            this.btnOK = new Button();
            this.btnCancel = new Button();
            this.SuspendLayout();
            Label[] labels = { this.firstNameLbl, this.lastNameLbl, this.companyLbl, this.emailLbl };
            TextBox[] boxes = { this.firstNameTxt, this.lastNameTxt, this.companyTxt, this.emailTxt };
            string[] texts = { "&First name:", "&Last name:", "&Company:", "&E-mail:" };
            for (int i = 0; i < labels.Length; i++)
            {
                labels[i].AutoSize = true;
                labels[i].Location = new System.Drawing.Point(12, 15 + i * 28);
                labels[i].Text = texts[i];
                labels[i].TabIndex = i * 2;
                boxes[i].Location = new System.Drawing.Point(100, 12 + i * 28);
                boxes[i].Size = new System.Drawing.Size(260, 20);
                boxes[i].TabIndex = i * 2 + 1;
                this.Controls.Add(labels[i]);
                this.Controls.Add(boxes[i]);
            }
            this.firstNameTxt.Name = "firstNameTxt";
            this.lastNameTxt.Name = "lastNameTxt";
            this.companyTxt.Name = "companyTxt";
            this.emailTxt.Name = "emailTxt";
            // 
            // btnOK
            // 
            this.btnOK.Location = new System.Drawing.Point(204, 130);
            this.btnOK.Name = "btnOK";
            this.btnOK.Size = new System.Drawing.Size(75, 23);
            this.btnOK.TabIndex = 8;
            this.btnOK.Text = "OK";
            this.btnOK.Click += new EventHandler(this.btnOK_Click);
            // 
            // btnCancel
            // 
            this.btnCancel.DialogResult = DialogResult.Cancel;
            this.btnCancel.Location = new System.Drawing.Point(285, 130);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(75, 23);
            this.btnCancel.TabIndex = 9;
            this.btnCancel.Text = "Cancel";
            // 
            // NewContact
            // 
            this.AcceptButton = this.btnOK;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new System.Drawing.Size(372, 165);
            this.Controls.Add(this.btnOK);
            this.Controls.Add(this.btnCancel);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "NewContact";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "New Contact";
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
