/*
 * A small topmost dialog that saves one open Office file (Word document, Excel workbook or
 * PowerPoint presentation) to its current path on a background thread. It then hands that local
 * path and the server file name to MailMergeApp.SaveDocument. Load fills the label's placeholder
 * with the kind of file being saved. Shown starts SaveFile through an asynchronous delegate, and
 * the completion callback moves back to the UI thread to close the form.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Microsoft.Office.Interop.Word;
using BRAVEDORMailMerger.Properties;
using Excel = Microsoft.Office.Interop.Excel;
using ppt = Microsoft.Office.Interop.PowerPoint;
using Office = Microsoft.Office.Core;

namespace BRAVEDORMailMerger
{
    public class Saving: Form
    {
        #region Private Fields
        private Label label1;
        /// <summary>
        /// Lets SaveFile run through BeginInvoke on a thread-pool thread while the dialog stays on
        /// screen.
        /// </summary>
        private delegate void SaveHandler();
        private Document doc;
        private Excel.Workbook wb;
        private ppt.Presentation pres;
        /// <summary>
        /// Passed by ref for Word SaveAs arguments that should take their defaults.
        /// </summary>
        object oMissing = System.Reflection.Missing.Value;
        private string serverFilename;

        private MailMergeApp app;
        #endregion
        #region Public Methods
        /// <summary>
        /// Base constructor; each other constructor chains here and then sets one of doc, wb or
        /// pres.
        /// </summary>
        public Saving(string file, MailMergeApp mmApp)
        {
            serverFilename = file;
            app = mmApp;
            InitializeComponent();
        }

        public Saving(string file, Document document, MailMergeApp mmApp)
            : this(file, mmApp)
        {
            doc = document;
        }

        public Saving( string file, Excel.Workbook workbook, MailMergeApp mmApp)
            : this(file, mmApp)
        {
            wb = workbook;
        }

        public Saving(string file, ppt.Presentation presentation, MailMergeApp mmApp) : this(file, mmApp)
        {
            pres = presentation;
        }

        private void Saving_Load(object sender, EventArgs e)
        {
             
            // label1's resource text is a format string. Its {0} becomes Document, Spreadsheet or
            // Presentation for attachment output, and Template for any other output type.
            if (app.MergeOutputType == AMMOutputType.Attachment)
            {
                if (doc != null)
                {
                    label1.Text = string.Format(label1.Text, Strings.Document);
                }
                else if (wb != null)
                {
                    label1.Text = string.Format(label1.Text, Strings.Spreadsheet);
                }
                else if (pres != null)
                {
                    label1.Text = string.Format(label1.Text, Strings.Presentation);
                }
            }
            else
            {
                label1.Text = string.Format(label1.Text, Strings.Template);
            }

        }
        /// <summary>
        /// Shown fires after the form is first displayed, so the message is visible before the save
        /// begins.
        /// </summary>
        private void Saving_Shown(object sender, EventArgs e)
        {
            SaveHandler saveDocument = new SaveHandler(SaveFile);
            // CompletedCallback runs on the worker thread once SaveFile returns, including when
            // SaveFile caught an exception.
            saveDocument.BeginInvoke(new AsyncCallback(CompletedCallback), null);
        }

        private void SaveFile()
        {
            try
            {
                /// Get the document filename
                string documentName = doc != null ? doc.FullName : (wb != null ? wb.FullName : pres.FullName);

                /// Check if the document is a Word document and then  
                /// call the SaveAs method.
                if (doc != null)
                {
                    object oFalse = false;
                    object oSaveFormat = Microsoft.Office.Interop.Word.WdSaveFormat.wdFormatDocument;
                    object oFileName = documentName;

                    // Saves in Word document format, passing false for options such as adding the
                    // file to the recent files list.
                    doc.SaveAs(ref oFileName, ref oSaveFormat, ref oFalse, ref oMissing, ref oFalse, ref oMissing,
                        ref oFalse, ref oMissing, ref oMissing, ref oFalse, ref oMissing, ref oMissing, ref oMissing,
                        ref oMissing, ref oMissing, ref oMissing);

                    // If nothing exists at the expected path after the save, Word's current
                    // FullName is used instead.
                    if (!System.IO.File.Exists(documentName))
                    {
                        documentName = doc.FullName;
                    }
                }
                /// Check if the document is a MS Excel document and then  
                /// call the SaveCopyAs method.
                else if (wb != null)
                {
                    try
                    {
                        // SaveCopyAs writes the file without changing the workbook itself. Setting
                        // Saved to true marks it clean, so Excel does not treat it as having
                        // unsaved changes.
                        wb.SaveCopyAs(documentName);
                        wb.Saved = true;
                    }
                    catch (Exception saveException)
                    {
                        // The error is reported here and execution continues, so app.SaveDocument
                        // still runs for Excel. Word errors instead skip it through the outer
                        // catch.
                        MessageBox.Show(saveException.Message);
                    }
                }
                /// Check if the document is a MS PowerPoint document and then  
                /// call the SaveCopyAs method.
                else if (pres != null)
                {
                    try
                    {
                        pres.SaveCopyAs(documentName, ppt.PpSaveAsFileType.ppSaveAsDefault, Office.MsoTriState.msoTriStateMixed);
                    }
                    catch (Exception saveException)
                    {
                        MessageBox.Show(saveException.Message);
                    }

                }
                // Runs on the worker thread, after the local file has been written.
                app.SaveDocument(documentName, serverFilename);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
                                      
        }
        /// <summary>
        /// Called on the worker thread first, where InvokeRequired is true. It then re-enters
        /// itself on the UI thread, which alone closes the form.
        /// </summary>
        private void CompletedCallback(IAsyncResult result)
        {
            if (this.InvokeRequired)
            {
                this.Invoke(new AsyncCallback(CompletedCallback), new object[] { result });
            }
            else
            {
                this.Close();
            }
        }

        #endregion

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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Saving));
            this.label1 = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            // 
            // $this
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ControlBox = false;
            this.Controls.Add(this.label1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Name = "Saving";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
            this.TopMost = true;
            this.Load += new System.EventHandler(this.Saving_Load);
            this.Shown += new System.EventHandler(this.Saving_Shown);
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion
    }
}
