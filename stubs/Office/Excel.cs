// Stand-in for Microsoft Office: Excel (Microsoft.Office.Interop.Excel), in-process, created with new.
// A workbook is kept as the bytes of its file. With Visible = true each open workbook has a window with
// Save (raises WorkbookBeforeSave, then writes the file unless cancelled) and Quit.
using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Office.StandIn;

namespace Microsoft.Office.Interop.Excel
{
    /// <summary>
    /// Raised before a workbook is saved from its window.
    /// </summary>
    public delegate void AppEvents_WorkbookBeforeSaveEventHandler(Workbook Wb, bool SaveAsUI, ref bool Cancel);

    /// <summary>
    /// The Excel application.
    /// </summary>
    public class Application
    {
        private Workbooks workbooks;
        private bool visible;

        /// <summary>
        /// Starts a hidden Excel.
        /// </summary>
        public Application()
        {
            workbooks = new Workbooks(this);
        }

        /// <summary>
        /// Raised before a workbook is saved from its window.
        /// </summary>
        public event AppEvents_WorkbookBeforeSaveEventHandler WorkbookBeforeSave;

        /// <summary>
        /// The open workbooks.
        /// </summary>
        public Workbooks Workbooks
        {
            get { return workbooks; }
        }

        /// <summary>
        /// Showing the application shows a window per open workbook.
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
                foreach (Workbook wb in workbooks.List)
                {
                    wb.UpdateWindow();
                }
            }
        }

        /// <summary>
        /// Handle of the last workbook's window (0 when hidden).
        /// </summary>
        public int Hwnd
        {
            get
            {
                Workbook wb = workbooks.List.Count > 0 ? workbooks.List[workbooks.List.Count - 1] : null;
                return wb != null && wb.Form != null ? wb.Form.WindowHandle : 0;
            }
        }

        /// <summary>
        /// Closes every workbook without saving.
        /// </summary>
        public void Quit()
        {
            foreach (Workbook wb in workbooks.List.ToArray())
            {
                wb.Close();
            }
        }

        internal void Save(Workbook wb)
        {
            bool cancel = false;
            if (WorkbookBeforeSave != null)
            {
                WorkbookBeforeSave(wb, false, ref cancel);
            }
            if (!cancel)
            {
                wb.SaveCopyAs(wb.FullName);
                wb.Saved = true;
            }
        }
    }

    /// <summary>
    /// The open workbooks.
    /// </summary>
    public class Workbooks
    {
        private Application application;

        internal List<Workbook> List = new List<Workbook>();

        internal Workbooks(Application app)
        {
            application = app;
        }

        /// <summary>
        /// Number of open workbooks.
        /// </summary>
        public int Count
        {
            get { return List.Count; }
        }

        /// <summary>
        /// Opens a workbook file (the further options are ignored).
        /// </summary>
        public Workbook Open(string Filename, params object[] options)
        {
            Workbook wb = new Workbook(application, Path.GetFullPath(Filename));
            List.Add(wb);
            wb.UpdateWindow();
            return wb;
        }
    }

    /// <summary>
    /// A workbook, kept as the bytes of its file.
    /// </summary>
    public class Workbook
    {
        private Application application;
        private byte[] bytes;
        private Microsoft.Office.Core.DocumentProperties properties = new Microsoft.Office.Core.DocumentProperties();

        internal StandInWindow Form;

        internal Workbook(Application app, string path)
        {
            application = app;
            FullName = path;
            bytes = File.ReadAllBytes(path);
            Saved = true;
        }

        /// <summary>
        /// Path of the file.
        /// </summary>
        public string FullName { get; private set; }

        /// <summary>
        /// File name.
        /// </summary>
        public string Name
        {
            get { return Path.GetFileName(FullName); }
        }

        /// <summary>
        /// False once the workbook changed.
        /// </summary>
        public bool Saved { get; set; }

        /// <summary>
        /// Custom properties (a DocumentProperties).
        /// </summary>
        public object CustomDocumentProperties
        {
            get { return properties; }
        }

        /// <summary>
        /// Writes the workbook to a file, keeping its own path.
        /// </summary>
        public void SaveCopyAs(object Filename)
        {
            File.WriteAllBytes(Convert.ToString(Filename), bytes);
        }

        internal void Close()
        {
            application.Workbooks.List.Remove(this);
            if (Form != null)
            {
                StandInWindow form = Form;
                Form = null;
                form.CloseWindow();
            }
        }

        internal void UpdateWindow()
        {
            if (application.Visible && Form == null)
            {
                Form = StandInWindow.OpenFile(FullName, bytes.Length, delegate { application.Save(this); }, application.Quit, delegate
                {
                    Form = null;
                    Close();
                });
            }
        }
    }
}
