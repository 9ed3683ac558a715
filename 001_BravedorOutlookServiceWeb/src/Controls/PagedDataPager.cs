/*
 * A WinForms user control holds a current page and a page count, and keeps a label and four
 * navigation buttons in step with them. Every page change, from a button or from code, passes
 * through the CurrentPage setter, which redraws through UpdateDisplay and then raises
 * PagerUpdated. Setting TotalPages only redraws. The button handlers do no range checks of their
 * own; UpdateDisplay disables a button whenever its move would lead outside 1 to TotalPages.
 */
using System;
using System.Windows.Forms;

namespace Bravedor.Outlook.Service.Web.Controls
{
    /// <summary>
    /// Pager for a list shown a page at a time: first, previous, next and last buttons around a
    /// "page x of y" text. Page numbers start at 1; CurrentPage 0 means no page is shown.
    /// </summary>
    public class PagedDataPager : UserControl
    {
        private int totalPages;
        private int currentPage;

        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.Button firstButton;
        private System.Windows.Forms.Button previousButton;
        private System.Windows.Forms.Label pageLabel;
        private System.Windows.Forms.Button nextButton;
        private System.Windows.Forms.Button lastButton;

        /// <summary>
        /// Raised when CurrentPage changes, whether by a button or by setting the property.
        /// </summary>
        public event EventHandler PagerUpdated;

        public PagedDataPager()
        {
            InitializeComponent();
            // Both fields start at zero, so the first draw shows "0 / 0" with every button
            // disabled.
            UpdateDisplay();
        }

        /// <summary>
        /// Number of pages there are to page through.
        /// </summary>
        public int TotalPages
        {
            get { return this.totalPages; }
            set
            {
                this.totalPages = value;
                // This only redraws: CurrentPage keeps its value and PagerUpdated is not raised.
                UpdateDisplay();
            }
        }

        /// <summary>
        /// Page on display, from 1 to TotalPages, or 0 when there is none.
        /// </summary>
        public int CurrentPage
        {
            get { return this.currentPage; }
            set
            {
                // Setting the same page again does nothing, so there is no redraw and no event.
                if (this.currentPage != value)
                {
                    this.currentPage = value;
                    // The display is updated before the event is raised, so handlers see the label
                    // and buttons already showing the new page.
                    UpdateDisplay();
                    if (PagerUpdated != null)
                    {
                        PagerUpdated(this, EventArgs.Empty);
                    }
                }
            }
        }

        /// <summary>
        /// Shows the page text and enables only the buttons that lead to another page.
        /// </summary>
        private void UpdateDisplay()
        {
            this.pageLabel.Text = string.Format("{0} / {1}", this.currentPage, this.totalPages);
            // Example: page 1 of 5 disables first and previous and enables next and last; page 5
            // of 5 is the reverse.
            this.firstButton.Enabled = this.previousButton.Enabled = this.currentPage > 1;
            this.nextButton.Enabled = this.lastButton.Enabled = this.currentPage < this.totalPages;
        }

        private void firstButton_Click(object sender, EventArgs e)
        {
            // Going through the property gives the same redraw and event as any other page change.
            CurrentPage = 1;
        }

        private void previousButton_Click(object sender, EventArgs e)
        {
            CurrentPage = this.currentPage - 1;
        }

        private void nextButton_Click(object sender, EventArgs e)
        {
            CurrentPage = this.currentPage + 1;
        }

        private void lastButton_Click(object sender, EventArgs e)
        {
            // With TotalPages 0 this would set page 0, but the button is disabled then because 0 <
            // 0 is false.
            CurrentPage = this.totalPages;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        private void InitializeComponent()
        {
            this.firstButton = new System.Windows.Forms.Button();
            this.previousButton = new System.Windows.Forms.Button();
            this.pageLabel = new System.Windows.Forms.Label();
            this.nextButton = new System.Windows.Forms.Button();
            this.lastButton = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // firstButton
            // 
            this.firstButton.Image = global::Bravedor.Outlook.Service.Web.Properties.Resources.first;
            this.firstButton.Location = new System.Drawing.Point(0, 2);
            this.firstButton.Name = "firstButton";
            this.firstButton.Size = new System.Drawing.Size(30, 23);
            this.firstButton.TabIndex = 0;
            this.firstButton.Text = "|<";
            this.firstButton.Click += new System.EventHandler(this.firstButton_Click);
            // 
            // previousButton
            // 
            this.previousButton.Image = global::Bravedor.Outlook.Service.Web.Properties.Resources.previous;
            this.previousButton.Location = new System.Drawing.Point(32, 2);
            this.previousButton.Name = "previousButton";
            this.previousButton.Size = new System.Drawing.Size(30, 23);
            this.previousButton.TabIndex = 1;
            this.previousButton.Text = "<";
            this.previousButton.Click += new System.EventHandler(this.previousButton_Click);
            // 
            // pageLabel
            // 
            this.pageLabel.Location = new System.Drawing.Point(64, 2);
            this.pageLabel.Name = "pageLabel";
            this.pageLabel.Size = new System.Drawing.Size(80, 23);
            this.pageLabel.TabIndex = 2;
            this.pageLabel.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // nextButton
            // 
            this.nextButton.Image = global::Bravedor.Outlook.Service.Web.Properties.Resources.next;
            this.nextButton.Location = new System.Drawing.Point(146, 2);
            this.nextButton.Name = "nextButton";
            this.nextButton.Size = new System.Drawing.Size(30, 23);
            this.nextButton.TabIndex = 3;
            this.nextButton.Text = ">";
            this.nextButton.Click += new System.EventHandler(this.nextButton_Click);
            // 
            // lastButton
            // 
            this.lastButton.Image = global::Bravedor.Outlook.Service.Web.Properties.Resources.last;
            this.lastButton.Location = new System.Drawing.Point(178, 2);
            this.lastButton.Name = "lastButton";
            this.lastButton.Size = new System.Drawing.Size(30, 23);
            this.lastButton.TabIndex = 4;
            this.lastButton.Text = ">|";
            this.lastButton.Click += new System.EventHandler(this.lastButton_Click);
            // 
            // PagedDataPager
            // 
            this.Controls.Add(this.firstButton);
            this.Controls.Add(this.previousButton);
            this.Controls.Add(this.pageLabel);
            this.Controls.Add(this.nextButton);
            this.Controls.Add(this.lastButton);
            this.Name = "PagedDataPager";
            this.Size = new System.Drawing.Size(210, 27);
            this.ResumeLayout(false);
        }

        #endregion
    }
}
