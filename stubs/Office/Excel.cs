// Stand-in for Microsoft Office: Excel (Microsoft.Office.Interop.Excel), in-process, created with new.
// A workbook is kept as the bytes of its file. With Visible = true each open workbook has a window with
// Save (raises WorkbookBeforeSave, then writes the file unless cancelled) and Quit.
using System;
using System.Collections;
using System.Collections.Generic;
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
    public class Application : IFileApplication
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

        bool IFileApplication.Shown
        {
            get { return visible; }
        }

        IList IFileApplication.OpenFiles
        {
            get { return workbooks.List; }
        }

        void IFileApplication.Save(FileDocument doc)
        {
            Workbook wb = (Workbook)doc;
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
            return new Workbook(application, Filename);
        }
    }

    /// <summary>
    /// A workbook, kept as the bytes of its file.
    /// </summary>
    public class Workbook : FileDocument
    {
        internal Workbook(Application app, string path)
            : base(app, path)
        {
            Saved = true;
        }

        /// <summary>
        /// False once the workbook changed.
        /// </summary>
        public bool Saved { get; set; }

        /// <summary>
        /// Writes the workbook to a file, keeping its own path.
        /// </summary>
        public void SaveCopyAs(object Filename)
        {
            WriteCopy(Convert.ToString(Filename));
        }
    }
}
