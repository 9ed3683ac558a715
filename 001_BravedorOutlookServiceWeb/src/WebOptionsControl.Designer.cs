namespace Bravedor.Outlook.Service.Web
{
    partial class WebOptionsControl
    {
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.asAttachmentRB = new System.Windows.Forms.RadioButton();
            this.dateTimeSubjectMessageRB = new System.Windows.Forms.RadioButton();
            this.dateTimeSubjectRB = new System.Windows.Forms.RadioButton();
            this.singleAddressBook = new System.Windows.Forms.TextBox();
            this.historyFormatOptionsGroup = new System.Windows.Forms.GroupBox();
            this.historyOptionCbo = new System.Windows.Forms.ComboBox();
            this.defaultHistoryOptionsLbl = new System.Windows.Forms.Label();
            this.historyDBCombo = new System.Windows.Forms.ComboBox();
            this.recordHistoryDbLbl = new System.Windows.Forms.Label();
            this.titleText = new System.Windows.Forms.Label();
            this.historyPrivateCB = new System.Windows.Forms.CheckBox();
            this.historyFormatOptionsGroup.SuspendLayout();
            this.SuspendLayout();
            // 
            // asAttachmentRB
            // 
            this.asAttachmentRB.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.asAttachmentRB.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.asAttachmentRB.Location = new System.Drawing.Point(8, 70);
            this.asAttachmentRB.Name = "asAttachmentRB";
            this.asAttachmentRB.Size = new System.Drawing.Size(330, 30);
            this.asAttachmentRB.TabIndex = 2;
            this.asAttachmentRB.Text = "E-mail subject, message, and all attachments";
            this.asAttachmentRB.UseVisualStyleBackColor = true;
            // 
            // dateTimeSubjectMessageRB
            // 
            this.dateTimeSubjectMessageRB.AutoSize = true;
            this.dateTimeSubjectMessageRB.Checked = true;
            this.dateTimeSubjectMessageRB.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.dateTimeSubjectMessageRB.Location = new System.Drawing.Point(8, 47);
            this.dateTimeSubjectMessageRB.Name = "dateTimeSubjectMessageRB";
            this.dateTimeSubjectMessageRB.Size = new System.Drawing.Size(238, 18);
            this.dateTimeSubjectMessageRB.TabIndex = 1;
            this.dateTimeSubjectMessageRB.TabStop = true;
            this.dateTimeSubjectMessageRB.Text = "E-mail subject and message (recommended)";
            this.dateTimeSubjectMessageRB.UseVisualStyleBackColor = true;
            // 
            // dateTimeSubjectRB
            // 
            this.dateTimeSubjectRB.AutoSize = true;
            this.dateTimeSubjectRB.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.dateTimeSubjectRB.Location = new System.Drawing.Point(8, 21);
            this.dateTimeSubjectRB.Name = "dateTimeSubjectRB";
            this.dateTimeSubjectRB.Size = new System.Drawing.Size(118, 18);
            this.dateTimeSubjectRB.TabIndex = 0;
            this.dateTimeSubjectRB.Text = "E-mail subject only";
            this.dateTimeSubjectRB.UseVisualStyleBackColor = true;
            // 
            // singleAddressBook
            // 
            this.singleAddressBook.Location = new System.Drawing.Point(10, 28);
            this.singleAddressBook.Name = "singleAddressBook";
            this.singleAddressBook.ReadOnly = true;
            this.singleAddressBook.Size = new System.Drawing.Size(300, 20);
            this.singleAddressBook.TabIndex = 13;
            // 
            // historyFormatOptionsGroup
            // 
            this.historyFormatOptionsGroup.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.historyFormatOptionsGroup.Controls.Add(this.asAttachmentRB);
            this.historyFormatOptionsGroup.Controls.Add(this.dateTimeSubjectMessageRB);
            this.historyFormatOptionsGroup.Controls.Add(this.dateTimeSubjectRB);
            this.historyFormatOptionsGroup.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.historyFormatOptionsGroup.Location = new System.Drawing.Point(8, 136);
            this.historyFormatOptionsGroup.Name = "historyFormatOptionsGroup";
            this.historyFormatOptionsGroup.Size = new System.Drawing.Size(367, 105);
            this.historyFormatOptionsGroup.TabIndex = 11;
            this.historyFormatOptionsGroup.TabStop = false;
            this.historyFormatOptionsGroup.Text = "History format options";
            // 
            // historyOptionCbo
            // 
            this.historyOptionCbo.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.historyOptionCbo.FormattingEnabled = true;
            this.historyOptionCbo.Location = new System.Drawing.Point(10, 68);
            this.historyOptionCbo.Name = "historyOptionCbo";
            this.historyOptionCbo.Size = new System.Drawing.Size(300, 21);
            this.historyOptionCbo.TabIndex = 10;
            // 
            // defaultHistoryOptionsLbl
            // 
            this.defaultHistoryOptionsLbl.AutoSize = true;
            this.defaultHistoryOptionsLbl.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.defaultHistoryOptionsLbl.Location = new System.Drawing.Point(10, 52);
            this.defaultHistoryOptionsLbl.Name = "defaultHistoryOptionsLbl";
            this.defaultHistoryOptionsLbl.Size = new System.Drawing.Size(257, 13);
            this.defaultHistoryOptionsLbl.TabIndex = 9;
            this.defaultHistoryOptionsLbl.Text = "When sending e-mail, set my &default history option to:";
            // 
            // historyDBCombo
            // 
            this.historyDBCombo.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.historyDBCombo.FormattingEnabled = true;
            this.historyDBCombo.Location = new System.Drawing.Point(10, 28);
            this.historyDBCombo.Name = "historyDBCombo";
            this.historyDBCombo.Size = new System.Drawing.Size(300, 21);
            this.historyDBCombo.TabIndex = 8;
            // 
            // recordHistoryDbLbl
            // 
            this.recordHistoryDbLbl.AutoSize = true;
            this.recordHistoryDbLbl.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.recordHistoryDbLbl.Location = new System.Drawing.Point(10, 12);
            this.recordHistoryDbLbl.Name = "recordHistoryDbLbl";
            this.recordHistoryDbLbl.Size = new System.Drawing.Size(254, 13);
            this.recordHistoryDbLbl.TabIndex = 7;
            this.recordHistoryDbLbl.Text = "&Record history to contacts in the following database:";
            // 
            // titleText
            // 
            this.titleText.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.titleText.Location = new System.Drawing.Point(5, 5);
            this.titleText.Name = "titleText";
            this.titleText.Size = new System.Drawing.Size(68, 14);
            this.titleText.TabIndex = 12;
            this.titleText.Text = "BRAVEDOR! Premium for Web";
            this.titleText.Visible = false;
            // 
            // historyPrivateCB
            // 
            this.historyPrivateCB.AutoSize = true;
            this.historyPrivateCB.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.historyPrivateCB.Location = new System.Drawing.Point(10, 105);
            this.historyPrivateCB.Name = "historyPrivateCB";
            this.historyPrivateCB.Size = new System.Drawing.Size(121, 17);
            this.historyPrivateCB.TabIndex = 14;
            this.historyPrivateCB.Text = "&Make history private";
            this.historyPrivateCB.UseVisualStyleBackColor = true;
            // 
            // WebOptionsControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.historyPrivateCB);
            this.Controls.Add(this.singleAddressBook);
            this.Controls.Add(this.historyFormatOptionsGroup);
            this.Controls.Add(this.historyOptionCbo);
            this.Controls.Add(this.defaultHistoryOptionsLbl);
            this.Controls.Add(this.historyDBCombo);
            this.Controls.Add(this.recordHistoryDbLbl);
            this.Controls.Add(this.titleText);
            this.Name = "WebOptionsControl";
            this.Size = new System.Drawing.Size(382, 256);
            this.historyFormatOptionsGroup.ResumeLayout(false);
            this.historyFormatOptionsGroup.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        private System.Windows.Forms.RadioButton asAttachmentRB;
        private System.Windows.Forms.RadioButton dateTimeSubjectMessageRB;
        private System.Windows.Forms.RadioButton dateTimeSubjectRB;
        private System.Windows.Forms.TextBox singleAddressBook;
        private System.Windows.Forms.GroupBox historyFormatOptionsGroup;
        private System.Windows.Forms.ComboBox historyOptionCbo;
        private System.Windows.Forms.Label defaultHistoryOptionsLbl;
        private System.Windows.Forms.ComboBox historyDBCombo;
        private System.Windows.Forms.Label recordHistoryDbLbl;
        private System.Windows.Forms.Label titleText;
        private System.Windows.Forms.CheckBox historyPrivateCB;
    }
}
