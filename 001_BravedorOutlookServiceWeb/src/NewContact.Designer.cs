namespace Bravedor.Outlook.Service.Web
{
    partial class NewContact
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(NewContact));
            this.firstNameLbl = new System.Windows.Forms.Label();
            this.firstNameTxt = new System.Windows.Forms.TextBox();
            this.lastNameLbl = new System.Windows.Forms.Label();
            this.lastNameTxt = new System.Windows.Forms.TextBox();
            this.companyLbl = new System.Windows.Forms.Label();
            this.companyTxt = new System.Windows.Forms.TextBox();
            this.emailLbl = new System.Windows.Forms.Label();
            this.emailTxt = new System.Windows.Forms.TextBox();
            this.btnOK = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // firstNameLbl
            // 
            resources.ApplyResources(this.firstNameLbl, "firstNameLbl");
            this.firstNameLbl.Name = "firstNameLbl";
            // 
            // firstNameTxt
            // 
            resources.ApplyResources(this.firstNameTxt, "firstNameTxt");
            this.firstNameTxt.Name = "firstNameTxt";
            // 
            // lastNameLbl
            // 
            resources.ApplyResources(this.lastNameLbl, "lastNameLbl");
            this.lastNameLbl.Name = "lastNameLbl";
            // 
            // lastNameTxt
            // 
            resources.ApplyResources(this.lastNameTxt, "lastNameTxt");
            this.lastNameTxt.Name = "lastNameTxt";
            // 
            // companyLbl
            // 
            resources.ApplyResources(this.companyLbl, "companyLbl");
            this.companyLbl.Name = "companyLbl";
            // 
            // companyTxt
            // 
            resources.ApplyResources(this.companyTxt, "companyTxt");
            this.companyTxt.Name = "companyTxt";
            // 
            // emailLbl
            // 
            resources.ApplyResources(this.emailLbl, "emailLbl");
            this.emailLbl.Name = "emailLbl";
            // 
            // emailTxt
            // 
            resources.ApplyResources(this.emailTxt, "emailTxt");
            this.emailTxt.Name = "emailTxt";
            // 
            // btnOK
            // 
            resources.ApplyResources(this.btnOK, "btnOK");
            this.btnOK.Name = "btnOK";
            this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
            // 
            // btnCancel
            // 
            resources.ApplyResources(this.btnCancel, "btnCancel");
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Name = "btnCancel";
            // 
            // NewContact
            // 
            resources.ApplyResources(this, "$this");
            this.AcceptButton = this.btnOK;
            this.CancelButton = this.btnCancel;
            this.Controls.Add(this.firstNameLbl);
            this.Controls.Add(this.firstNameTxt);
            this.Controls.Add(this.lastNameLbl);
            this.Controls.Add(this.lastNameTxt);
            this.Controls.Add(this.companyLbl);
            this.Controls.Add(this.companyTxt);
            this.Controls.Add(this.emailLbl);
            this.Controls.Add(this.emailTxt);
            this.Controls.Add(this.btnOK);
            this.Controls.Add(this.btnCancel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "NewContact";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private System.Windows.Forms.Label firstNameLbl;
        private System.Windows.Forms.TextBox firstNameTxt;
        private System.Windows.Forms.Label lastNameLbl;
        private System.Windows.Forms.TextBox lastNameTxt;
        private System.Windows.Forms.Label companyLbl;
        private System.Windows.Forms.TextBox companyTxt;
        private System.Windows.Forms.Label emailLbl;
        private System.Windows.Forms.TextBox emailTxt;
        private System.Windows.Forms.Button btnOK;
        private System.Windows.Forms.Button btnCancel;
    }
}
