using System;
using System.IO;
using System.Reflection;
using System.Windows.Forms;

using Bravedor.Framework.MailMerge;
using MSO = Microsoft.Office.Core;
using WORD = Microsoft.Office.Interop.Word;
using EXCEL = Microsoft.Office.Interop.Excel;
using PPNT = Microsoft.Office.Interop.PowerPoint;

namespace BRAVEDORMailMerger
{
    /// <summary>
    /// The Office side of the mail merger: opens Word, Excel or PowerPoint for the person, hooks their save,
    ///   print and quit events and the BRAVEDOR menu, and serves the Office add-in until the Office program quits.
    /// </summary>
    public partial class MailMergeApp
    {
        /// <summary>Id of Word's built-in "Print..." control (File menu).</summary>
        private const int ID_FILE_PRINT = 4;
        /// <summary>Id of Word's built-in "Print" control (Standard toolbar).</summary>
        private const int ID_FILE_PRINT_DEFAULT = 2521;

        private MSWordMailMergeManager mergeManager;
        private bool officeOpen;
        private Timer officeTimer;

        /// <summary>
        /// opens the template in Word for the person to edit; saving it uploads it
        /// </summary>
        protected virtual void EditTemplate()
        {
            EditInWord(ammFile.Template);
        }

        /// <summary>
        /// opens a document in a visible Word, hooked for saving
        /// </summary>
        private void EditInWord(string fileName)
        {
            wordApp = new WORD.Application();
            try
            {
                object file = fileName;
                wordApp.Documents.Open(ref file, ref oMissing, ref oMissing, ref oMissing, ref oMissing, ref oMissing,
                    ref oMissing, ref oMissing, ref oMissing, ref oMissing, ref oMissing, ref oMissing, ref oMissing,
                    ref oMissing, ref oMissing, ref oMissing);
                HookUpWordEvents(false, true);
                Visible = false;
                wordApp.Visible = true;
                wordApp.Activate();
                SetForegroundWindow(GetWordHWnd());
            }
            catch (Exception) { }
        }

        /// <summary>
        /// opens the attachment in Word, Excel or PowerPoint, as its extension says; saving it uploads it
        /// </summary>
        protected virtual void EditAttachment()
        {
            string file = ammFile.attachments[0];
            try
            {
                switch (Path.GetExtension(file).ToLowerInvariant())
                {
                    case ".xls":
                    case ".xlsx":
                    case ".xlsm":
                    case ".csv":
                        excelApp = new EXCEL.Application();
                        excelApp.WorkbookBeforeSave += new EXCEL.AppEvents_WorkbookBeforeSaveEventHandler(excelApp_WorkbookBeforeSave);
                        EXCEL.Workbook wb = excelApp.Workbooks.Open(file);
                        SetDocProp(wb.CustomDocumentProperties);
                        excelApp.Visible = true;
                        break;
                    case ".ppt":
                    case ".pptx":
                    case ".pps":
                    case ".ppsx":
                        powerPointApp = new PPNT.Application();
                        powerPointApp.PresentationBeforeSave += new PPNT.EApplication_PresentationBeforeSaveEventHandler(powerPointApp_PresentationBeforeSave);
                        PPNT.Presentation pres = powerPointApp.Presentations.Open(file);
                        SetDocProp(pres.CustomDocumentProperties);
                        powerPointApp.Visible = MSO.MsoTriState.msoTrue;
                        break;
                    default:
                        EditInWord(file);
                        return;
                }
                Visible = false;
                officeOpen = true;
                RemoteBravedorMailMergerObjectFactory.Startup(this);
                officeTimer = new Timer();
                officeTimer.Interval = 500;
                officeTimer.Tick += new EventHandler(officeTimer_Tick);
                officeTimer.Start();
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Excel and PowerPoint tell of no quit: the program ends once their last file is closed.
        ///   A PowerPoint save is cancelled in its event and done here.
        /// </summary>
        private void officeTimer_Tick(object sender, EventArgs e)
        {
            officeTimer.Stop();
            if (powerPointApp != null && saving)
            {
                SavePowerPoint();
            }
            if ((excelApp != null && excelApp.Workbooks.Count == 0) || (powerPointApp != null && powerPointApp.Presentations.Count == 0))
            {
                OfficeQuit();
                return;
            }
            officeTimer.Start();
        }

        /// <summary>
        /// Hooks Word: the print buttons and DocumentBeforePrint for merged documents, DocumentBeforeSave and the
        ///   BRAVEDOR menu with the field list for documents the person saves; Quit ends the program. Starts the
        ///   remoting service the Office add-in calls.
        /// </summary>
        /// <param name="printEvents">hook the print buttons (merged documents)</param>
        /// <param name="saveEvents">hook saving and add the BRAVEDOR menu</param>
        private void HookUpWordEvents(bool printEvents, bool saveEvents)
        {
            InitializeCommandBars();
            if (printEvents)
            {
                wordApp.DocumentBeforePrint += new WORD.ApplicationEvents4_DocumentBeforePrintEventHandler(app_DocumentBeforePrint);
                printCommandBarButton = (MSO.CommandBarButton)commandBars.FindControl(Missing.Value, ID_FILE_PRINT, Missing.Value, Missing.Value);
                printCommandBarButton.Click += new MSO._CommandBarButtonEvents_ClickEventHandler(Print_Click);
                printDefaultCommandBarButton = (MSO.CommandBarButton)commandBars.FindControl(Missing.Value, ID_FILE_PRINT_DEFAULT, Missing.Value, Missing.Value);
                printDefaultCommandBarButton.Click += new MSO._CommandBarButtonEvents_ClickEventHandler(StandardPrint_Click);
            }
            if (saveEvents)
            {
                wordApp.DocumentBeforeSave += new WORD.ApplicationEvents4_DocumentBeforeSaveEventHandler(app_DocumentBeforeSave);
                if (bravedorMenu == null)
                {
                    bravedorMenu = (MSO.CommandBarPopup)menuBar.Controls.Add(MSO.MsoControlType.msoControlPopup, Missing.Value, Missing.Value, Missing.Value, true);
                    bravedorMenu.Tag = CMDID_BRAVEDOR_MENU;
                    bravedorMenu.Caption = resources.GetString(MENU_BRAVEDOR_CAPTION);
                }
                showFields = (MSO.CommandBarButton)bravedorMenu.Controls.Add(MSO.MsoControlType.msoControlButton, Missing.Value, Missing.Value, Missing.Value, true);
                showFields.Tag = CMDID_SHOW_FIELD_LIST;
                showFields.Caption = Strings.MENU_SHOW_FIELD_LIST_CAPTION;
                showFields.Click += new MSO._CommandBarButtonEvents_ClickEventHandler(showFields_Click);
            }
            ((WORD.ApplicationEvents4_Event)wordApp).Quit += new WORD.ApplicationEvents4_QuitEventHandler(OfficeQuit);
            SetDocProp(wordApp.ActiveDocument.CustomDocumentProperties);
            officeOpen = true;
            this.FormClosing += new FormClosingEventHandler(MailMergeApp_FormClosing);
            RemoteBravedorMailMergerObjectFactory.Startup(this);
        }

        private void showFields_Click(MSO.CommandBarButton Ctrl, ref bool CancelDefault)
        {
            BeginInvoke(new MethodInvoker(ShowFieldList));
        }

        /// <summary>
        /// Shows the field list; its Insert adds the field at the caret (dlg_AddField).
        /// </summary>
        private void ShowFieldList()
        {
            FieldsDialog dlg = new FieldsDialog(ammFile.Fields);
            dlg.AddField += new EventHandler(dlg_AddField);
            dlg.Show();
        }

        /// <summary>
        /// The Office program quit: the remoting service stops and the program ends.
        /// </summary>
        private void OfficeQuit()
        {
            if (InvokeRequired)
            {
                BeginInvoke(new MethodInvoker(OfficeQuit));
                return;
            }
            officeOpen = false;
            RemoteBravedorMailMergerObjectFactory.Shutdown();
            Close();
        }

        /// <summary>
        /// While the Office program is open, closing (after a merge) only hides the form.
        /// </summary>
        private void MailMergeApp_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (officeOpen)
            {
                e.Cancel = true;
                Visible = false;
            }
        }

        /// <summary>
        /// The id a merged document carries in its "BRAVEDOR:DocumentId" variable, or null.
        /// </summary>
        private string GetDocumentId(WORD.Document doc)
        {
            try
            {
                object name = DOCVARIABLE_BRAVEDORDocumentID;
                WORD.Variable id = doc.Variables[name];
                return id != null ? id.Value : null;
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Saves the document as a Word document under the path.
        /// </summary>
        private void SaveTempFileHelper(ref WORD.Document correspondenceObject, string filePath)
        {
            object fileName = filePath;
            object format = WORD.WdSaveFormat.wdFormatDocument;
            correspondenceObject.SaveAs(ref fileName, ref format, ref oMissing, ref oMissing, ref oMissing, ref oMissing,
                ref oMissing, ref oMissing, ref oMissing, ref oMissing, ref oMissing, ref oMissing, ref oMissing,
                ref oMissing, ref oMissing, ref oMissing);
        }
    }
}
