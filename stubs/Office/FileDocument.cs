// Stand-in for Microsoft Office: what an Excel workbook and a PowerPoint presentation share. The file is kept
// as the bytes it was opened with; while its application is visible it has a window with Save and Quit.
using System.Collections;
using System.IO;

namespace Microsoft.Office.StandIn
{
    /// <summary>
    /// The application of files kept as they are (Excel, PowerPoint).
    /// </summary>
    internal interface IFileApplication
    {
        /// <summary>
        /// True while the application shows its windows.
        /// </summary>
        bool Shown { get; }

        /// <summary>
        /// The open files.
        /// </summary>
        IList OpenFiles { get; }

        /// <summary>
        /// Saves a file as its window's Save does.
        /// </summary>
        void Save(FileDocument doc);

        /// <summary>
        /// Closes every file.
        /// </summary>
        void Quit();
    }

    /// <summary>
    /// An open file, kept as the bytes of its file.
    /// </summary>
    public class FileDocument
    {
        private IFileApplication application;
        private byte[] bytes;
        private Microsoft.Office.Core.DocumentProperties properties = new Microsoft.Office.Core.DocumentProperties();

        internal StandInWindow Form;

        /// <summary>
        /// Opens the file: reads it, adds it to the open files and shows its window when the application is visible.
        /// </summary>
        internal FileDocument(IFileApplication app, string path)
        {
            application = app;
            FullName = Path.GetFullPath(path);
            bytes = File.ReadAllBytes(FullName);
            application.OpenFiles.Add(this);
            UpdateWindow();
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
        /// Custom properties (a DocumentProperties).
        /// </summary>
        public object CustomDocumentProperties
        {
            get { return properties; }
        }

        /// <summary>
        /// Writes the kept bytes to a file.
        /// </summary>
        internal void WriteCopy(string path)
        {
            File.WriteAllBytes(path, bytes);
        }

        internal void Close()
        {
            application.OpenFiles.Remove(this);
            if (Form != null)
            {
                StandInWindow form = Form;
                Form = null;
                form.CloseWindow();
            }
        }

        internal void UpdateWindow()
        {
            if (application.Shown && Form == null)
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
