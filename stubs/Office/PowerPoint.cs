// Stand-in for Microsoft Office: PowerPoint (Microsoft.Office.Interop.PowerPoint), in-process, created with new.
// A presentation is kept as the bytes of its file. With Visible = msoTrue each open presentation has a window
// with Save (raises PresentationBeforeSave, then writes the file unless cancelled) and Quit.
using System.Collections;
using System.Collections.Generic;
using Microsoft.Office.Core;
using Microsoft.Office.StandIn;

namespace Microsoft.Office.Interop.PowerPoint
{
    /// <summary>
    /// File formats.
    /// </summary>
    public enum PpSaveAsFileType
    {
        ppSaveAsDefault = 11
    }

    /// <summary>
    /// Raised before a presentation is saved from its window.
    /// </summary>
    public delegate void EApplication_PresentationBeforeSaveEventHandler(Presentation Pres, ref bool Cancel);

    /// <summary>
    /// The PowerPoint application.
    /// </summary>
    public class Application : IFileApplication
    {
        private Presentations presentations;
        private MsoTriState visible = MsoTriState.msoFalse;

        /// <summary>
        /// Starts a hidden PowerPoint.
        /// </summary>
        public Application()
        {
            presentations = new Presentations(this);
        }

        /// <summary>
        /// Raised before a presentation is saved from its window.
        /// </summary>
        public event EApplication_PresentationBeforeSaveEventHandler PresentationBeforeSave;

        /// <summary>
        /// The open presentations.
        /// </summary>
        public Presentations Presentations
        {
            get { return presentations; }
        }

        /// <summary>
        /// The presentation opened last.
        /// </summary>
        public Presentation ActivePresentation
        {
            get { return presentations.List.Count > 0 ? presentations.List[presentations.List.Count - 1] : null; }
        }

        /// <summary>
        /// Showing the application shows a window per open presentation.
        /// </summary>
        public MsoTriState Visible
        {
            get
            {
                return visible;
            }
            set
            {
                visible = value;
                foreach (Presentation pres in presentations.List)
                {
                    pres.UpdateWindow();
                }
            }
        }

        /// <summary>
        /// Handle of the active presentation's window (0 when hidden).
        /// </summary>
        public int HWND
        {
            get { return ActivePresentation != null && ActivePresentation.Form != null ? ActivePresentation.Form.WindowHandle : 0; }
        }

        /// <summary>
        /// Closes every presentation without saving.
        /// </summary>
        public void Quit()
        {
            foreach (Presentation pres in presentations.List.ToArray())
            {
                pres.Close();
            }
        }

        bool IFileApplication.Shown
        {
            get { return visible == MsoTriState.msoTrue; }
        }

        IList IFileApplication.OpenFiles
        {
            get { return presentations.List; }
        }

        void IFileApplication.Save(FileDocument doc)
        {
            Presentation pres = (Presentation)doc;
            bool cancel = false;
            if (PresentationBeforeSave != null)
            {
                PresentationBeforeSave(pres, ref cancel);
            }
            if (!cancel)
            {
                pres.SaveCopyAs(pres.FullName, PpSaveAsFileType.ppSaveAsDefault, MsoTriState.msoFalse);
            }
        }
    }

    /// <summary>
    /// The open presentations.
    /// </summary>
    public class Presentations
    {
        private Application application;

        internal List<Presentation> List = new List<Presentation>();

        internal Presentations(Application app)
        {
            application = app;
        }

        /// <summary>
        /// Number of open presentations.
        /// </summary>
        public int Count
        {
            get { return List.Count; }
        }

        /// <summary>
        /// Opens a presentation file.
        /// </summary>
        public Presentation Open(string FileName, MsoTriState ReadOnly = MsoTriState.msoFalse, MsoTriState Untitled = MsoTriState.msoFalse, MsoTriState WithWindow = MsoTriState.msoTrue)
        {
            return new Presentation(application, FileName);
        }
    }

    /// <summary>
    /// A presentation, kept as the bytes of its file.
    /// </summary>
    public class Presentation : FileDocument
    {
        internal Presentation(Application app, string path)
            : base(app, path)
        {
        }

        /// <summary>
        /// Writes the presentation to a file, keeping its own path.
        /// </summary>
        public void SaveCopyAs(string FileName, PpSaveAsFileType FileFormat, MsoTriState EmbedTrueTypeFonts)
        {
            WriteCopy(FileName);
        }
    }
}
