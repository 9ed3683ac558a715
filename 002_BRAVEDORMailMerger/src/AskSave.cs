/*
 * A fixed dialog offers a file name and reports the person's choice through its DialogResult
 * alone. The designer code gives the three buttons Yes, No and Cancel results, maps Enter to Yes
 * and Escape to Cancel, and needs no click handlers. The caller reads Filename after the dialog
 * closes; it holds the text as typed, and that text may be empty.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace BRAVEDORMailMerger
{
    /// <summary>
    /// Asks whether to save the document and under which name: Yes saves, No leaves it unsaved, Cancel goes back.
    /// </summary>
    public class AskSave : Form
    {
        #region Private Fields
        private Label label1;
        private TextBox fileNameBox;
        private Button yesButton;
        private Button noButton;
        private Button cancelButton;
        #endregion

        /// <summary>
        /// fileName is the name offered, without extension.
        /// </summary>
        public AskSave(string fileName)
        {
            InitializeComponent();
            // The prefill must come after InitializeComponent, because that call creates the text
            // box.
            fileNameBox.Text = fileName;
        }

        /// <summary>
        /// The name chosen.
        /// </summary>
        public string Filename
        {
            get { return fileNameBox.Text; }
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(AskSave));
            this.label1 = new System.Windows.Forms.Label();
            this.fileNameBox = new System.Windows.Forms.TextBox();
            this.yesButton = new System.Windows.Forms.Button();
            this.noButton = new System.Windows.Forms.Button();
            this.cancelButton = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            // 
            // fileNameBox
            // 
            resources.ApplyResources(this.fileNameBox, "fileNameBox");
            this.fileNameBox.Name = "fileNameBox";
            // 
            // yesButton
            // 
            resources.ApplyResources(this.yesButton, "yesButton");
            this.yesButton.DialogResult = System.Windows.Forms.DialogResult.Yes;
            this.yesButton.Name = "yesButton";
            // 
            // noButton
            // 
            resources.ApplyResources(this.noButton, "noButton");
            this.noButton.DialogResult = System.Windows.Forms.DialogResult.No;
            this.noButton.Name = "noButton";
            // 
            // cancelButton
            // 
            resources.ApplyResources(this.cancelButton, "cancelButton");
            this.cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.cancelButton.Name = "cancelButton";
            // 
            // $this
            // 
            resources.ApplyResources(this, "$this");
            this.AcceptButton = this.yesButton;
            this.CancelButton = this.cancelButton;
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.label1);
            this.Controls.Add(this.fileNameBox);
            this.Controls.Add(this.yesButton);
            this.Controls.Add(this.noButton);
            this.Controls.Add(this.cancelButton);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "AskSave";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.TopMost = true;
            this.ResumeLayout(false);
            this.PerformLayout();
        }
        #endregion
    }
}
