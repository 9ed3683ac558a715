using System;
using System.Collections;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Text;
using WORD = Microsoft.Office.Interop.Word;

namespace Bravedor.Framework.MailMerge
{
    /// <summary>
    /// Merges a Word template with the contacts of a data source and delivers the documents as the merge
    ///   information says: one open document holding every contact (Save), one e-mail a contact (Email)
    ///   or one printed document a contact (Printer). A quote merge adds the quote to each contact's part.
    /// The template's merge fields are DOCVARIABLE fields on document variables named "[ACTFIELD]" + field
    ///   ("L:" + field for its label, "MY:" + field for the user's own record); its pictures whose alternative
    ///   text is "[ACTPICTUREFIELD]" + field are replaced by that field's image. A quote template's fields
    ///   "BRAVEDOR:QuoteNumber" and "BRAVEDOR:QuoteProducts" (a line a product) receive the quote.
    /// </summary>
    public class MSWordMailMergeManager
    {
        private const string DOCVARIABLE_InsertedFieldPrefix = "[ACTFIELD]";
        private const string DOCVARIABLE_InsertedPictureFieldPrefix = "[ACTPICTUREFIELD]";
        private const string LABEL_FIELD_PREFIX = "L:";
        private const string MYRECORD_FIELD_PREFIX = "MY:";
        private const string DOCVARIABLE_BRAVEDORDocumentID = "BRAVEDOR:DocumentId";
        private const string DOCVARIABLE_ISQuoteDocument = "BRAVEDOR:ISQUOTEDOCUMENT";
        private const string DOCVARIABLE_QuoteNumber = "BRAVEDOR:QuoteNumber";
        private const string DOCVARIABLE_QuoteProducts = "BRAVEDOR:QuoteProducts";

        /// <summary>
        /// The merged documents left open, by their "BRAVEDOR:DocumentId" variable: DocumentContact values.
        /// </summary>
        public Hashtable openDocuments = new Hashtable();

        private IMailMergeDataSource dataSource;
        private IMailMergeUI ui;
        private WORD.Application wordApp;
        private object oMissing = Type.Missing;

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="mergeDataSource">what to merge, with the field values</param>
        /// <param name="mergeUI">progress, cancelling, sending and history</param>
        public MSWordMailMergeManager(IMailMergeDataSource mergeDataSource, IMailMergeUI mergeUI)
        {
            this.dataSource = mergeDataSource;
            this.ui = mergeUI;
        }

        /// <summary>
        /// The Word application the merge runs in (started when first asked for).
        /// </summary>
        public WORD.Application WordApp
        {
            get
            {
                if (wordApp == null)
                {
                    wordApp = new WORD.Application();
                }
                return wordApp;
            }
        }

        /// <summary>
        /// Merges the template with every contact of the merge information, until the user cancels.
        /// A Save merge leaves the merged document open and active in a visible Word.
        /// </summary>
        /// <param name="templatePath">the template file</param>
        public void Merge(string templatePath)
        {
            IMailMergeInfo info = dataSource.MergeInfo;
            IQuoteMailMergeInfo quote = info as IQuoteMailMergeInfo;
            ui.TotalRecords = info.MergeContacts.Count;
            ui.CurrentRecord = 0;
            SetStatus(quote != null ? "QuoteMergeInitializeText" : "MailMergeInitializeText");

            WORD.Document merged = null;
            if (info.OutputType == OutputType.Save)
            {
                merged = WordApp.Documents.Add(ref oMissing, ref oMissing, ref oMissing, ref oMissing);
            }

            foreach (IMergeContact contact in info.MergeContacts)
            {
                if (ui.Cancelled)
                {
                    break;
                }
                ui.CurrentRecord++;
                SetStatus("MergeStatusText");

                WORD.Document doc = MergeContact(templatePath, contact, null);
                if (quote != null)
                {
                    SetStatus("QuoteOpeningTemplate");
                    WORD.Document quoteDoc = MergeContact(quote.QuoteTemplate, contact, quote);
                    SetStatus("AddingQuoteToDocText");
                    Append(doc, quoteDoc);
                    Close(quoteDoc);
                }

                switch (info.OutputType)
                {
                    case OutputType.Email:
                        SendEmail(doc, contact);
                        break;
                    case OutputType.Printer:
                        Print(doc, contact, info as IPrinterMailMergeInfo, templatePath);
                        break;
                    default:
                        Append(merged, doc);
                        break;
                }
                Close(doc);
            }

            if (info.OutputType == OutputType.Email)
            {
                ui.LastEmailSent();
            }
            if (merged != null)
            {
                string docId = Guid.NewGuid().ToString();
                object value = docId;
                merged.Variables.Add(DOCVARIABLE_BRAVEDORDocumentID, ref value);
                if (quote != null)
                {
                    value = bool.TrueString;
                    merged.Variables.Add(DOCVARIABLE_ISQuoteDocument, ref value);
                }
                openDocuments[docId] = new DocumentContact(info.MergeContacts);
                merged.Activate();
                WordApp.Visible = true;
            }
            SetStatus(ui.Cancelled ? "MergeCancelledText" : "MergeCompletedText");
        }

        /// <summary>
        /// Drops the merge's hold on Word; Word and its open documents stay.
        /// </summary>
        public void Release()
        {
            wordApp = null;
        }

        /// <summary>
        /// A file name in the temp folder, not yet taken, for a contact's document of a template.
        /// </summary>
        /// <param name="templateName">the template's name</param>
        /// <param name="contactName">the contact's name</param>
        /// <param name="extension">extension, with its dot</param>
        /// <returns>the full path</returns>
        public string GetTempSaveFileName(string templateName, string contactName, string extension)
        {
            string name = Path.GetFileNameWithoutExtension(templateName);
            if (!string.IsNullOrEmpty(contactName))
            {
                name += " - " + contactName;
            }
            foreach (char c in Path.GetInvalidFileNameChars())
            {
                name = name.Replace(c, '_');
            }
            string path = Path.Combine(Path.GetTempPath(), name + extension);
            for (int i = 2; File.Exists(path); i++)
            {
                path = Path.Combine(Path.GetTempPath(), name + " (" + i + ")" + extension);
            }
            return path;
        }

        /// <summary>
        /// A new document from the template with the contact's values (and the quote's) in place of its fields.
        /// </summary>
        private WORD.Document MergeContact(string templatePath, IMergeContact contact, IQuoteMailMergeInfo quote)
        {
            object template = templatePath;
            object visible = false;
            WORD.Document doc = WordApp.Documents.Add(ref template, ref oMissing, ref oMissing, ref visible);

            foreach (WORD.Variable variable in doc.Variables)
            {
                if (variable.Name.StartsWith(DOCVARIABLE_InsertedFieldPrefix, StringComparison.Ordinal))
                {
                    variable.Value = Convert.ToString(GetFieldValue(variable.Name.Substring(DOCVARIABLE_InsertedFieldPrefix.Length), contact));
                }
            }
            foreach (WORD.InlineShape shape in doc.InlineShapes)
            {
                if (shape.AlternativeText.StartsWith(DOCVARIABLE_InsertedPictureFieldPrefix, StringComparison.Ordinal))
                {
                    PlacePicture(doc, shape, contact);
                }
            }
            if (quote != null)
            {
                SetStatus("QuoteGeneratingProductList");
                StringBuilder products = new StringBuilder();
                foreach (IMailMergeProductInfo product in quote.ProductList)
                {
                    products.AppendFormat("{0}\t{1}\t{2}\t{3}\t{4}\n", product.Quantity, product.ItemNumber, product.Name,
                        product.AdjustedPrice.ToString(ui.CurrencyNumberFormat), product.Total.ToString(ui.CurrencyNumberFormat));
                }
                object number = quote.QuoteNumber, list = products.ToString().TrimEnd('\n');
                doc.Variables.Add(DOCVARIABLE_QuoteNumber, ref number);
                doc.Variables.Add(DOCVARIABLE_QuoteProducts, ref list);
            }
            doc.Fields.Update();
            doc.Fields.Unlink();
            return doc;
        }

        /// <summary>
        /// The value of a field name as a template names it: "L:" gives the label, "MY:" the user's own value.
        /// </summary>
        private object GetFieldValue(string name, IMergeContact contact)
        {
            if (name.StartsWith(LABEL_FIELD_PREFIX, StringComparison.Ordinal))
            {
                IMailMergeFieldDescriptor field = dataSource.GetFieldDescriptor(name.Substring(LABEL_FIELD_PREFIX.Length));
                return field.DisplayName ?? field.FieldName;
            }
            if (name.StartsWith(MYRECORD_FIELD_PREFIX, StringComparison.Ordinal))
            {
                return dataSource.GetFieldDescriptor(name.Substring(MYRECORD_FIELD_PREFIX.Length)).GetValue(dataSource.MyRecord);
            }
            return dataSource.GetFieldDescriptor(name).GetValue(contact);
        }

        /// <summary>
        /// Replaces a picture placeholder by the field's image, or removes it when there is none.
        /// </summary>
        private void PlacePicture(WORD.Document doc, WORD.InlineShape shape, IMergeContact contact)
        {
            Image image = GetFieldValue(shape.AlternativeText.Substring(DOCVARIABLE_InsertedPictureFieldPrefix.Length), contact) as Image;
            if (image == null)
            {
                shape.Delete();
                return;
            }
            string file = Path.GetTempFileName();
            image.Save(file, ImageFormat.Png);
            object linkToFile = false, saveWithDoc = true, range = shape.Range;
            WORD.InlineShape picture = doc.InlineShapes.AddPicture(file, ref linkToFile, ref saveWithDoc, ref range);
            picture.AlternativeText = shape.AlternativeText;
            File.Delete(file);
        }

        /// <summary>
        /// Adds a document at the end of another, after a page break (a form feed beginning a line).
        /// </summary>
        private void Append(WORD.Document target, WORD.Document source)
        {
            WORD.Range content = target.Content;
            if (content.Text.Length > 0)
            {
                content.InsertAfter("\n\f");
            }
            object end = target.Content.End;
            target.Range(ref end, ref end).FormattedText = source.Content.FormattedText;
        }

        /// <summary>
        /// Sends the contact the document as an HTML e-mail.
        /// </summary>
        private void SendEmail(WORD.Document doc, IMergeContact contact)
        {
            object file = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".htm");
            object format = WORD.WdSaveFormat.wdFormatFilteredHTML;
            doc.SaveAs(ref file, ref format, ref oMissing, ref oMissing, ref oMissing, ref oMissing, ref oMissing, ref oMissing,
                ref oMissing, ref oMissing, ref oMissing, ref oMissing, ref oMissing, ref oMissing, ref oMissing, ref oMissing);
            string body = File.ReadAllText((string)file);
            File.Delete((string)file);
            ui.SendEmail(contact, body);
        }

        /// <summary>
        /// Prints the document and, when asked, records the contact's history (with the document attached when asked).
        /// </summary>
        private void Print(WORD.Document doc, IMergeContact contact, IPrinterMailMergeInfo info, string templatePath)
        {
            object background = false;
            doc.PrintOut(ref background, ref oMissing, ref oMissing, ref oMissing, ref oMissing, ref oMissing, ref oMissing, ref oMissing,
                ref oMissing, ref oMissing, ref oMissing, ref oMissing, ref oMissing, ref oMissing, ref oMissing, ref oMissing,
                ref oMissing, ref oMissing);
            if (info == null || !info.RecordHistory)
            {
                return;
            }
            string attachment = string.Empty;
            if (info.AttachDocumentToContact)
            {
                string contactName = Convert.ToString(dataSource.GetContactFullNameCompositeFieldDescriptor().GetValue(contact));
                attachment = GetTempSaveFileName(templatePath, contactName, ".doc");
                object file = attachment;
                doc.SaveAs(ref file, ref oMissing, ref oMissing, ref oMissing, ref oMissing, ref oMissing, ref oMissing, ref oMissing,
                    ref oMissing, ref oMissing, ref oMissing, ref oMissing, ref oMissing, ref oMissing, ref oMissing, ref oMissing);
            }
            ui.CreateHistory(contact, info.Regarding, attachment, doc.Content.Text, SystemHistoryType.Letter);
        }

        private void Close(WORD.Document doc)
        {
            object saveChanges = false;
            doc.Close(ref saveChanges, ref oMissing, ref oMissing);
        }

        private void SetStatus(string key)
        {
            ui.DisplayStringKey = key;
            ui.SetStatus();
        }
    }
}
