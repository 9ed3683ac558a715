namespace BRAVEDORMailMerger.Interfaces
{
    /// <summary>
    /// What the Office add-in calls on the mail merge program over .NET remoting.
    /// </summary>
    public interface IAPFWOfficeAddin
    {
        /// <summary>
        /// Tells whether the program answers.
        /// </summary>
        bool Test();

        /// <summary>
        /// Saves the document the add-in saved as clientFilename to the server under serverFilename.
        /// </summary>
        void Save(string clientFilename, string serverFilename);

        /// <summary>
        /// Records history for the contact of a merged document.
        /// </summary>
        void CreateContactHistory(string docId, string regarding, bool attach, string filename, string historyType);

        /// <summary>
        /// The regarding text of the quote being merged.
        /// </summary>
        string GetQuoteRegarding();

        /// <summary>
        /// Tells whether the document being edited is an attachment.
        /// </summary>
        bool IsAttachment();

        /// <summary>
        /// Tells the program whether a PowerPoint save is a Save As.
        /// </summary>
        void PowerPointSaveAs(bool saveas);
    }
}
