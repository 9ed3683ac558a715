// Stand-in for Microsoft Office: Word (Microsoft.Office.Interop.Word), in-process, created with new.
// Only the members that the mail merger and its merge manager call.
//
// A document is a UTF-8 text file:
//   body text, in which a DOCVARIABLE field is written  { DOCVARIABLE name }  (it shows the value of the
//   document variable "name"), a picture is written  { PICTURE id }  and a page break is a form feed;
//   then, when the document has variables, a line  [DOCUMENT VARIABLES]  followed by one line name=value each;
//   then, when it has pictures, a line  [PICTURES]  followed by one line id=alternative text|base64 image each.
//   In names and values a line break is written \n and a backslash \\.
// SaveAs writes that file (wdFormatFilteredHTML writes HTML, pictures in a "name_files" folder beside it);
// PrintOut writes the document's text with field values to the printer folder: the environment variable
// OFFICE_STUB_PRINTER, else "OfficeStandIn-Printer" under the temp folder. Relative file names are taken
// from the current folder.
// With Visible = true each open document has a window with its text (editable; the caret is the Selection)
// and the buttons Save, Print, Print..., Quit and those of the "Menu Bar" command bar. Save raises
// DocumentBeforeSave, the print buttons raise their command-bar Click and then DocumentBeforePrint,
// Quit (and closing the last window) raises Quit.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using Microsoft.Office.Core;
using Microsoft.Office.StandIn;

namespace Microsoft.Office.Interop.Word
{
    /// <summary>
    /// File formats.
    /// </summary>
    public enum WdSaveFormat
    {
        wdFormatDocument = 0,
        wdFormatFilteredHTML = 10
    }

    /// <summary>
    /// Field types.
    /// </summary>
    public enum WdFieldType
    {
        wdFieldDocVariable = 64
    }

    /// <summary>
    /// Print ranges.
    /// </summary>
    public enum WdPrintOutRange
    {
        wdPrintAllDocument = 0
    }

    /// <summary>
    /// Pages to print.
    /// </summary>
    public enum WdPrintOutPages
    {
        wdPrintAllPages = 0
    }

    /// <summary>
    /// Built-in dialogs.
    /// </summary>
    public enum WdWordDialog
    {
        wdDialogFilePrint = 88
    }

    /// <summary>
    /// Raised before a document is saved from its window.
    /// </summary>
    public delegate void ApplicationEvents4_DocumentBeforeSaveEventHandler(Document Doc, ref bool SaveAsUI, ref bool Cancel);

    /// <summary>
    /// Raised before a document is printed from its window.
    /// </summary>
    public delegate void ApplicationEvents4_DocumentBeforePrintEventHandler(Document Doc, ref bool Cancel);

    /// <summary>
    /// Raised when Word quits.
    /// </summary>
    public delegate void ApplicationEvents4_QuitEventHandler();

    /// <summary>
    /// The application events (Quit is reached through this interface, as Quit is also a method).
    /// </summary>
    public interface ApplicationEvents4_Event
    {
        event ApplicationEvents4_DocumentBeforeSaveEventHandler DocumentBeforeSave;
        event ApplicationEvents4_DocumentBeforePrintEventHandler DocumentBeforePrint;
        event ApplicationEvents4_QuitEventHandler Quit;
    }

    /// <summary>
    /// The Word application.
    /// </summary>
    public class Application : ApplicationEvents4_Event
    {
        /// <summary>Id of the built-in File menu's "Print..." control (shows the print dialog).</summary>
        internal const int PrintDialogControlId = 4;
        /// <summary>Id of the built-in "Print" control of the Standard toolbar (prints at once).</summary>
        internal const int PrintControlId = 2521;

        private Documents documents;
        private bool visible;
        private int nextNumber = 1;
        private ApplicationEvents4_QuitEventHandler quit;

        /// <summary>
        /// Starts a hidden Word.
        /// </summary>
        public Application()
        {
            documents = new Documents(this);
            Options = new Options();
            Dialogs = new Dialogs();
            CommandBars commandBars = new CommandBars("Menu Bar", "Standard");
            CommandBars = commandBars;
            CommandBarPopup file = (CommandBarPopup)commandBars["Menu Bar"].Controls.Add(MsoControlType.msoControlPopup, 30002, null, null, null);
            file.Caption = "&File";
            file.Controls.Add(MsoControlType.msoControlButton, PrintDialogControlId, null, null, null).Caption = "&Print...";
            commandBars["Standard"].Controls.Add(MsoControlType.msoControlButton, PrintControlId, null, null, null).Caption = "Print";
            commandBars.Changed += delegate
            {
                foreach (Document doc in documents.List)
                {
                    doc.ShowButtons();
                }
            };
            Caption = "Microsoft Word";
        }

        /// <summary>
        /// Raised before a document is saved from its window.
        /// </summary>
        public event ApplicationEvents4_DocumentBeforeSaveEventHandler DocumentBeforeSave;

        /// <summary>
        /// Raised before a document is printed from its window.
        /// </summary>
        public event ApplicationEvents4_DocumentBeforePrintEventHandler DocumentBeforePrint;

        event ApplicationEvents4_QuitEventHandler ApplicationEvents4_Event.Quit
        {
            add { quit += value; }
            remove { quit -= value; }
        }

        /// <summary>
        /// Options.
        /// </summary>
        public Options Options { get; private set; }

        /// <summary>
        /// The open documents.
        /// </summary>
        public Documents Documents
        {
            get { return documents; }
        }

        /// <summary>
        /// The document last opened or activated.
        /// </summary>
        public Document ActiveDocument
        {
            get { return documents.Active; }
        }

        /// <summary>
        /// The window of the active document.
        /// </summary>
        public Window ActiveWindow
        {
            get { return documents.Active == null ? null : documents.Active.ActiveWindow; }
        }

        /// <summary>
        /// The caret of the active document.
        /// </summary>
        public Selection Selection
        {
            get { return documents.Active == null ? null : new Selection(documents.Active); }
        }

        /// <summary>
        /// Built-in dialogs.
        /// </summary>
        public Dialogs Dialogs { get; private set; }

        /// <summary>
        /// Command bars ("Menu Bar", "Standard").
        /// </summary>
        public CommandBars CommandBars { get; private set; }

        /// <summary>
        /// Version string.
        /// </summary>
        public string Version
        {
            get { return "16.0"; }
        }

        /// <summary>
        /// Title of the application.
        /// </summary>
        public string Caption { get; set; }

        /// <summary>
        /// Showing the application shows a window per open document.
        /// </summary>
        public bool Visible
        {
            get
            {
                return visible;
            }
            set
            {
                visible = value;
                foreach (Document doc in documents.List)
                {
                    doc.UpdateWindow();
                }
            }
        }

        /// <summary>
        /// Brings the active document's window to the front.
        /// </summary>
        public void Activate()
        {
            if (ActiveWindow != null)
            {
                ActiveWindow.Activate();
            }
        }

        /// <summary>
        /// Closes every document without saving and raises Quit.
        /// </summary>
        public void Quit(ref object SaveChanges, ref object OriginalFormat, ref object RouteDocument)
        {
            foreach (Document doc in documents.List.ToArray())
            {
                doc.CloseDocument();
            }
            if (quit != null)
            {
                quit();
            }
        }

        internal string NextName()
        {
            return "Document" + nextNumber++;
        }

        internal void Save(Document doc)
        {
            bool saveAsUI = false, cancel = false;
            if (DocumentBeforeSave != null)
            {
                DocumentBeforeSave(doc, ref saveAsUI, ref cancel);
            }
            if (!cancel)
            {
                doc.Write(doc.FullName, null);
            }
        }

        internal void Print(Document doc, int controlId)
        {
            CommandBarButton button = (CommandBarButton)CommandBars.FindControl(null, controlId, null, null);
            if (button.Execute())
            {
                return;
            }
            object timeOut = null;
            if (controlId == PrintDialogControlId && Dialogs[WdWordDialog.wdDialogFilePrint].Show(ref timeOut) == 0)
            {
                return;
            }
            bool cancel = false;
            if (DocumentBeforePrint != null)
            {
                DocumentBeforePrint(doc, ref cancel);
            }
            if (!cancel)
            {
                doc.Print();
            }
        }

        internal void QuitFromWindow()
        {
            object no = false, missing = Type.Missing;
            Quit(ref no, ref missing, ref missing);
        }
    }

    /// <summary>
    /// Application options.
    /// </summary>
    public class Options
    {
        /// <summary>
        /// Minutes between automatic saves (the stand-in does not save automatically).
        /// </summary>
        public int SaveInterval { get; set; }
    }

    /// <summary>
    /// Built-in dialogs.
    /// </summary>
    public class Dialogs
    {
        /// <summary>
        /// The dialog of that kind.
        /// </summary>
        public Dialog this[WdWordDialog index]
        {
            get { return new Dialog(); }
        }
    }

    /// <summary>
    /// A built-in dialog: the print dialog asks whether to print.
    /// </summary>
    public class Dialog
    {
        /// <summary>
        /// Shows the dialog; -1 for OK, 0 for Cancel.
        /// </summary>
        public int Show(ref object TimeOut)
        {
            return MessageBox.Show("Print the document?", "Print", MessageBoxButtons.OKCancel) == DialogResult.OK ? -1 : 0;
        }
    }

    /// <summary>
    /// The open documents.
    /// </summary>
    public class Documents
    {
        private Application application;

        internal List<Document> List = new List<Document>();
        internal Document Active;

        internal Documents(Application app)
        {
            application = app;
        }

        /// <summary>
        /// A new, unsaved document: empty, or a copy of the template file (text, variables and pictures).
        /// </summary>
        public Document Add(ref object Template, ref object NewTemplate, ref object DocumentType, ref object Visible)
        {
            Document doc = new Document(application, application.NextName(), null);
            if (Template is string && ((string)Template).Length > 0)
            {
                doc.Load(Path.GetFullPath((string)Template));
            }
            return Opened(doc);
        }

        /// <summary>
        /// Opens a document file.
        /// </summary>
        public Document Open(ref object FileName, ref object ConfirmConversions, ref object ReadOnly, ref object AddToRecentFiles,
            ref object PasswordDocument, ref object PasswordTemplate, ref object Revert, ref object WritePasswordDocument,
            ref object WritePasswordTemplate, ref object Format, ref object Encoding, ref object Visible, ref object OpenAndRepair,
            ref object DocumentDirection, ref object NoEncodingDialog, ref object XMLTransform)
        {
            string path = Path.GetFullPath((string)FileName);
            Document doc = new Document(application, Path.GetFileName(path), path);
            doc.Load(path);
            return Opened(doc);
        }

        private Document Opened(Document doc)
        {
            List.Add(doc);
            Active = doc;
            doc.Saved = true;
            doc.UpdateWindow();
            return doc;
        }

        internal void Closed(Document doc)
        {
            List.Remove(doc);
            if (Active == doc)
            {
                Active = List.Count > 0 ? List[List.Count - 1] : null;
            }
        }
    }

    /// <summary>
    /// The members of a document.
    /// </summary>
    public class _Document
    {
        internal const string VariablesHeader = "[DOCUMENT VARIABLES]";
        internal const string PicturesHeader = "[PICTURES]";
        internal static readonly Regex FieldPattern = new Regex(@"\{ DOCVARIABLE (.*?) \}");
        internal static readonly Regex PicturePattern = new Regex(@"\{ PICTURE (\w+) \}");

        internal string Body = string.Empty;
        internal Dictionary<string, string> VariableValues = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        internal Dictionary<string, InlineShape> Pictures = new Dictionary<string, InlineShape>();
        internal StandInWindow Form;
        private Application application;
        private string path;
        private bool closing;
        private Microsoft.Office.Core.DocumentProperties properties = new Microsoft.Office.Core.DocumentProperties();

        internal _Document(Application app, string name, string fullPath)
        {
            application = app;
            Name = name;
            path = fullPath;
            ActiveWindow = new Window((Document)this);
        }

        /// <summary>
        /// File name (without folder).
        /// </summary>
        public string Name { get; private set; }

        /// <summary>
        /// Path of the file, or the name while the document was never saved.
        /// </summary>
        public string FullName
        {
            get { return path ?? Name; }
        }

        /// <summary>
        /// False once the document changed after it was opened or saved.
        /// </summary>
        public bool Saved { get; set; }

        /// <summary>
        /// The application.
        /// </summary>
        public Application Application
        {
            get { return application; }
        }

        /// <summary>
        /// The document's window.
        /// </summary>
        public Window ActiveWindow { get; private set; }

        /// <summary>
        /// Makes it the active document, its window in front.
        /// </summary>
        public void Activate()
        {
            ActiveWindow.Activate();
        }

        /// <summary>
        /// Custom properties (a DocumentProperties).
        /// </summary>
        public object CustomDocumentProperties
        {
            get { return properties; }
        }

        /// <summary>
        /// Document variables.
        /// </summary>
        public Variables Variables
        {
            get { return new Variables(this); }
        }

        /// <summary>
        /// DOCVARIABLE fields.
        /// </summary>
        public Fields Fields
        {
            get { return new Fields(this); }
        }

        /// <summary>
        /// Pictures.
        /// </summary>
        public InlineShapes InlineShapes
        {
            get { return Content.InlineShapes; }
        }

        /// <summary>
        /// The whole text.
        /// </summary>
        public Range Content
        {
            get { return new Range(this, 0, int.MaxValue); }
        }

        /// <summary>
        /// A part of the text.
        /// </summary>
        public Range Range(ref object Start, ref object End)
        {
            return new Range(this, Convert.ToInt32(Start), Convert.ToInt32(End));
        }

        /// <summary>
        /// Writes the document file (or HTML for wdFormatFilteredHTML) and, as a document, takes its name.
        /// </summary>
        public void SaveAs(ref object FileName, ref object FileFormat, ref object LockComments, ref object Password,
            ref object AddToRecentFiles, ref object WritePassword, ref object ReadOnlyRecommended, ref object EmbedTrueTypeFonts,
            ref object SaveNativePictureFormat, ref object SaveFormsData, ref object SaveAsAOCELetter, ref object Encoding,
            ref object InsertLineBreaks, ref object AllowSubstitutions, ref object LineEnding, ref object AddBiDiMarks)
        {
            Write(FileName as string ?? FullName, FileFormat);
        }

        /// <summary>
        /// Prints: writes the text, with field values, to a new file in the printer folder.
        /// </summary>
        public void PrintOut(ref object Background, ref object Append, ref object Range, ref object OutputFileName, ref object From,
            ref object To, ref object Item, ref object Copies, ref object Pages, ref object PageType, ref object PrintToFile,
            ref object Collate, ref object ActivePrinterMacGX, ref object ManualDuplexPrint, ref object PrintZoomColumn,
            ref object PrintZoomRow, ref object PrintZoomPaperWidth, ref object PrintZoomPaperHeight)
        {
            Print();
        }

        internal void Write(string name, object format)
        {
            string file = System.IO.Path.GetFullPath(name);
            TakeText();
            if (format is WdSaveFormat && (WdSaveFormat)format == WdSaveFormat.wdFormatFilteredHTML)
            {
                File.WriteAllText(file, ToHtml(file), new UTF8Encoding(false));
                return;
            }
            File.WriteAllText(file, ToFileText(), new UTF8Encoding(false));
            path = file;
            Name = System.IO.Path.GetFileName(file);
            Saved = true;
            if (Form != null)
            {
                Form.SetTitle(Name);
            }
        }

        internal void Print()
        {
            TakeText();
            string folder = Environment.GetEnvironmentVariable("OFFICE_STUB_PRINTER");
            if (string.IsNullOrEmpty(folder))
            {
                folder = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "OfficeStandIn-Printer");
            }
            Directory.CreateDirectory(folder);
            string name = System.IO.Path.Combine(folder, DateTime.Now.ToString("yyyyMMdd-HHmmss-fff ") + System.IO.Path.GetFileNameWithoutExtension(Name));
            string file = name + ".txt";
            for (int i = 2; File.Exists(file); i++)
            {
                file = name + " " + i + ".txt";
            }
            File.WriteAllText(file, ResultText(), new UTF8Encoding(false));
        }

        /// <summary>
        /// Closes the document (its window too) without saving.
        /// </summary>
        public void Close(ref object SaveChanges, ref object OriginalFormat, ref object RouteDocument)
        {
            CloseDocument();
        }

        internal void CloseDocument()
        {
            if (closing)
            {
                return;
            }
            closing = true;
            application.Documents.Closed((Document)this);
            if (Form != null)
            {
                Form.CloseWindow();
                Form = null;
            }
        }

        /// <summary>
        /// The text with every field shown as its variable's value and pictures as their alternative text.
        /// </summary>
        internal string ResultText()
        {
            string text = FieldPattern.Replace(Body, delegate(Match m) { return VariableValue(m.Groups[1].Value); });
            return PicturePattern.Replace(text, delegate(Match m) { return "[picture: " + Picture(m.Groups[1].Value).AlternativeText + "]"; });
        }

        internal string VariableValue(string name)
        {
            string value;
            return VariableValues.TryGetValue(name, out value) ? value : string.Empty;
        }

        internal InlineShape Picture(string id)
        {
            InlineShape shape;
            return Pictures.TryGetValue(id, out shape) ? shape : new InlineShape(this, id, string.Empty, new byte[0]);
        }

        internal InlineShape AddPicture(string altText, byte[] bytes)
        {
            InlineShape shape = new InlineShape(this, Guid.NewGuid().ToString("N").Substring(0, 8), altText, bytes);
            Pictures[shape.Id] = shape;
            return shape;
        }

        /// <summary>
        /// Marks the document changed and shows the new text, the caret at the position given (else at the start).
        /// </summary>
        internal void Changed(int caret = 0)
        {
            Saved = false;
            if (Form != null)
            {
                Form.SetText(Body, caret);
            }
        }

        /// <summary>
        /// Takes over what the person typed in the window.
        /// </summary>
        internal void TakeText()
        {
            string text = Form != null ? Form.GetText() : null;
            if (text != null)
            {
                Body = text;
            }
        }

        internal void Load(string file)
        {
            string[] lines = File.ReadAllText(file, System.Text.Encoding.UTF8).Replace("\r\n", "\n").Split('\n');
            int bodyEnd = Array.IndexOf(lines, VariablesHeader);
            if (bodyEnd < 0)
            {
                bodyEnd = Array.IndexOf(lines, PicturesHeader);
            }
            if (bodyEnd < 0)
            {
                bodyEnd = lines[lines.Length - 1].Length == 0 ? lines.Length - 1 : lines.Length;
            }
            Body = string.Join("\n", lines, 0, Math.Max(bodyEnd, 0));
            string section = null;
            for (int i = bodyEnd; i < lines.Length; i++)
            {
                string line = lines[i];
                int equals = line.IndexOf('=');
                if (line == VariablesHeader || line == PicturesHeader)
                {
                    section = line;
                }
                else if (equals > 0 && section == VariablesHeader)
                {
                    VariableValues[Unescape(line.Substring(0, equals))] = Unescape(line.Substring(equals + 1));
                }
                else if (equals > 0 && section == PicturesHeader)
                {
                    string[] parts = line.Substring(equals + 1).Split('|');
                    string id = line.Substring(0, equals);
                    Pictures[id] = new InlineShape(this, id, Unescape(parts[0]), Convert.FromBase64String(parts[parts.Length - 1]));
                }
            }
        }

        private string ToFileText()
        {
            StringBuilder text = new StringBuilder(Body).Append('\n');
            if (VariableValues.Count > 0)
            {
                text.Append(VariablesHeader).Append('\n');
                foreach (KeyValuePair<string, string> pair in VariableValues)
                {
                    text.Append(Escape(pair.Key)).Append('=').Append(Escape(pair.Value)).Append('\n');
                }
            }
            if (Pictures.Count > 0)
            {
                text.Append(PicturesHeader).Append('\n');
                foreach (InlineShape shape in Pictures.Values)
                {
                    if (Body.IndexOf(shape.Marker, StringComparison.Ordinal) < 0)
                    {
                        continue;
                    }
                    text.Append(shape.Id).Append('=').Append(Escape(shape.AlternativeText).Replace("|", " "))
                        .Append('|').Append(Convert.ToBase64String(shape.Bytes)).Append('\n');
                }
            }
            return text.ToString();
        }

        private string ToHtml(string file)
        {
            string folderName = System.IO.Path.GetFileNameWithoutExtension(file) + "_files";
            string text = System.Net.WebUtility.HtmlEncode(FieldPattern.Replace(Body, delegate(Match m) { return VariableValue(m.Groups[1].Value); }));
            text = PicturePattern.Replace(text, delegate(Match m)
            {
                InlineShape shape = Picture(m.Groups[1].Value);
                string folder = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(file), folderName);
                Directory.CreateDirectory(folder);
                File.WriteAllBytes(System.IO.Path.Combine(folder, shape.Id + ".png"), shape.Bytes);
                return "<img src=\"" + folderName + "/" + shape.Id + ".png\" alt=\"" + System.Net.WebUtility.HtmlEncode(shape.AlternativeText) + "\">";
            });
            return "<html>\n<body>\n<p>" + text.Replace("\f", "</p>\n<hr>\n<p>").Replace("\n", "<br>\n") + "</p>\n</body>\n</html>\n";
        }

        private static string Escape(string text)
        {
            return text.Replace("\\", "\\\\").Replace("\r", string.Empty).Replace("\n", "\\n");
        }

        private static string Unescape(string text)
        {
            return Regex.Replace(text, @"\\(.)", delegate(Match m) { return m.Groups[1].Value == "n" ? "\n" : m.Groups[1].Value; });
        }

        /// <summary>
        /// Shows or hides the window as the application is visible or not.
        /// </summary>
        internal void UpdateWindow()
        {
            if (application.Visible && Form == null)
            {
                Form = StandInWindow.Open(Name, Body, true);
                Form.TextEdited += delegate { Saved = false; };
                Form.FormClosed += delegate
                {
                    if (closing)
                    {
                        return;
                    }
                    Form = null;
                    CloseDocument();
                    if (application.Documents.List.Count == 0)
                    {
                        application.QuitFromWindow();
                    }
                };
                ShowButtons();
            }
            else if (!application.Visible && Form != null)
            {
                StandInWindow form = Form;
                TakeText();
                Form = null;
                form.CloseWindow();
            }
        }

        /// <summary>
        /// Shows Save, Print, Print..., Quit and the buttons of the "Menu Bar" in the window.
        /// </summary>
        internal void ShowButtons()
        {
            if (Form == null)
            {
                return;
            }
            Document doc = (Document)this;
            List<KeyValuePair<string, MethodInvoker>> list = new List<KeyValuePair<string, MethodInvoker>>();
            list.Add(new KeyValuePair<string, MethodInvoker>("Save", delegate { application.Save(doc); }));
            list.Add(new KeyValuePair<string, MethodInvoker>("Print", delegate { application.Print(doc, Application.PrintControlId); }));
            list.Add(new KeyValuePair<string, MethodInvoker>("Print...", delegate { application.Print(doc, Application.PrintDialogControlId); }));
            list.Add(new KeyValuePair<string, MethodInvoker>("Quit", delegate { application.QuitFromWindow(); }));
            AddButtons(list, application.CommandBars["Menu Bar"].Controls);
            Form.SetButtons(list);
        }

        private void AddButtons(List<KeyValuePair<string, MethodInvoker>> list, CommandBarControls controls)
        {
            foreach (CommandBarControl control in controls.Items)
            {
                CommandBarButton button = control as CommandBarButton;
                if (control is CommandBarPopup)
                {
                    AddButtons(list, ((CommandBarPopup)control).Controls);
                }
                else if (button != null && button.Id != Application.PrintDialogControlId)
                {
                    list.Add(new KeyValuePair<string, MethodInvoker>(button.Caption ?? button.Tag ?? "Button", delegate
                    {
                        Activate();
                        button.Execute();
                    }));
                }
            }
        }
    }

    /// <summary>
    /// A document.
    /// </summary>
    public class Document : _Document
    {
        internal Document(Application app, string name, string fullPath)
            : base(app, name, fullPath)
        {
        }
    }

    /// <summary>
    /// A document's window.
    /// </summary>
    public class Window
    {
        internal Window(Document doc)
        {
            Document = doc;
        }

        /// <summary>
        /// The document shown.
        /// </summary>
        public Document Document { get; private set; }

        /// <summary>
        /// Makes its document the active one and brings the window to the front.
        /// </summary>
        public void Activate()
        {
            Document.Application.Documents.Active = Document;
            if (Document.Form != null)
            {
                Document.Form.BringUp();
            }
        }
    }

    /// <summary>
    /// The caret of a document: in a visible window, where the person put it; else the end of the text.
    /// </summary>
    public class Selection
    {
        private Document document;

        internal Selection(Document doc)
        {
            document = doc;
        }

        /// <summary>
        /// The selected part of the text.
        /// </summary>
        public Range Range
        {
            get
            {
                int start = int.MaxValue, length = 0;
                if (document.Form != null)
                {
                    document.Form.GetSelection(out start, out length);
                }
                return new Range(document, start, start + length);
            }
        }
    }
}
