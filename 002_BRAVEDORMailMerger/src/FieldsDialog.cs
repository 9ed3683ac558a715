/*
 * A tool window lists the merge fields in the key order of the SortedList, and three radio buttons
 * choose what to insert. The dialog inserts nothing itself: it raises AddField and exposes
 * SelectedItem and FieldType for the subscriber to read from the sender. The Insert button, Enter
 * and a double-click on the list all run the same handler.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;

namespace BRAVEDORMailMerger
{
    /// <summary>
    /// The field list: the person picks a field and whether to insert the contact's value, the field's label or
    /// the My Record value; Insert raises AddField.
    /// </summary>
    internal class FieldsDialog : Form
    {
        #region Private Fields
        private ListBox fieldList;
        private RadioButton contactRadio;
        private RadioButton labelRadio;
        private RadioButton myRecordRadio;
        private Button insertButton;
        private Button closeButton;
        #endregion

        /// <summary>
        /// Raised when the person asks to insert the selected field.
        /// </summary>
        public event EventHandler AddField;

        public FieldsDialog(SortedList<string, WebMailMergeFieldDescriptor> fields)
        {
            InitializeComponent();
            foreach (WebMailMergeFieldDescriptor field in fields.Values)
            {
                // The items are the descriptor objects themselves, so SelectedItem can cast the
                // selection straight back without a lookup.
                fieldList.Items.Add(field);
            }
            // The contact value is the starting choice, so FieldType begins at 0.
            contactRadio.Checked = true;
        }

        /// <summary>
        /// The selected field.
        /// </summary>
        public WebMailMergeFieldDescriptor SelectedItem
        {
            get { return fieldList.SelectedItem as WebMailMergeFieldDescriptor; }
        }

        /// <summary>
        /// 0 inserts the contact's value, 1 the field's label, 2 the My Record value.
        /// </summary>
        public int FieldType
        {
            // Example: with myRecordRadio checked, labelRadio is unchecked, which gives 2. If no
            // radio were checked, the result would still be 0.
            get { return labelRadio.Checked ? 1 : (myRecordRadio.Checked ? 2 : 0); }
        }

        private void insertButton_Click(object sender, EventArgs e)
        {
            // Nothing happens when no field is selected or nobody has subscribed, for example
            // after a double-click on empty list space.
            if (SelectedItem != null && AddField != null)
            {
                AddField(this, EventArgs.Empty);
            }
        }

        private void closeButton_Click(object sender, EventArgs e)
        {
            Close();
        }

        #region Component Designer generated code
        private IContainer components;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FieldsDialog));
            this.fieldList = new System.Windows.Forms.ListBox();
            this.contactRadio = new System.Windows.Forms.RadioButton();
            this.labelRadio = new System.Windows.Forms.RadioButton();
            this.myRecordRadio = new System.Windows.Forms.RadioButton();
            this.insertButton = new System.Windows.Forms.Button();
            this.closeButton = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // fieldList
            // 
            resources.ApplyResources(this.fieldList, "fieldList");
            this.fieldList.Name = "fieldList";
            this.fieldList.DoubleClick += new System.EventHandler(this.insertButton_Click);
            // 
            // contactRadio
            // 
            resources.ApplyResources(this.contactRadio, "contactRadio");
            this.contactRadio.Name = "contactRadio";
            // 
            // labelRadio
            // 
            resources.ApplyResources(this.labelRadio, "labelRadio");
            this.labelRadio.Name = "labelRadio";
            // 
            // myRecordRadio
            // 
            resources.ApplyResources(this.myRecordRadio, "myRecordRadio");
            this.myRecordRadio.Name = "myRecordRadio";
            // 
            // insertButton
            // 
            resources.ApplyResources(this.insertButton, "insertButton");
            this.insertButton.Name = "insertButton";
            this.insertButton.Click += new System.EventHandler(this.insertButton_Click);
            // 
            // closeButton
            // 
            resources.ApplyResources(this.closeButton, "closeButton");
            this.closeButton.Name = "closeButton";
            this.closeButton.Click += new System.EventHandler(this.closeButton_Click);
            // 
            // $this
            // 
            resources.ApplyResources(this, "$this");
            this.AcceptButton = this.insertButton;
            this.CancelButton = this.closeButton;
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.fieldList);
            this.Controls.Add(this.contactRadio);
            this.Controls.Add(this.labelRadio);
            this.Controls.Add(this.myRecordRadio);
            this.Controls.Add(this.insertButton);
            this.Controls.Add(this.closeButton);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.SizableToolWindow;
            this.Name = "FieldsDialog";
            this.ShowInTaskbar = false;
            this.TopMost = true;
            this.ResumeLayout(false);
        }
        #endregion
    }
}
