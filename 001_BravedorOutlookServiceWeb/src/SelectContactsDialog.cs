/*
 * Runs a modal WinForms dialog in which the user pages through contacts fetched from a web history
 * service and builds a list of contacts to attach, read afterwards through AttachContacts,
 * PrivateHistory and SelectedDatabaseItem. Pages of BATCH_SIZE contacts arrive in two ways.
 * GetBatchAsync and its company and group variants answer through completion handlers that accept
 * only the reply carrying the latest userState token. GetBatch fetches synchronously and keeps up
 * to MAX_CACHE pages in a hashtable keyed by database and page, and it discards that cache
 * whenever the search text, lookup type or sort differs from the last request. PopulateFromBatch
 * fills the left grid and pager with their handlers detached, graying contacts already held in
 * attachContacts. The add and remove handlers then move contacts between that hashtable, the right
 * grid and the gray or black colour of left rows.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using System.Diagnostics;

using Bravedor.Outlook.Service;
using Bravedor.Outlook.Service.Interfaces;
using Bravedor.Outlook.Service.Web.Controls;
using Bravedor.Outlook.Service.Web.OutlookHistoryService;
using Bravedor.Outlook.Service.Shared;

namespace Bravedor.Outlook.Service.Web
{
	/// <summary>
	/// Dialog box to allow the user to select the contacts linked to an email.
	/// </summary>
	public class SelectContactsDialog : System.Windows.Forms.Form
	{
		/// <summary>
		/// Contact list caches for faster display.
		/// </summary>
		Hashtable cache = new Hashtable();
		/// <summary>
		/// Keep a hash of attach contacts for fast lookups.
		/// </summary>
		Hashtable attachContacts = new Hashtable();
		/// <summary>
		/// Class to hold web request batches.
		/// </summary>
		private class WebRequestBatch
		{
			/// <summary>
			/// Nested holder for one page request and its reply. Contacts must be non-null before
			/// PopulateFromBatch enumerates it, even when the page is empty.
			/// </summary>
			private OutlookContact[] batch = null;
			/// <summary>
			/// 1-based position of the first contact on the page, sent as StartPostition and
			/// derived in the constructor from pageNumber and batchSize.
			/// </summary>
			private int startIndex;
			private int endIndex;
			/// <summary>
			/// Total count the service reports across all pages; PopulateFromBatch turns it into
			/// the pager's page count.
			/// </summary>
			private int totalContacts;
			private int batchSize;
			/// <summary>
			/// 1-based page number, reset to 0 by TotalContacts when the service reports no
			/// contacts; the pager then sits at page 0, where PagerUpdated sends no request.
			/// </summary>
			private int pageNumber;
            /// <summary>
            /// Search text and lookup type are sent with the request, and GetBatch compares both
            /// with the last request before trusting its cache.
            /// </summary>
            private string searchString;
            private ColumnLookupSortType lookupType;

			/// <summary>
			/// Default constructor
			/// </summary>
			private WebRequestBatch()
			{
			}

			/// <summary>
			/// constructors
			/// </summary>
			/// <param name="pageNumber"></param>
			/// <param name="batchSize"></param>
			public WebRequestBatch(int pageNumber, int batchSize)
                : this(pageNumber, batchSize, string.Empty, ColumnLookupSortType.Contact)
			{
			}

			/// <summary>
			/// Construtor
			/// </summary>
			/// <param name="pageNumber"></param>
			/// <param name="batchSize"></param>
			/// <param name="searchString"></param>
			/// <param name="lookupType"></param>
			public WebRequestBatch(int pageNumber, int batchSize, string searchString, ColumnLookupSortType lookupType)
			{
				this.pageNumber = pageNumber;
				// Example: page 3 with batches of 20 gives EndIndex 60 and StartIndex 41. The
				// add-all request uses page 1 with size -1, giving EndIndex -1 and StartIndex 1.
				this.endIndex = pageNumber * batchSize;
				this.startIndex = this.endIndex - batchSize + 1;
				this.batchSize = batchSize;
				this.lookupType = lookupType;
				this.searchString = searchString;
			}

			/// <summary>
			/// Start index
			/// </summary>
			public int StartIndex
			{
				get { return this.startIndex; }
			}

			/// <summary>
			/// end index
			/// </summary>
			public int EndIndex
			{
				get { return this.endIndex; }
			}

			/// <summary>
			/// batch
			/// </summary>
			public OutlookContact[] Contacts
			{
				set 
				{
					this.batch = value; 
				}
				get 
				{
					return this.batch; 
				}
			}

			/// <summary>
			/// Total numbert of contacts
			/// </summary>
			public int TotalContacts
			{
				set 
				{
					this.totalContacts = value;
					// An empty result moves the batch to page 0, so the pager shows no current
					// page; AddBatchToCache also skips batches whose total is zero.
					if (value == 0)
						this.pageNumber = 0;
				}
				get 
				{ 
					return this.totalContacts; 
				}
			}

			/// <summary>
			/// Batch size
			/// </summary>
			public int BatchSize
			{
				get { return this.batchSize; }
			}

			/// <summary>
			/// Current page
			/// </summary>
			public int PageNumber
			{
				get { return this.pageNumber; }
			}

			/// <summary>
			/// Optional search string
			/// </summary>
			public string SearchString
			{
				get 
				{
					// Null search text becomes an empty string, so neither the requests nor
					// GetBatch's comparison with the last search ever see null.
					if (searchString != null)
						return this.searchString; 
					return String.Empty;
				}
			}

			/// <summary>
			/// lookup type
			/// </summary>
			public ColumnLookupSortType LookupType
			{
				get { return this.lookupType; }
			}
		}

		/// <summary>
		/// Proxy used both synchronously (GetBatch, add all) and asynchronously. Its completion
		/// handlers are detached and reattached before each async call, so repeated calls leave one
		/// subscription each.
		/// </summary>
		private APFWHistoryService webService;
		private IServiceProvider services;
        /// <summary>
        /// Batch whose async request is outstanding. The contacts, company and group completion
        /// handlers all fill this one field, so a newer request replaces the batch an older reply
        /// would have filled.
        /// </summary>
        private WebRequestBatch asynBatch = null;
        /// <summary>
        /// Token of the latest contacts request of any kind (all, company or group). It is reset to
        /// null once a reply is handled or the load is cancelled.
        /// </summary>
        private object userState = null;
        /// <summary>
        /// Tokens for the company and group list requests that GetBatchAsync sends alongside each
        /// contacts request; their handlers check them the same way as userState.
        /// </summary>
        private object companyState = null;
        private object groupState = null;
        /// <summary>
        /// Last group list received; filterComboBox_SelectedIndexChanged builds the second combo
        /// box from it, or from companyList when companies are chosen.
        /// </summary>
        private OutlookGroup[] groupList;
        private int totGroups;
        private OutlookCompany[] companyList;
        private int totCompanies;
        private const ListSortDirection DEFAULT_SORT_ORDER = ListSortDirection.Ascending;
		/// <summary>
		/// Sort sent with every request; only SetSort changes it, from a column header click.
		/// </summary>
		private ListSortDirection sortOrder = DEFAULT_SORT_ORDER;
		private ColumnLookupSortType sortColumn = ColumnLookupSortType.Contact;
        /// <summary>
        /// Column names used to index cells and header glyphs. They must equal the Name values set
        /// in InitializeComponent, or the lookups fail.
        /// </summary>
        private string FROM_CONTACT_COLUMN_NAME = "contactColumn";
        private string FROM_COMPANY_COLUMN_NAME = "companyColumn";
        private string FROM_EMAIL_COLUMN_NAME = "EmailColumn";
        private string ATTACH_CONTACT_COLUMN_NAME = "contactColumnA";
        private string ATTACH_COMPANY_COLUMN_NAME = "companyColumnA";
        private string ATTACH_EMAIL_COLUMN_NAME = "emailColumnA";
		/// <summary>
		/// Modal progress dialog shown on first activation. It is closed by whichever contacts
		/// completion handler accepts a reply, or through its own Cancelled event.
		/// </summary>
		private LoadingContactsDialog loadingContacts;
        /// <summary>
        /// Encrypted connection text built by WebServiceHelper from wdi and passed to every service
        /// call. It and wdi are replaced together only when a database switch passes its logon
        /// test.
        /// </summary>
        private string databaseInfo;
        private WebDatabaseInfo wdi;
        /// <summary>
        /// Maximum number of batches in cache
        /// </summary>
        Int32 MAX_CACHE = 10;
        /// <summary>
        /// 20 contacts per page
        /// </summary>
        Int32 BATCH_SIZE = 20;
		/// <summary>
		/// Current private history checkbox state
		/// </summary>
		bool bPrivateHistory;
        /// <summary>
        /// Filled lazily by SelectedDatabaseItem or by a successful database switch; getCacheKey
        /// prefers it over wdi for the database part of the key.
        /// </summary>
        WebABDatabaseItem selectedDatabaseItem = null;
        
        /// <summary>
        /// Use to filter company or group for the initial call.
        /// </summary>
        bool bInitializing = true;

        /// <summary>
        /// Create a new contact when the person has been selected to start out with.
        /// </summary>
        bool createContactOnStart = false;

        /// <summary>
        /// Last requested batch, kept for sorting.
        /// </summary>
        private WebRequestBatch lastBatchRequest;
        /// <summary>
        /// Sort last drawn in the headers, recorded by SetupSortDisplay; GetBatch compares these
        /// with the current sort to decide whether cached pages still apply.
        /// </summary>
        private ColumnLookupSortType lastSortColumn;
        private ListSortDirection lastSortOrder;

        /// <summary>
        /// Contacts currently selected in the left grid, kept up to date by
        /// gridFrom_SelectionChanged. That handler visits only rows on the current page, so
        /// selections made on other pages stay here until buttonAddSelected_Click clears the list.
        /// </summary>
        List<OutlookContact> selectedContacts = new List<OutlookContact>();

        /// <summary>
        /// List of potentially pre-selected contacts.
        /// </summary>
        List<OutlookContact> preSelectContacts = new List<OutlookContact>();

        /// <summary>
        /// Rebuilt from groupList each time the group filter is chosen and added as the second
        /// box's items.
        /// </summary>
        List<GroupLiteWeb> selectedGroups = new List<GroupLiteWeb>();
        /// <summary>
        /// Hash search list for groups.
        /// </summary>
        Hashtable groups = new Hashtable();

        /// <summary>
        /// Rebuilt from companyList each time the company filter is chosen and added as the second
        /// box's items.
        /// </summary>
        List<CompanyLiteWeb> selectedCompanies = new List<CompanyLiteWeb>();
        /// <summary>
        /// Hash search list for companies.
        /// </summary>
        Hashtable companies = new Hashtable();

        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.TableLayoutPanel maintableLayoutPanel;
        private System.Windows.Forms.Label lblSelectFromContacts;
        private System.Windows.Forms.Label lblAttachTheseContacts;
        private System.Windows.Forms.Button buttonAddSelected;
        private System.Windows.Forms.Button buttonRemoveSelected;
        private System.Windows.Forms.Button buttonAddAll;
        private System.Windows.Forms.Button buttonRemoveAll;
        private System.Windows.Forms.TableLayoutPanel buttontableLayoutPanel;
        private System.Windows.Forms.Button btnOK;
        private System.Windows.Forms.Button btnCancel;
        private Bravedor.Outlook.Service.Web.Controls.PagedDataPager pagedDataPager1;
        private System.Windows.Forms.DataGridView gridAttach;
        private System.Windows.Forms.DataGridView gridFrom;
        private Bravedor.Outlook.Service.Shared.SelectBravedorDatabaseControl selectBravedorDatabaseControl;
        private System.Windows.Forms.CheckBox privateCheckBox;
        protected System.Windows.Forms.GroupBox selectFromGroupBox;
        private System.Windows.Forms.ComboBox filterComboBox;
        private System.Windows.Forms.ComboBox CompanyOrGroupComboBox;
        private System.Windows.Forms.Button btnNewContact;
        private System.Windows.Forms.Button searchBtn;
        private System.Windows.Forms.TextBox lookForTxt;
        private System.Windows.Forms.RadioButton rbCompany;
        private System.Windows.Forms.RadioButton rbContact;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.DataGridViewTextBoxColumn contactColumnA;
        private System.Windows.Forms.DataGridViewTextBoxColumn companyColumnA;
        private System.Windows.Forms.DataGridViewTextBoxColumn emailColumnA;
        private System.Windows.Forms.DataGridViewTextBoxColumn contactColumn;
        private System.Windows.Forms.DataGridViewTextBoxColumn companyColumn;
        private System.Windows.Forms.DataGridViewTextBoxColumn emailColumn;
        private System.Windows.Forms.DataGridViewTextBoxColumn EmailColumn;

		/// <summary>
		/// ctor
		/// </summary>
		/// <param name="services"></param>
		/// <param name="service"></param>
		/// <param name="databaseinfo"></param>
		/// <param name="selectedContactsIn"></param>
		/// <param name="createContactOnStart"></param>
		public SelectContactsDialog(
            IServiceProvider services,            
            APFWHistoryService service, 
            WebDatabaseInfo databaseinfo,
			OutlookContact[] selectedContactsIn,			
            bool createContactOnStart)
		{
			// Must run first, because the handlers and lookups below use the controls it creates.
			InitializeComponent();
			
			// constructor
            this.services = services;
            this.webService = service;
            WebServiceHelper webhelper = new WebServiceHelper(this.services);
            // Only the encrypted text is sent to the service; wdi keeps the info object for cache
            // keys and for reverting the database box.
            this.databaseInfo = webhelper.GetDBInfoStringEncrypted(databaseinfo);
            this.wdi = databaseinfo;
			this.Activated += new EventHandler(SelectContactsDialog_Activated);
			// PagerUpdated is wired here rather than in InitializeComponent. PopulateFromBatch
			// detaches and reattaches it around each pager update.
			this.pagedDataPager1.PagerUpdated += new EventHandler(pagedDataPager1_PagerUpdated);
			this.lookForTxt.KeyPress += new KeyPressEventHandler(lookForTxt_KeyPress);
            this.createContactOnStart = createContactOnStart;
            // The handler wired by InitializeComponent is detached while the box is loaded and
            // preselected, so filling the box does not run the logon test and reload.
            this.selectBravedorDatabaseControl.SelectedIndexChanged -= new EventHandler(selectBravedorDatabaseControl_SelectedIndexChanged);
            DatabaseControlHelper.LoadControl(this.selectBravedorDatabaseControl);
            // The box shows the database the dialog is opened for where it is listed.
            if (this.selectBravedorDatabaseControl.Items.Contains(databaseinfo))
                this.selectBravedorDatabaseControl.SelectedItem = databaseinfo;
            this.selectBravedorDatabaseControl.SelectedIndexChanged += new EventHandler(selectBravedorDatabaseControl_SelectedIndexChanged);
			
			// Reset to the same values as the field initializers.
			this.MAX_CACHE = 10;
			this.BATCH_SIZE = 20;

			// fill list from old collection.
            if (selectedContactsIn != null &&
                selectedContacts.Count == 0) {
				foreach (OutlookContact contact in selectedContactsIn)
				{
					if (contact != null)
					{
						// A contact with an ID already exists in the database and goes straight to
						// the attach list; one with an empty ID is sent with the first request in
						// GetBatchAsync.
						if (contact.ID != Guid.Empty)
							this.selectedContacts.Add(contact);
                        else
                            // Does not exist on the back end so, store it in the pre-select list for creating a new contact.
                            this.preSelectContacts.Add(contact);
					}
				}

				// Called with null sender and args: it copies selectedContacts into the attach
				// grid and clears them. The left grid is still empty here, so no row is grayed.
				this.buttonAddSelected_Click(null, null);
			}

			// Setup column display for sorting
			this.SetupSortDisplay();

			// load first batch
			this.GetBatchAsync(new WebRequestBatch(1, BATCH_SIZE));		
		}

        private void LoadDatabases()
        {
            DatabaseControlHelper.LoadControl(this.selectBravedorDatabaseControl);
        }

		/// <summary>
		/// Clears the glyph on all three left-grid columns, then sets it on the sort column only; a
		/// sort column other than Contact or Company puts it on the email column. It also records
		/// the sort that GetBatch compares against.
		/// </summary>
		private void SetupSortDisplay()
		{
			System.Windows.Forms.SortOrder order = ((SortOrder == ListSortDirection.Descending) == true) ? System.Windows.Forms.SortOrder.Ascending : System.Windows.Forms.SortOrder.Descending;

            gridFrom.Columns[FROM_CONTACT_COLUMN_NAME].HeaderCell.SortGlyphDirection = System.Windows.Forms.SortOrder.None;
            gridFrom.Columns[FROM_COMPANY_COLUMN_NAME].HeaderCell.SortGlyphDirection = System.Windows.Forms.SortOrder.None;
            gridFrom.Columns[FROM_EMAIL_COLUMN_NAME].HeaderCell.SortGlyphDirection = System.Windows.Forms.SortOrder.None;
			if (SortColumn == ColumnLookupSortType.Contact)
                gridFrom.Columns[FROM_CONTACT_COLUMN_NAME].HeaderCell.SortGlyphDirection = order;				
			else
				if (SortColumn == ColumnLookupSortType.Company)
                    gridFrom.Columns[FROM_COMPANY_COLUMN_NAME].HeaderCell.SortGlyphDirection = order;				
				else
                    gridFrom.Columns[FROM_EMAIL_COLUMN_NAME].HeaderCell.SortGlyphDirection = order;				

			// Set this here to prevent constant re-setup.
			this.lastSortColumn = SortColumn;
			this.lastSortOrder = SortOrder;
		}

		/// <summary>
		/// Returns Contact when rbContact is checked and Company in every other case, including
		/// when neither button is checked.
		/// </summary>
		private ColumnLookupSortType GetLookupType()
		{
            if (this.rbContact.Checked == true)
                return ColumnLookupSortType.Contact;
				else
                    return ColumnLookupSortType.Company;                
		}

		private ColumnLookupSortType SortColumn
		{
			get { return this.sortColumn; }
		}
		private ListSortDirection SortOrder
		{
			get { return this.sortOrder; }
		}
		/// <summary>
		/// The only writer of the sort fields. It does not redraw headers; that happens when the
		/// next batch is populated.
		/// </summary>
		private void SetSort(ListSortDirection sortOrder, ColumnLookupSortType sortColumn)
		{
			this.sortOrder = sortOrder;
			this.sortColumn = sortColumn;
		}

		/// <summary>
		/// Populate data grid with batch, adjust page pager.
		/// </summary>
		/// <param name="batch"></param>
		private void PopulateFromBatch(WebRequestBatch batch)
		{
			// A null batch is ignored, leaving grid and pager as they were.
			if (batch != null)
			{
				// Stop event before populating pager.
				this.pagedDataPager1.PagerUpdated -= new EventHandler(pagedDataPager1_PagerUpdated);
				// The pager is detached and disabled while TotalPages and CurrentPage are set, so
				// those assignments cannot raise PagerUpdated and start another fetch.
				this.pagedDataPager1.Enabled = false;

				// set up pager 
				Int32 totalPages = 0;
				if (batch.TotalContacts > 0)
				{
					// The page count rounds up: 45 contacts at 20 per page give 2 full pages plus
					// a remainder of 5, so 3 pages, while 40 give exactly 2. A zero total leaves 0
					// pages.
					Int32 partial = batch.TotalContacts % batch.BatchSize;
					totalPages = batch.TotalContacts / batch.BatchSize;
					if (partial > 0)
						totalPages += 1;
				}
				this.pagedDataPager1.TotalPages = totalPages;
				this.pagedDataPager1.CurrentPage = batch.PageNumber;

                // For speed
                this.gridFrom.SelectionChanged -= new EventHandler(gridFrom_SelectionChanged);
                // SelectionChanged is detached so that clearing and adding rows does not rewrite
                // selectedContacts from a half-built grid.
                this.gridFrom.Rows.Clear();
                List<Int32> selectRows = new List<Int32>();

                // To be removed and attached to the Attach list
                List<OutlookContact> toBeButtonAdded = new List<OutlookContact>();

                // must contain a valid batch even when there is no data
				foreach (OutlookContact contact in batch.Contacts)
				{
                    DataGridViewRow dgvRow = new DataGridViewRow();
                    // The row Tag keeps the contact. FromGridResetItem and
                    // GetFromGridRowForContact read it back and assume every left row has one.
                    dgvRow.Tag = contact;

                    Int32 index = this.gridFrom.Rows.Add(dgvRow);
                    // The name cell shows "Last, First", the same format the attach grid uses.
                    this.gridFrom.Rows[index].Cells[this.FROM_CONTACT_COLUMN_NAME].Value = String.Format(@"{0}, {1}", contact.LastName, contact.FirstName);
                    this.gridFrom.Rows[index].Cells[this.FROM_COMPANY_COLUMN_NAME].Value = contact.Company;
                    this.gridFrom.Rows[index].Cells[this.FROM_EMAIL_COLUMN_NAME].Value = contact.EmailAddress;

					// Attached greyed out
					if (this.attachContacts.ContainsKey(contact.ID) == true)
					{
						this.gridFrom.Rows[index].DefaultCellStyle.ForeColor = System.Drawing.Color.Gray;
					}

                    // If it is in the previously selected contacts, check it off
                    if (this.selectedContacts.Contains(contact) == true) {
                        // Matching here uses OutlookContact's Equals through List.Contains, not
                        // the ID.
                        selectRows.Add(index);
                    }
				}

                // Strange, but necessary since the add may be implicitly selecting it
                this.gridFrom.ClearSelection();
                // Rows recorded above are selected only after ClearSelection, because adding rows
                // may select one on its own.
                foreach (Int32 i in selectRows)
                {
                    this.gridFrom.Rows[i].Selected = true;
                }

                if (toBeButtonAdded.Count > 0)
                {
                    this.AddContactsToAttachGrid(toBeButtonAdded.ToArray());
                }

                // Reset event now after populating
                this.gridFrom.SelectionChanged += new EventHandler(gridFrom_SelectionChanged);
				// Redraws the headers, which also records the sort GetBatch will compare against.
				this.SetupSortDisplay();

				// reset pager event now that it has been populated. 
				this.pagedDataPager1.PagerUpdated += new EventHandler(pagedDataPager1_PagerUpdated);
				// Reattached and re-enabled last. The async fetchers disable the pager before each
				// request, and this is where it becomes usable again.
				this.pagedDataPager1.Enabled = true;					
			}
		}

        /// <summary>
        /// Sends an async request for one page of all contacts, plus fresh requests for the company
        /// and group lists. The three completion handlers accept the replies only if they carry the
        /// tokens set here, and these pages are not cached.
        /// </summary>
        void GetBatchAsync(WebRequestBatch batchRequest) 
        {
            this.pagedDataPager1.Enabled = false;

            // Detaching before attaching keeps a single subscription however often this method
            // runs.
            this.webService.GetContactsCompleted -= new GetContactsCompletedEventHandler(webService_GetContactsCompleted);
            this.webService.GetContactsCompleted += new GetContactsCompletedEventHandler(webService_GetContactsCompleted);

            ContactsRequest request = new ContactsRequest();
            request.BatchSize = batchRequest.BatchSize;
            request.LookupType = batchRequest.LookupType;
            request.SearchString = batchRequest.SearchString;
            request.StartPostition = batchRequest.StartIndex;
            request.SortOrder = this.SortOrder;
			request.SortColumn = this.SortColumn;
			// Tack on pre-selected contacts.
			if (this.preSelectContacts.Count > 0)
			{
                // Pre-selected contacts (empty ID) ride along on this request, and the completion
                // handler treats a positive integer result as the count created from them. They
                // stay queued while createContactOnStart is set, so btnNewContact_Click can take
                // the first one.
                request.Contacts = this.preSelectContacts.ToArray();
				if (this.createContactOnStart == false)
                    this.preSelectContacts.Clear();
			}
            

            // Overwriting asynBatch and userState makes a reply to any earlier contacts, company
            // or group request fail the token check and be dropped.
            this.asynBatch = batchRequest;
            this.userState = new object();
            this.webService.GetContactsAsync(request, this.databaseInfo, this.userState);
        

            this.webService.GetCompaniesCompleted -= new GetCompaniesCompletedEventHandler(webService_GetCompaniesCompleted);
            this.webService.GetCompaniesCompleted += new GetCompaniesCompletedEventHandler(webService_GetCompaniesCompleted);
            this.companyState = new object();
            CompanyRequest req = new CompanyRequest();
            // The lists are requested with the same databaseInfo, so after a database switch the
            // filter boxes are built from the new database.
            this.webService.GetCompaniesAsync(req, this.databaseInfo, this.companyState);

            this.webService.GetGroupsCompleted -= new GetGroupsCompletedEventHandler(webService_GetGroupsCompleted);
            this.webService.GetGroupsCompleted += new GetGroupsCompletedEventHandler(webService_GetGroupsCompleted);
            this.groupState = new object();
            GroupRequest greq = new GroupRequest();
            this.webService.GetGroupsAsync(greq, this.databaseInfo, this.groupState);
        }

        /// <summary>
        /// Like GetBatchAsync but limited to one company, passed as its GUID string. It sends no
        /// pre-selected contacts and does not reload the company or group lists, and it shares
        /// asynBatch and userState with the other contacts requests.
        /// </summary>
        void GetContactsFromCompanyBatchAsync(WebRequestBatch batchRequest, Guid companyGuid) {
            this.pagedDataPager1.Enabled = false;
            this.webService.GetContactsFromCompanyCompleted -= new GetContactsFromCompanyCompletedEventHandler(webService_GetContactsFromCompanyCompleted);
            this.webService.GetContactsFromCompanyCompleted += new GetContactsFromCompanyCompletedEventHandler(webService_GetContactsFromCompanyCompleted);
            ContactsRequest request = new ContactsRequest();
            request.BatchSize = batchRequest.BatchSize;
            request.LookupType = batchRequest.LookupType;
            request.SearchString = batchRequest.SearchString;
            request.StartPostition = batchRequest.StartIndex;
            request.SortOrder = this.SortOrder;
            request.SortColumn = this.SortColumn;
            
            this.asynBatch = batchRequest;
            this.userState = new object();
            this.webService.GetContactsFromCompanyAsync(request, this.databaseInfo, companyGuid.ToString(), this.userState);
        }

        /// <summary>
        /// Group counterpart of GetContactsFromCompanyBatchAsync, with the same shared state.
        /// </summary>
        void GetContactsFromGroupBatchAsync(WebRequestBatch batchRequest, Guid groupGuid) {
            this.pagedDataPager1.Enabled = false;
            this.webService.GetContactsFromGroupCompleted -= new GetContactsFromGroupCompletedEventHandler(webService_GetContactsFromGroupCompleted);
            this.webService.GetContactsFromGroupCompleted += new GetContactsFromGroupCompletedEventHandler(webService_GetContactsFromGroupCompleted);
            ContactsRequest request = new ContactsRequest();
            request.BatchSize = batchRequest.BatchSize;
            request.LookupType = batchRequest.LookupType;
            request.SearchString = batchRequest.SearchString;
            request.StartPostition = batchRequest.StartIndex;
            request.SortOrder = this.SortOrder;
            request.SortColumn = this.SortColumn;

            this.asynBatch = batchRequest;
            this.userState = new object();
            this.webService.GetContactsFromGroupAsync(request, this.databaseInfo, groupGuid.ToString(), this.userState);
        }

        /// <summary>
        /// Event to handle loading contacts dialog.
        /// </summary>
        void loadingContacts_Cancelled(object sender, EventArgs e)
		{
			// Remove event
			this.loadingContacts.Cancelled -= new EventHandler(loadingContacts_Cancelled);

			// Close out the download
			this.webService.CancelAsync(this.userState);
			// With the token cleared, the completion handlers ignore any reply that still arrives
			// for the cancelled request.
			this.userState = null;

			// Close the dialog
			this.loadingContacts.Close();
			// Nulled so the completion handlers do not try to close the dialog again.
			this.loadingContacts = null;
		}

        /// <summary>
        /// Handles replies to GetBatchAsync. It drops cancelled or stale replies, closes the
        /// loading dialog and shows service errors. It then attaches newly created contacts and
        /// fills asynBatch and the grid.
        /// </summary>
        void webService_GetContactsCompleted(object sender, GetContactsCompletedEventArgs e)
        {
			if (e.Cancelled == true)
			{
				Cursor.Current = Cursors.Default;
				return;
			}

            // Each request gets a fresh userState token, and a result is handled only while the
            // token is set and is the one the result carries, so the answer to an earlier request
            // returns here. Cancelling from the loading dialog clears it, and the first handling
            // of a result clears it, so any later call for the same result returns here.
            if (this.userState == null || e.UserState != this.userState)
            {
                Cursor.Current = Cursors.Default;
                return;
            }

            this.userState = null;
			if (loadingContacts != null)
			{
				// The Cancelled handler is removed before closing, so the cancel path does not run
				// for a dialog whose request has already answered.
				this.loadingContacts.Cancelled -= new EventHandler(loadingContacts_Cancelled);
				this.loadingContacts.Close();
				this.loadingContacts = null;
			}

            // On a transport or service exception only the generic message is shown; the grid
            // keeps its previous rows.
            if (e.Error != null) {
                Cursor.Current = Cursors.Default;
                MessageBox.Show(this, strings.WebServiceCanNotBeReachedError, 
                    strings.BRAVEDORShortName, MessageBoxButtons.OK, 
                    MessageBoxIcon.Warning);
                return;
            }


            string msg = e.Result;
            Int32 total = 0;
            // Result carries either a count or an error text. A positive integer n means the first
            // n entries of request.Contacts are newly created contacts: they are attached and cut
            // off, leaving the rest as the page. Example: 5 entries and result "2" attach entries
            // 0 and 1 and show entries 2 to 4.
            if (msg != null && Int32.TryParse(msg, out total) && total > 0) {
                // Take the newly created contacts.
                OutlookContact[] newContacts = new OutlookContact[total];
                for (int i = 0; i < total; i++) {
                    newContacts[i] = e.request.Contacts[i];
                }
                // And attach the selected contact here.
                this.AddContactsToAttachGrid(newContacts);

                // And remove them here.
                List<OutlookContact> preSelectContacts = new List<OutlookContact>();
                for (int i = total; i < e.request.Contacts.Length; i++) {
                    preSelectContacts.Add(e.request.Contacts[i]);
                }
                e.request.Contacts = preSelectContacts.ToArray();
            } else if (msg != null && msg.Length > 0) {
                Cursor.Current = Cursors.Default;

				// Any other non-empty result is error text, including one that parses to zero or
				// less. The invalid-logon exception name maps to a readable message, an HTML page
				// becomes the generic message, and the grid is left untouched.
				if (msg.Equals("Bravedor.Framework.InvalidLogonException") == true)
					msg = WebErrorMessageHandlerService.ErrorMessages.GetMessage(msg);
				else
				if (msg.ToLower().Contains("<html>") == true && msg.ToLower().Contains("</html>") == true)
					msg = strings.WebServiceCanNotBeReachedError;
				MessageBox.Show(this, msg,
                    strings.BRAVEDORShortName, MessageBoxButtons.OK,
                    MessageBoxIcon.Warning);
                return;
            }

			try
			{
				ContactsRequest request = e.request;

				// The result goes into asynBatch, so the page number and size of the latest
				// request are used; a zero total also resets its page to 0.
				this.asynBatch.Contacts = request.Contacts;
				this.asynBatch.TotalContacts = request.TotalContacts;
				this.PopulateFromBatch(this.asynBatch);

				// Keep batch for sorting
				this.lastBatchRequest = this.asynBatch;
				
				// Opens the new contact dialog once, after the first page is shown.
				// btnNewContact_Click reads the flag before it is cleared here, so it uses the
				// first pre-selected contact as its prefill.
				if (this.createContactOnStart == true)
				{

					btnNewContact_Click(btnNewContact, new EventArgs());
					// Do this only once.
					this.createContactOnStart = false;
				}
			}
			catch (Exception x)
			{
				// The full exception text, stack trace included, is shown unless it contains an
				// HTML page.
				msg = x.ToString();
				if (msg.ToLower().Contains("<html>") == true && msg.ToLower().Contains("</html>") == true)
					msg = strings.WebServiceCanNotBeReachedError;
				MessageBox.Show(this, msg, 
					strings.BRAVEDORShortName, MessageBoxButtons.OK, 
					MessageBoxIcon.Exclamation);
			}
			finally
			{
                // Reached by any reply that passed the checks above, so the filter combo boxes
                // respond to changes from then on.
                bInitializing = false;
				this.Cursor = Cursors.Default;
			}
		}

        /// <summary>
        /// Same flow as webService_GetContactsCompleted for company replies, except that every
        /// non-empty Result is error text and bInitializing is left alone.
        /// </summary>
        void webService_GetContactsFromCompanyCompleted(object sender, GetContactsFromCompanyCompletedEventArgs e) {
			if (e.Cancelled == true)
			{
				Cursor.Current = Cursors.Default;
				return;
			}

            if (this.userState == null || e.UserState != this.userState)
            {
                Cursor.Current = Cursors.Default;
                return;
            }

            this.userState = null;
			if (loadingContacts != null)
			{
				this.loadingContacts.Cancelled -= new EventHandler(loadingContacts_Cancelled);
				this.loadingContacts.Close();
				this.loadingContacts = null;
			}

            if (e.Error != null) {
                Cursor.Current = Cursors.Default;
                MessageBox.Show(this, strings.WebServiceCanNotBeReachedError, 
                    strings.BRAVEDORShortName, MessageBoxButtons.OK, 
                    MessageBoxIcon.Warning);
                return;
            }


            string msg = e.Result;
            if (msg != null && msg.Length > 0) {
                Cursor.Current = Cursors.Default;

				if (msg.Equals("Bravedor.Framework.InvalidLogonException") == true)
					msg = WebErrorMessageHandlerService.ErrorMessages.GetMessage(msg);
				else
				if (msg.ToLower().Contains("<html>") == true && msg.ToLower().Contains("</html>") == true)
					msg = strings.WebServiceCanNotBeReachedError;
				MessageBox.Show(this, msg, 
					strings.BRAVEDORShortName, MessageBoxButtons.OK, 
					MessageBoxIcon.Warning);
                return;
            }

			try
			{
				ContactsRequest request = e.request;

				this.asynBatch.Contacts = request.Contacts;
				this.asynBatch.TotalContacts = request.TotalContacts;
				this.PopulateFromBatch(this.asynBatch);

				// Keep batch for sorting
				this.lastBatchRequest = this.asynBatch;
			}
			catch (Exception x)
			{
				msg = x.ToString();
				if (msg.ToLower().Contains("<html>") == true && msg.ToLower().Contains("</html>") == true)
					msg = strings.WebServiceCanNotBeReachedError;
				MessageBox.Show(this, msg, 
					strings.BRAVEDORShortName, MessageBoxButtons.OK, 
					MessageBoxIcon.Exclamation);
			}
			finally
			{
				this.Cursor = Cursors.Default;
			}
		}

        /// <summary>
        /// Group counterpart of webService_GetContactsFromCompanyCompleted, filling the same
        /// asynBatch.
        /// </summary>
        void webService_GetContactsFromGroupCompleted(object sender, GetContactsFromGroupCompletedEventArgs e) {
			if (e.Cancelled == true)
			{
				Cursor.Current = Cursors.Default;
				return;
			}

            if (this.userState == null || e.UserState != this.userState)
            {
                Cursor.Current = Cursors.Default;
                return;
            }

            this.userState = null;
			if (loadingContacts != null)
			{
				this.loadingContacts.Cancelled -= new EventHandler(loadingContacts_Cancelled);
				this.loadingContacts.Close();
				this.loadingContacts = null;
			}

            if (e.Error != null) {
                Cursor.Current = Cursors.Default;
                MessageBox.Show(this, strings.WebServiceCanNotBeReachedError, 
                    strings.BRAVEDORShortName, MessageBoxButtons.OK, 
                    MessageBoxIcon.Warning);
                return;
            }


            string msg = e.Result;
            if (msg != null && msg.Length > 0) {
                Cursor.Current = Cursors.Default;

				if (msg.Equals("Bravedor.Framework.InvalidLogonException") == true)
					msg = WebErrorMessageHandlerService.ErrorMessages.GetMessage(msg);
				else
				if (msg.ToLower().Contains("<html>") == true && msg.ToLower().Contains("</html>") == true)
					msg = strings.WebServiceCanNotBeReachedError;
				MessageBox.Show(this, msg, 
					strings.BRAVEDORShortName, MessageBoxButtons.OK, 
					MessageBoxIcon.Warning);
                return;
            }

			try
			{
				ContactsRequest request = e.request;

				this.asynBatch.Contacts = request.Contacts;
				this.asynBatch.TotalContacts = request.TotalContacts;
				this.PopulateFromBatch(this.asynBatch);

				// Keep batch for sorting
				this.lastBatchRequest = this.asynBatch;
			}
			catch (Exception x)
			{
				msg = x.ToString();
				if (msg.ToLower().Contains("<html>") == true && msg.ToLower().Contains("</html>") == true)
					msg = strings.WebServiceCanNotBeReachedError;
				MessageBox.Show(this, msg, 
					strings.BRAVEDORShortName, MessageBoxButtons.OK, 
					MessageBoxIcon.Exclamation);
			}
			finally
			{
				this.Cursor = Cursors.Default;
			}
		}

        /// <summary>
        /// Stores the company list for the filter box. It checks its own companyState token, so a
        /// newer contacts request does not affect it, but the next GetBatchAsync does; it never
        /// closes the loading dialog.
        /// </summary>
        void webService_GetCompaniesCompleted(object sender, GetCompaniesCompletedEventArgs e) {
            if (e.Cancelled == true) {
                Cursor.Current = Cursors.Default;
                return;
            }

            if (this.companyState == null || e.UserState != this.companyState) {
                Cursor.Current = Cursors.Default;
                return;
            }

            this.companyState = null;

            if (e.Error != null) {
                Cursor.Current = Cursors.Default;
                MessageBox.Show(this, strings.WebServiceCanNotBeReachedError,
                    strings.BRAVEDORShortName, MessageBoxButtons.OK,
                    MessageBoxIcon.Warning);
                return;
            }


            string msg = e.Result;
            if (msg != null && msg.Length > 0) {
                Cursor.Current = Cursors.Default;

                if (msg.Equals("Bravedor.Framework.InvalidLogonException") == true)
                    msg = WebErrorMessageHandlerService.ErrorMessages.GetMessage(msg);
                else
                if (msg.ToLower().Contains("<html>") == true && msg.ToLower().Contains("</html>") == true)
                    msg = strings.WebServiceCanNotBeReachedError;
                MessageBox.Show(this, msg,
                    strings.BRAVEDORShortName, MessageBoxButtons.OK,
                    MessageBoxIcon.Warning);
                return;
            }

            try {
                CompanyRequest request = e.request;

                // Kept until the next accepted reply. A null or empty list leaves the company box
                // empty when that filter is chosen.
                this.companyList = request.Companies;
                this.totCompanies = request.Total;

            } catch (Exception x) {
                msg = x.ToString();
                if (msg.ToLower().Contains("<html>") == true && msg.ToLower().Contains("</html>") == true)
                    msg = strings.WebServiceCanNotBeReachedError;
                MessageBox.Show(this, msg,
                    strings.BRAVEDORShortName, MessageBoxButtons.OK,
                    MessageBoxIcon.Exclamation);
            } finally {
                this.Cursor = Cursors.Default;
            }
        }

        /// <summary>
        /// Group counterpart of webService_GetCompaniesCompleted, checking groupState and filling
        /// groupList.
        /// </summary>
        void webService_GetGroupsCompleted(object sender, GetGroupsCompletedEventArgs e) {
            if (e.Cancelled == true) {
                Cursor.Current = Cursors.Default;
                return;
            }

            if (this.groupState == null || e.UserState != this.groupState) {
                Cursor.Current = Cursors.Default;
                return;
            }

            this.groupState = null;

            if (e.Error != null) {
                Cursor.Current = Cursors.Default;
                MessageBox.Show(this, strings.WebServiceCanNotBeReachedError,
                    strings.BRAVEDORShortName, MessageBoxButtons.OK,
                    MessageBoxIcon.Warning);
                return;
            }


            string msg = e.Result;
            if (msg != null && msg.Length > 0) {
                Cursor.Current = Cursors.Default;

                if (msg.Equals("Bravedor.Framework.InvalidLogonException") == true)
                    msg = WebErrorMessageHandlerService.ErrorMessages.GetMessage(msg);
                else
                if (msg.ToLower().Contains("<html>") == true && msg.ToLower().Contains("</html>") == true)
                    msg = strings.WebServiceCanNotBeReachedError;
                MessageBox.Show(this, msg,
                    strings.BRAVEDORShortName, MessageBoxButtons.OK,
                    MessageBoxIcon.Warning);
                return;
            }

            try {
                GroupRequest request = e.request;

                this.groupList = request.Groups;
                this.totGroups = request.Total;

            } catch (Exception x) {
                msg = x.ToString();
                if (msg.ToLower().Contains("<html>") == true && msg.ToLower().Contains("</html>") == true)
                    msg = strings.WebServiceCanNotBeReachedError;
                MessageBox.Show(this, msg,
                    strings.BRAVEDORShortName, MessageBoxButtons.OK,
                    MessageBoxIcon.Exclamation);
            } finally {
                this.Cursor = Cursors.Default;
            }
        }

        /// <summary>
        /// Synchronous page fetch used by the pager (when no company or group is chosen), by search
        /// and by column sort. Fetched pages are cached, shown and kept as lastBatchRequest; a page
        /// served from the cache is shown without updating lastBatchRequest.
        /// </summary>
        private void GetBatch(WebRequestBatch batchRequest)
		{
			try
			{
				Cursor.Current = Cursors.WaitCursor;

				Boolean clearCache = true;

				// Cached pages are reused only while lookup type, search text and sort all match
				// the last request, because cache keys hold only database and page. With no
				// previous request, or on any difference, the whole cache is cleared.
				if (this.lastBatchRequest != null)
				{
					// Filtering, no clear cache
					if (this.lastBatchRequest.LookupType.Equals(batchRequest.LookupType) == true && this.lastBatchRequest.SearchString == batchRequest.SearchString)
					{
						// Sorting , no clear cache.
						if (this.lastSortColumn.Equals(SortColumn) == true)
						{
							if (this.lastSortOrder.Equals(SortOrder) == true)
							{
								clearCache = false;
							}
						}
					}
				}
					
				if (clearCache == true)
				{
					ClearCache();
				}
				else
				{
					// Return batch from the cache if possible.
					WebRequestBatch requestedBatch = GetBatchFromCache(batchRequest);
					if (requestedBatch != null)
					{
						// Fill UI
						PopulateFromBatch(requestedBatch);

						// Get out of here.
						return;
					}
				}

				ContactsRequest request = new ContactsRequest();
				
				request.BatchSize = batchRequest.BatchSize;
				request.LookupType = batchRequest.LookupType;
				request.SearchString = batchRequest.SearchString;
				request.StartPostition = batchRequest.StartIndex;
                request.SortOrder = this.SortOrder;
				request.SortColumn = this.SortColumn;

				// GetContacts fills request through ref. Any non-empty return is treated as
				// failure and only the generic message is shown, whereas the async handlers show
				// the text itself.
				String msg = this.webService.GetContacts(ref request, this.databaseInfo);

				if (msg != null && msg.Length > 0)
				{
					// Turn off hourglass.
					Cursor.Current = Cursors.Default;

					MessageBox.Show(this, strings.WebServiceCanNotBeReachedError, 
						strings.BRAVEDORShortName, MessageBoxButtons.OK, 
						MessageBoxIcon.Warning);
					return;
				}

				// hook results up to batch
				batchRequest.Contacts = request.Contacts;
				// A zero total also sets the batch's page to 0, and AddBatchToCache then skips it.
				batchRequest.TotalContacts = request.TotalContacts;

				// Cache result
				AddBatchToCache(batchRequest);
				
				// Fill UI
				PopulateFromBatch(batchRequest);

				// Keep batch for sorting
				this.lastBatchRequest = batchRequest;
			}
			catch (Exception x)
			{
				// Only the exception message is shown here, with no owner window.
				String msg = x.Message;
				if (msg.ToLower().Contains("<html>") == true && msg.ToLower().Contains("</html>") == true)
					msg = strings.WebServiceCanNotBeReachedError;
				MessageBox.Show(msg, 
					strings.BRAVEDORShortName, MessageBoxButtons.OK, 
					MessageBoxIcon.Exclamation);
			}
			finally
			{
				Cursor.Current = Cursors.Default;
			}
		}

		/// <summary>
		/// Key for caching
		/// </summary>
		/// <param name="pageNumber"></param>
		/// <returns></returns>
		private string getCacheKey(int pageNumber)
		{
			// The key is strings.ContactsCacheString formatted with the database name and page
			// number, so pages of different databases never share a key; search and sort are not
			// part of it.
			string accountFile = string.Empty;
			string account = string.Empty;

			// Reading the property fills selectedDatabaseItem from the control on first use, so
			// the field read below is set whenever this branch is taken.
			if (this.SelectedDatabaseItem != null)
			{
				accountFile = this.selectedDatabaseItem.Database;
			}
			else
			{
				accountFile = this.wdi.Database;
			}

			return String.Format(strings.ContactsCacheString, accountFile, pageNumber.ToString());
		}

		/// <summary>
		/// Removes all but the last 9 batches for caching.
		/// </summary>
		/// <param name="batchRequest"></param>
		private void AddBatchToCache(WebRequestBatch batchRequest)
		{
			if (batchRequest == null)
				throw new InvalidOperationException();

			// Empty results are not cached, so GetBatch asks the service again each time.
			if (batchRequest.TotalContacts == 0)
				return;

			// With MAX_CACHE pages held, the page farthest from the new one is evicted. Example:
			// with pages 1 to 10 cached and page 12 arriving, the spreads run from 11 down to 2,
			// so page 1 goes. On a tie, the first page met in Hashtable order stays chosen,
			// because only a strictly larger spread replaces it.
			if (this.cache.Count >= MAX_CACHE)
			{
				IEnumerator enumerator = this.cache.Values.GetEnumerator();
				int farthestPage = -1;
				int diff = -1;
				int biggestSpread = -1;
				while (enumerator.MoveNext() == true)
				{
					int nextPage = ((WebRequestBatch)enumerator.Current).PageNumber;
					if (nextPage > batchRequest.PageNumber)
						diff = nextPage - batchRequest.PageNumber;
					else
						diff = batchRequest.PageNumber - nextPage;

					if (diff > biggestSpread)
					{
						biggestSpread = diff;
						farthestPage = nextPage;
					}
				}

				// Hashtable.Add below throws if the key exists. GetBatch adds only after a cache
				// miss or a clear, so the new page's key is absent.
				this.cache.Remove(getCacheKey(farthestPage));
			}

			// add new batch.
			this.cache.Add(getCacheKey(batchRequest.PageNumber), batchRequest);
		}

		private WebRequestBatch GetBatchFromCache(WebRequestBatch batchRequest)
		{
			// Returns null when the page is not cached; the caller must already have checked that
			// search and sort still match.
			if (this.cache != null && this.cache.ContainsKey(getCacheKey(batchRequest.PageNumber)) == true)
				return this.cache[getCacheKey(batchRequest.PageNumber)] as WebRequestBatch;
			return null;
		}

		private void ClearCache()
		{
			// A new table replaces the old one; batches referenced elsewhere, such as
			// lastBatchRequest, stay usable.
			this.cache = new Hashtable();
		}

		private void lookForTxt_KeyPress(object sender, KeyPressEventArgs e)
		{
			if (e.KeyChar == '\r')
			{
				// Fake click button
				this.searchBtn_Click(sender, new EventArgs());
				// Don't say click on OK button
				e.Handled = true;
			}
		}

        void SelectContactsDialog_Activated(object sender, EventArgs e)
		{
			// Reset for next time
			// This is important!
            this.Cursor = Cursors.WaitCursor;
			try
			{
				// Detached at once so the loading dialog appears only on the first activation.
				this.Activated -= new EventHandler(SelectContactsDialog_Activated);
				
				this.loadingContacts = new LoadingContactsDialog();
				this.loadingContacts.Cancelled += new EventHandler(loadingContacts_Cancelled);
				// ShowDialog blocks here until the dialog is closed, which the contacts completion
				// handlers and loadingContacts_Cancelled do.
				this.loadingContacts.ShowDialog(this);
			}
			catch (Exception x)
			{
				// Exceptions from showing the dialog are discarded; the finally block still
				// restores the cursor and focuses OK.
				x.ToString();
			}
			finally
			{
                this.Cursor = Cursors.Default;
				this.btnOK.Focus();
			}
		}
		
		/// <summary>
		/// Page event
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void pagedDataPager1_PagerUpdated(object sender, EventArgs e)
		{
			// CurrentPage should be 0 when the combox is being loaded the first time.
            if (this.pagedDataPager1.CurrentPage > 0)
            {
                // Also 0 after an empty result; no request is made for page 0. A chosen company or
                // group is asked for that page; otherwise the fetch uses the current search box
                // text and lookup choice.
                CompanyLiteWeb selectedCompany = this.CompanyOrGroupComboBox.SelectedItem as CompanyLiteWeb;
                GroupLiteWeb selectedGroup = this.CompanyOrGroupComboBox.SelectedItem as GroupLiteWeb;
                // Only one cast can succeed, because the box holds either companies or groups.
                // Company and group pages go through the async fetchers and bypass the page cache.
                if (selectedCompany != null)
                    this.GetContactsFromCompanyBatchAsync(new WebRequestBatch(this.pagedDataPager1.CurrentPage, this.BATCH_SIZE), selectedCompany.Company.ID);
                else if (selectedGroup != null)
                    this.GetContactsFromGroupBatchAsync(new WebRequestBatch(this.pagedDataPager1.CurrentPage, this.BATCH_SIZE), selectedGroup.Group.ID);
                else
                    this.GetBatch(
                        new WebRequestBatch(this.pagedDataPager1.CurrentPage, 
                        this.BATCH_SIZE, this.lookForTxt.Text, this.GetLookupType()));
            }
		}

        /// <summary>
        /// Resets the web server context.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void selectBravedorDatabaseControl_SelectedIndexChanged(object sender, EventArgs e) {

            // Disabled while the switch runs, so the selection cannot change again part-way; each
            // path that returns normally re-enables it.
            this.selectBravedorDatabaseControl.Enabled = false;

			WebABDatabaseItem databaseItem = this.selectBravedorDatabaseControl.SelectedItem as WebABDatabaseItem;
                
            WebServiceHelper webhelper = new WebServiceHelper(services);
			// A null or invalid item changes nothing except re-enabling the box.
			if (databaseItem != null && databaseItem.IsValid)
            {
                // Check password
                Boolean show = false;
                // The body runs once: a passed logon test sets show and leaves the loop, and a
                // failed one returns from the catch.
                while (show == false)
                {
                    databaseItem = this.selectBravedorDatabaseControl.SelectedItem as WebABDatabaseItem;
                    IOutlookAddressBookService addressBookService = (IOutlookAddressBookService)
                        this.services.GetService(typeof(IOutlookAddressBookService));

                    List<IDatabaseInfo> datbaseInfoArr = addressBookService.AddressBooks;
                    WebDatabaseInfo dbInfo = null;
                    // The address book whose PadFile equals the item's is used. Each entry checked
                    // is cast to WebDatabaseInfo, and dbInfo stays null if none matches.
                    if (datbaseInfoArr.Count > 0)
                    {
                        for (int i = 0; i < datbaseInfoArr.Count; i++)
                        {
                            WebDatabaseInfo webdb = (WebDatabaseInfo)datbaseInfoArr[i];
                            if (webdb.PadFile.Equals(databaseItem.PadFile) == true)
                            {
                                dbInfo = webdb;
                                break;
                            }
                        }
                    }

                    try
                    {
                        // A false result becomes an ApplicationException, so it shares the catch
                        // below with exceptions of that type from TestLogon itself.
                        if (webhelper.TestLogon(dbInfo) == false)
                            throw new ApplicationException(WebErrorMessageHandlerService.ErrorMessages.GetMessage("Bravedor.Framework.InvalidLogonException"));
                        show = true;
                    }
                    catch (ApplicationException ax)
                    {
                        MessageBox.Show(this, ax.Message,
                            strings.BRAVEDORShortName, MessageBoxButtons.OK,
                            MessageBoxIcon.Error);
                        // The dialog stays on the database it was using, and so does the box.
                        this.selectBravedorDatabaseControl.SelectedIndexChanged -= new EventHandler(selectBravedorDatabaseControl_SelectedIndexChanged);
                        // Detach, revert, reattach: setting SelectedItem back to wdi with the
                        // handler still attached would run this method again.
                        this.selectBravedorDatabaseControl.SelectedItem = this.wdi;
                        this.selectBravedorDatabaseControl.SelectedIndexChanged += new EventHandler(selectBravedorDatabaseControl_SelectedIndexChanged);
                        this.selectBravedorDatabaseControl.Enabled = true;
                        return;
                    }
                    // Switched only once the logon test has passed.
                    this.selectedDatabaseItem = databaseItem;
                    this.databaseInfo = webhelper.GetDBInfoStringEncrypted(dbInfo);
                    this.wdi = dbInfo;
                }

				// Pages cached for the old database are discarded, all attached contacts are
				// removed, and page 1 is loaded from the new database.
				this.ClearCache();
				this.buttonRemoveAll_Click(this, null);
				this.LoadContacts();
            }

            this.selectBravedorDatabaseControl.Enabled = true;
        }

        private void LoadContacts()
        {
            // Setting filterComboBox to index 0 raises its handler only when the index actually
            // changes. If bInitializing is already false, that handler sends another GetBatchAsync
            // whose token supersedes this one.
            this.GetBatchAsync(new WebRequestBatch(1, BATCH_SIZE));	
            filterComboBox.SelectedIndex = 0;
            this.CompanyOrGroupComboBox.Items.Clear();
            bInitializing = false;
        }

        private void btnOK_Click(object sender, EventArgs e) {
			// Check for a minimum
			if (this.attachContacts.Count != 0)
			{
				// Setting DialogResult closes the modal dialog with OK. With nothing attached, the
				// dialog stays open and focus returns to the left grid.
				this.DialogResult = DialogResult.OK;
			}
			else
			{
				MessageBox.Show(strings.NoContactsSelectedMessage, 
					strings.BRAVEDORShortName, MessageBoxButtons.OK, 
					MessageBoxIcon.Warning);
				// Grid from should have proper focus after OK
				this.gridFrom.Focus();
			}
        }

		/// <summary>
		/// Always searches from page 1 of all contacts with the typed text and lookup choice; a
		/// chosen company or group is not applied.
		/// </summary>
		private void searchBtn_Click(object sender, EventArgs e)
		{
				// Don't clear the cache here since it is the same as the contact list.
				// GetBatch clear's the cache if things change.

				GetBatch(new WebRequestBatch(1, BATCH_SIZE, this.lookForTxt.Text, this.GetLookupType()));
		}

		/// <summary>
		/// Move user selected items from 'from' list to the 'attach' list.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void buttonAddSelected_Click(object sender, System.EventArgs e)
		{
			// Does nothing when nothing is selected, which also covers a constructor call whose
			// incoming contacts all lack an ID.
			if (this.selectedContacts.Count == 0)
				return;

            // Copy selected contacts as opposed to Grid Rows
            foreach (OutlookContact contact in this.selectedContacts)
            {
                // Do not duplicate the same contact very useful for the test mode.
                if (this.attachContacts.ContainsKey(contact.ID) == false)
                {
                    // attachContacts, keyed by contact ID, is what AttachContacts returns. The
                    // grid row mirrors it and keeps the contact in its Tag for removal.
                    this.attachContacts.Add(contact.ID, contact);
                    Int32 index = this.gridAttach.Rows.Add();
                    this.gridAttach.Rows[index].Cells[this.ATTACH_CONTACT_COLUMN_NAME].Value = String.Format(@"{0}, {1}", contact.LastName, contact.FirstName);
                    this.gridAttach.Rows[index].Cells[this.ATTACH_COMPANY_COLUMN_NAME].Value = contact.Company;
                    this.gridAttach.Rows[index].Cells[this.ATTACH_EMAIL_COLUMN_NAME].Value = contact.EmailAddress;
                    this.gridAttach.Rows[index].Tag = contact;
                }
            }
            // Gray out the selected rows
            IEnumerator enumerator = this.gridFrom.SelectedRows.GetEnumerator();
            while (enumerator.MoveNext()) {
                DataGridViewRow row = enumerator.Current as DataGridViewRow;
                row.DefaultCellStyle.ForeColor = System.Drawing.Color.Gray;
            }

            // Cleared so the next click does not attach the same contacts again; the grid
            // selection itself is left as it is.
            this.selectedContacts.Clear();
		}

		/// <summary>
		/// Remove items from attach list back to contact from list, resets state 
		/// of grayed out selected items.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void buttonRemoveSelected_Click(object sender, System.EventArgs e)
		{
            if (this.gridAttach.SelectedRows.Count == 0)
                return;

            // Walks backwards because removing a row drops it from SelectedRows, which would shift
            // later indexes.
            for (Int32 i = this.gridAttach.SelectedRows.Count - 1; i >= 0; i--) {
                DataGridViewRow row = this.gridAttach.SelectedRows[i];
                OutlookContact contact = row.Tag as OutlookContact;
                // The contact's left-grid row, if it is on the current page, turns black again
                // before the attach row is removed.
                this.attachContacts.Remove(contact.ID);
                // reset selected colors first
                this.FromGridResetItem(contact);
                // remove it from the attach list
                this.gridAttach.Rows.Remove(row);
            }
		}

        /// <summary>
        /// Turns the first left-grid row with the same ID black; a contact not on the current page
        /// changes nothing.
        /// </summary>
        private void FromGridResetItem(OutlookContact contact) {
            foreach (DataGridViewRow row in this.gridFrom.Rows) {
                OutlookContact lviContact = row.Tag as OutlookContact;
                if (contact.ID.Equals(lviContact.ID) == true) {
                    row.DefaultCellStyle.ForeColor = System.Drawing.Color.Black;
                    break;
                }
            }
        }

        /// <summary>
        /// Matches by ID, not by object, so a contact from an earlier fetch still finds its row;
        /// returns null when the contact is not on this page.
        /// </summary>
        private DataGridViewRow GetFromGridRowForContact(OutlookContact contact) {
            foreach (DataGridViewRow row in this.gridFrom.Rows) {
                OutlookContact lviContact = row.Tag as OutlookContact;
                if (contact.ID.Equals(lviContact.ID) == true) {
                    return row;
                }
            }
            return null;
        }

		/// <summary>
		/// Add all items to attach list from source list.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void buttonAddAll_Click(object sender, System.EventArgs e)
		{
			// If there is only one page of contacts just loop through all of them, else gets from cache
			if (this.pagedDataPager1.TotalPages == 1)
			{
                // Copy selected contacts as opposed to Grid Rows
                foreach (DataGridViewRow row in this.gridFrom.Rows)
                {
                    // On a single page, each row is attached if its ID is new, and grayed either
                    // way.
                    if (row.Tag != null)
                    {

                        OutlookContact contact = row.Tag as OutlookContact;

                        if (this.attachContacts.Contains(contact.ID) == false)
                        {
                            this.attachContacts.Add(contact.ID, contact);
                            Int32 index = this.gridAttach.Rows.Add();
                            this.gridAttach.Rows[index].Cells[this.ATTACH_CONTACT_COLUMN_NAME].Value = String.Format(@"{0}, {1}", contact.LastName, contact.FirstName);
                            this.gridAttach.Rows[index].Cells[this.ATTACH_COMPANY_COLUMN_NAME].Value = contact.Company;
                            this.gridAttach.Rows[index].Cells[this.ATTACH_EMAIL_COLUMN_NAME].Value = contact.EmailAddress;
                            this.gridAttach.Rows[index].Tag = contact;
                        }

                        row.DefaultCellStyle.ForeColor = System.Drawing.Color.Gray;
                    }
				}
			}
			else
			{
				// grab from cache unless someone is sloppy with the cache
				// Also pre caching data in the background would be much faster than synchronously loading everything here
				// until the next page is called.
				if (this.cache != null)
				{
					// Pages 1 to TotalPages must all be cached. With 0 pages the loop is empty and
					// cached stays true, so with no filter nothing is added.
					Boolean cached = true;
					Int32 i;
					for (i = 1; i <= this.pagedDataPager1.TotalPages; i++)
					{
						if (this.cache.ContainsKey(getCacheKey(i)) == false)
						{
							cached = false;
							break;
						}
					}

					Int32 j;
					WebRequestBatch wrb;
					CompanyLiteWeb selectedCompany = this.CompanyOrGroupComboBox.SelectedItem as CompanyLiteWeb;
					GroupLiteWeb selectedGroup = this.CompanyOrGroupComboBox.SelectedItem as GroupLiteWeb;
					// Get from cache if possible; it holds the pages of all contacts, not those of a
					// chosen company or group.
					if (cached == true && selectedCompany == null && selectedGroup == null)
					{
						for (j = 1; j <= this.pagedDataPager1.TotalPages; j++)
						{
							// Each cached page holds contacts from the last GetBatch search and
							// sort, because GetBatch clears the cache whenever those change.
							wrb = this.cache[getCacheKey(j)] as WebRequestBatch;
							this.AddContactsToAttachGrid(wrb.Contacts);
						}
					}
					else
					{	
						// We want all of the cache this time.
						WebRequestBatch batchRequest = new WebRequestBatch(1, -1, this.lookForTxt.Text, this.GetLookupType());

						// Built from a batch of page 1 with size -1, so BatchSize is -1 and
						// StartPostition is 1; the current search and sort are sent, to the chosen
						// company or group if there is one.
						ContactsRequest request = new ContactsRequest();
				
						request.BatchSize = batchRequest.BatchSize;
						request.LookupType = batchRequest.LookupType;
						request.SearchString = batchRequest.SearchString;
						request.StartPostition = batchRequest.StartIndex;
						request.SortOrder = this.SortOrder;
						request.SortColumn = this.SortColumn;

						// The request goes to the company or group the filter box shows, otherwise
						// to all contacts; the call blocks the UI until it returns.
						String msg = selectedCompany != null ? this.webService.GetContactsFromCompany(ref request, this.databaseInfo, selectedCompany.Company.ID.ToString())
							: selectedGroup != null ? this.webService.GetContactsFromGroup(ref request, this.databaseInfo, selectedGroup.Group.ID.ToString())
							: this.webService.GetContacts(ref request, this.databaseInfo);

						// A non-empty result is shown as text, with an HTML page replaced by the
						// generic message, and nothing is attached.
						if (msg != null && msg.Length > 0)
						{
							if (msg.ToLower().Contains("<html>") == true && msg.ToLower().Contains("</html>") == true)
								msg = strings.WebServiceCanNotBeReachedError;
							MessageBox.Show(this, msg, 
								strings.BRAVEDORShortName, MessageBoxButtons.OK, 
								MessageBoxIcon.Exclamation);
							return;
						}

						this.AddContactsToAttachGrid(request.Contacts);
					}
				}
			}
		}
		/// <summary>
		/// Attaches each contact whose ID is not yet present and grays its left-grid row when it is
		/// on the current page; a contact repeated in the array is attached once. The array must
		/// not be null.
		/// </summary>
		private void AddContactsToAttachGrid(OutlookContact[] contacts) {
			foreach (OutlookContact contact in contacts)
			{
				if (this.attachContacts.Contains(contact.ID) == false)
				{
					this.attachContacts.Add(contact.ID, contact);
                    Int32 index = this.gridAttach.Rows.Add();
                    this.gridAttach.Rows[index].Cells[this.ATTACH_CONTACT_COLUMN_NAME].Value = String.Format(@"{0}, {1}", contact.LastName, contact.FirstName);
                    this.gridAttach.Rows[index].Cells[this.ATTACH_COMPANY_COLUMN_NAME].Value = contact.Company;
                    this.gridAttach.Rows[index].Cells[this.ATTACH_EMAIL_COLUMN_NAME].Value = contact.EmailAddress;
                    this.gridAttach.Rows[index].Tag = contact;
				}

                DataGridViewRow row = this.GetFromGridRowForContact(contact);
                if (row != null) {
                    row.DefaultCellStyle.ForeColor = System.Drawing.Color.Gray;
                }
			}
		}

		private void buttonRemoveAll_Click(object sender, System.EventArgs e)
		{
			// do not reset from contact list selections.
			this.attachContacts.Clear();
			// Every left row turns black, since nothing is attached any more.
			foreach (Object rc in this.gridFrom.Rows)
            {
                DataGridViewRow row = rc as DataGridViewRow;
                row.DefaultCellStyle.ForeColor = System.Drawing.Color.Black;
            }

			this.gridAttach.Rows.Clear();
		}

        private void privateCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            // Only PrivateHistory reads this value.
            this.bPrivateHistory = privateCheckBox.Checked;
        }

        private void filterComboBox_SelectedIndexChanged(object sender, EventArgs e) {
            // Ignored until bInitializing is cleared, by the first contacts reply that passes its
            // checks or by LoadContacts, so changes made before then send no requests.
            if (!bInitializing)
            {
                // Index 0 reloads all contacts into the left grid, 1 lists companies, and 2 lists
                // groups in the second box.
                if (filterComboBox.SelectedIndex == 0)
                {
                    this.CompanyOrGroupComboBox.Enabled = false;
                    this.CompanyOrGroupComboBox.Items.Clear();
                    this.GetBatchAsync(new WebRequestBatch(1, BATCH_SIZE));
                }
                else if (filterComboBox.SelectedIndex == 1)
                {
                    this.CompanyOrGroupComboBox.Enabled = true;
                    this.CompanyOrGroupComboBox.Items.Clear();
                    if (this.companyList != null && this.companyList.Length != 0)
                    {
                        this.selectedCompanies.Clear();
                        foreach (OutlookCompany company in this.companyList)
                        {
                            this.selectedCompanies.Add(new CompanyLiteWeb(company));
                        }
                        this.CompanyOrGroupComboBox.Items.AddRange(this.selectedCompanies.ToArray());
                        // Selecting the first company raises
                        // CompanyOrGroupComboBox_SelectedIndexChanged, which loads that company's
                        // contacts. With no companies the box stays empty and the grid keeps its
                        // rows.
                        this.CompanyOrGroupComboBox.SelectedIndex = 0;
                    }
                }
                else if (filterComboBox.SelectedIndex == 2)
                {
                    this.CompanyOrGroupComboBox.Enabled = true;
                    this.CompanyOrGroupComboBox.Items.Clear();
                    if (this.groupList != null && this.groupList.Length != 0)
                    {
                        this.selectedGroups.Clear();
                        foreach (OutlookGroup group in this.groupList)
                        {
                            this.selectedGroups.Add(new GroupLiteWeb(group));
                        }
                        this.CompanyOrGroupComboBox.Items.AddRange(this.selectedGroups.ToArray());
                        // Likewise, selecting the first group loads its contacts through the
                        // second box's handler.
                        this.CompanyOrGroupComboBox.SelectedIndex = 0;
                    }
                }
            }
        }

        private void CompanyOrGroupComboBox_SelectedIndexChanged(object sender, EventArgs e) {
            if (!bInitializing)
            {
				// Dispatches on the filter box's index, not on the type of the selected item.
				if (filterComboBox.SelectedIndex == 1)
				{
					SelectCompany();
				}
				else if (filterComboBox.SelectedIndex == 2)
				{
					SelectGroup();
				}
            }
        }

        void SelectCompany() {
            try {
                // The wait cursor is reset in finally as soon as the async request is sent, not
                // when its reply arrives. A null selection makes the ID lookup throw, and the
                // catch discards that exception.
                this.Cursor = Cursors.WaitCursor;
                CompanyLiteWeb selectedCompany = this.CompanyOrGroupComboBox.SelectedItem as CompanyLiteWeb;

                this.GetContactsFromCompanyBatchAsync(new WebRequestBatch(1, BATCH_SIZE), selectedCompany.Company.ID);	
            } catch (System.Exception) {
                this.Cursor = Cursors.Default;
            } finally {
                this.Cursor = Cursors.Default;
            }
        }

        /// <summary>
        /// Group counterpart of SelectCompany, with the same cursor and exception handling.
        /// </summary>
        void SelectGroup() {
			try
			{
				this.Cursor = Cursors.WaitCursor;
				GroupLiteWeb selectedGroup = this.CompanyOrGroupComboBox.SelectedItem as GroupLiteWeb;

				this.GetContactsFromGroupBatchAsync(new WebRequestBatch(1, BATCH_SIZE), selectedGroup.Group.ID);	
			}
			catch (System.Exception)
			{
				this.Cursor = Cursors.Default;
			}
			finally
			{
				this.Cursor = Cursors.Default;
			}
		}

        private void btnNewContact_Click(object sender, EventArgs e)
        {
            // Before clean up, pre-fill with the contact to create.
            OutlookContact selectedContact = null;
            // Applies only at startup creation: the first pre-selected contact is handed to the
            // new contact dialog and the list is cleared. Later clicks start blank, and later
            // requests send no pre-selected contacts.
            if (this.createContactOnStart == true && this.preSelectContacts.Count > 0)
            {
                selectedContact = this.preSelectContacts[0];
                this.preSelectContacts.Clear();
            }

            NewContact newContact = new NewContact(this.services);

            // Display may replace selectedContact through ref; the contact is attached only when
            // the dialog returns OK with a non-null contact.
            if (newContact.Display(this, ref selectedContact, this.selectBravedorDatabaseControl.SelectedItem) 
                == DialogResult.OK && selectedContact != null) {
                this.Cursor = Cursors.WaitCursor;

                // since it is just added, it can only go into the Attach Contacts list
                this.AddContactsToAttachGrid(new OutlookContact[] { selectedContact });
                // Re-runs the filter handler so the left list reloads under the current filter; it
                // does nothing while bInitializing is set.
                this.filterComboBox_SelectedIndexChanged(null, new EventArgs());

                this.Cursor = Cursors.Default;
            }
        } 

		/// <summary>
		/// Selection changed on the from grid.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
        private void gridFrom_SelectionChanged(object sender, EventArgs e)
        {
            // Brings selectedContacts in line with the rows shown: each selected row's contact is
            // added once and each unselected one removed. Contacts from other pages are not
            // touched.
            foreach (DataGridViewRow item in this.gridFrom.Rows)
            {
                if (item.Tag != null)
                {
                    OutlookContact contact = item.Tag as OutlookContact;
                    if (item.Selected == true)
                    {
                        if (this.selectedContacts.Contains(contact) == false)
                        {
                            this.selectedContacts.Add(contact);
                        }
                    }
                    else if (this.selectedContacts.Contains(contact) == true)
                    {
                        this.selectedContacts.Remove(contact);
                    }
                }
            }
        }

        /// <summary>
        /// Responds to left clicks only. The contact column sorts by contact, and any other column,
        /// email included, sorts by company. Clicking the current sort column flips the order, and
        /// clicking another starts Ascending. Example: from Contact Ascending, clicking Contact
        /// gives Contact Descending, then clicking Company gives Company Ascending.
        /// </summary>
        private void gridFrom_ColumnHeaderMouseClick(object sender, DataGridViewCellMouseEventArgs e)
        {
			if (MouseButtons.Left.Equals(e.Button) == true)
			{
                Boolean backToBegining = false;
                ColumnLookupSortType columnSortType;
                ListSortDirection newSortOrder = ListSortDirection.Ascending;

                if (this.gridFrom.Columns[e.ColumnIndex].Name.Equals(FROM_CONTACT_COLUMN_NAME) == true)
				{
					if (this.SortColumn.Equals(ColumnLookupSortType.Contact) == true)
						{
							backToBegining = true;
					}
					columnSortType = ColumnLookupSortType.Contact;
				}
				else
				{
					if (this.SortColumn.Equals(ColumnLookupSortType.Company) == true)
						{
							backToBegining = true;
					}
					columnSortType = ColumnLookupSortType.Company;
				}

				// Switch order
				if (backToBegining == true)
				{
					newSortOrder = (SortOrder == ListSortDirection.Descending) ? ListSortDirection.Ascending : ListSortDirection.Descending;
				}

				SetSort(newSortOrder, columnSortType);

                // Reloads the same page through GetBatch with the search box text; the sort now
                // differs from lastSortColumn or lastSortOrder, so the cache is cleared first.
                GetBatch(new WebRequestBatch(this.pagedDataPager1.CurrentPage, BATCH_SIZE, this.lookForTxt.Text, this.GetLookupType()));
			}
        }

        /// <summary>
        /// Current private history checkbox state.
        /// </summary>
        public bool PrivateHistory
        {
            get { return this.bPrivateHistory; }
        }

        /// <summary>
        /// Database selected in the database control.
        /// </summary>
        public WebABDatabaseItem SelectedDatabaseItem
        {
            get
            {
                // Read from the control once and kept; afterwards only
                // selectBravedorDatabaseControl_SelectedIndexChanged replaces it.
                if (this.selectedDatabaseItem == null && this.selectBravedorDatabaseControl.SelectedItem != null)
                {
                    this.selectedDatabaseItem = this.selectBravedorDatabaseControl.SelectedItem as WebABDatabaseItem;
                }
                return this.selectedDatabaseItem;
            }
        }

        /// <summary>
        /// Contacts chosen to be attached.
        /// </summary>
        public OutlookContact[] AttachContacts
        {
            get
            {
                // Returns a new array each call, filled from the hashtable values, so its order
                // follows Hashtable enumeration rather than the order in which contacts were
                // attached.
                OutlookContact[] contacts = new OutlookContact[this.attachContacts.Count];
                this.attachContacts.Values.CopyTo(contacts, 0);
                return contacts;
            }
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing"></param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Creates the controls and layout and wires most event handlers, including the database
        /// box's SelectedIndexChanged, which the constructor detaches while loading the box. The
        /// Name values set here must match the FROM_ and ATTACH_ column name fields.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SelectContactsDialog));
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle1 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle2 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle3 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle4 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle5 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle6 = new System.Windows.Forms.DataGridViewCellStyle();
            this.maintableLayoutPanel = new System.Windows.Forms.TableLayoutPanel();
            this.gridAttach = new System.Windows.Forms.DataGridView();
            this.contactColumnA = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.companyColumnA = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.emailColumnA = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.gridFrom = new System.Windows.Forms.DataGridView();
            this.contactColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.companyColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.EmailColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.lblSelectFromContacts = new System.Windows.Forms.Label();
            this.lblAttachTheseContacts = new System.Windows.Forms.Label();
            this.buttonAddSelected = new System.Windows.Forms.Button();
            this.buttonRemoveSelected = new System.Windows.Forms.Button();
            this.buttonAddAll = new System.Windows.Forms.Button();
            this.buttonRemoveAll = new System.Windows.Forms.Button();
            this.pagedDataPager1 = new Bravedor.Outlook.Service.Web.Controls.PagedDataPager();
            this.buttontableLayoutPanel = new System.Windows.Forms.TableLayoutPanel();
            this.btnOK = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.selectBravedorDatabaseControl = new Bravedor.Outlook.Service.Shared.SelectBravedorDatabaseControl();
            this.privateCheckBox = new System.Windows.Forms.CheckBox();
            this.selectFromGroupBox = new System.Windows.Forms.GroupBox();
            this.filterComboBox = new System.Windows.Forms.ComboBox();
            this.CompanyOrGroupComboBox = new System.Windows.Forms.ComboBox();
            this.btnNewContact = new System.Windows.Forms.Button();
            this.searchBtn = new System.Windows.Forms.Button();
            this.lookForTxt = new System.Windows.Forms.TextBox();
            this.rbCompany = new System.Windows.Forms.RadioButton();
            this.rbContact = new System.Windows.Forms.RadioButton();
            this.label1 = new System.Windows.Forms.Label();
            this.maintableLayoutPanel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.gridAttach)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.gridFrom)).BeginInit();
            this.buttontableLayoutPanel.SuspendLayout();
            this.selectFromGroupBox.SuspendLayout();
            this.SuspendLayout();
            // 
            // maintableLayoutPanel
            // 
            resources.ApplyResources(this.maintableLayoutPanel, "maintableLayoutPanel");
            this.maintableLayoutPanel.Controls.Add(this.gridAttach, 2, 1);
            this.maintableLayoutPanel.Controls.Add(this.gridFrom, 0, 1);
            this.maintableLayoutPanel.Controls.Add(this.lblSelectFromContacts, 0, 0);
            this.maintableLayoutPanel.Controls.Add(this.lblAttachTheseContacts, 2, 0);
            this.maintableLayoutPanel.Controls.Add(this.buttonAddSelected, 1, 1);
            this.maintableLayoutPanel.Controls.Add(this.buttonRemoveSelected, 1, 2);
            this.maintableLayoutPanel.Controls.Add(this.buttonAddAll, 1, 3);
            this.maintableLayoutPanel.Controls.Add(this.buttonRemoveAll, 1, 4);
            this.maintableLayoutPanel.Controls.Add(this.pagedDataPager1, 0, 5);
            this.maintableLayoutPanel.Name = "maintableLayoutPanel";
            // 
            // gridAttach
            // 
            this.gridAttach.AllowUserToAddRows = false;
            this.gridAttach.AllowUserToDeleteRows = false;
            this.gridAttach.AllowUserToResizeRows = false;
            this.gridAttach.BackgroundColor = System.Drawing.Color.White;
            dataGridViewCellStyle1.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleLeft;
            dataGridViewCellStyle1.BackColor = System.Drawing.SystemColors.Control;
            dataGridViewCellStyle1.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            dataGridViewCellStyle1.ForeColor = System.Drawing.SystemColors.WindowText;
            dataGridViewCellStyle1.SelectionBackColor = System.Drawing.SystemColors.Highlight;
            dataGridViewCellStyle1.SelectionForeColor = System.Drawing.SystemColors.HighlightText;
            dataGridViewCellStyle1.WrapMode = System.Windows.Forms.DataGridViewTriState.True;
            this.gridAttach.ColumnHeadersDefaultCellStyle = dataGridViewCellStyle1;
            this.gridAttach.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.gridAttach.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.contactColumnA,
            this.companyColumnA,
            this.emailColumnA});
            this.gridAttach.Cursor = System.Windows.Forms.Cursors.NoMove2D;
            dataGridViewCellStyle2.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleLeft;
            dataGridViewCellStyle2.BackColor = System.Drawing.SystemColors.Window;
            dataGridViewCellStyle2.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            dataGridViewCellStyle2.ForeColor = System.Drawing.SystemColors.ControlText;
            dataGridViewCellStyle2.SelectionBackColor = System.Drawing.SystemColors.Highlight;
            dataGridViewCellStyle2.SelectionForeColor = System.Drawing.SystemColors.HighlightText;
            dataGridViewCellStyle2.WrapMode = System.Windows.Forms.DataGridViewTriState.False;
            this.gridAttach.DefaultCellStyle = dataGridViewCellStyle2;
            resources.ApplyResources(this.gridAttach, "gridAttach");
            this.gridAttach.EditMode = System.Windows.Forms.DataGridViewEditMode.EditProgrammatically;
            this.gridAttach.Name = "gridAttach";
            dataGridViewCellStyle3.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleLeft;
            dataGridViewCellStyle3.BackColor = System.Drawing.SystemColors.Control;
            dataGridViewCellStyle3.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            dataGridViewCellStyle3.ForeColor = System.Drawing.SystemColors.WindowText;
            dataGridViewCellStyle3.SelectionBackColor = System.Drawing.SystemColors.Highlight;
            dataGridViewCellStyle3.SelectionForeColor = System.Drawing.SystemColors.HighlightText;
            dataGridViewCellStyle3.WrapMode = System.Windows.Forms.DataGridViewTriState.True;
            this.gridAttach.RowHeadersDefaultCellStyle = dataGridViewCellStyle3;
            this.gridAttach.RowHeadersVisible = false;
            this.maintableLayoutPanel.SetRowSpan(this.gridAttach, 4);
            this.gridAttach.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
            // 
            // contactColumnA
            // 
            this.contactColumnA.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
            this.contactColumnA.DataPropertyName = "Name";
            this.contactColumnA.FillWeight = 50F;
            resources.ApplyResources(this.contactColumnA, "contactColumnA");
            this.contactColumnA.Name = "contactColumnA";
            this.contactColumnA.ReadOnly = true;
            // 
            // companyColumnA
            // 
            this.companyColumnA.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
            this.companyColumnA.DataPropertyName = "Company";
            this.companyColumnA.FillWeight = 50F;
            resources.ApplyResources(this.companyColumnA, "companyColumnA");
            this.companyColumnA.Name = "companyColumnA";
            this.companyColumnA.ReadOnly = true;
            // 
            // emailColumnA
            // 
            this.emailColumnA.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
            this.emailColumnA.DataPropertyName = "Email";
            resources.ApplyResources(this.emailColumnA, "emailColumnA");
            this.emailColumnA.Name = "emailColumnA";
            this.emailColumnA.ReadOnly = true;
            // 
            // gridFrom
            // 
            this.gridFrom.AllowUserToAddRows = false;
            this.gridFrom.AllowUserToDeleteRows = false;
            this.gridFrom.AllowUserToResizeRows = false;
            this.gridFrom.BackgroundColor = System.Drawing.Color.White;
            dataGridViewCellStyle4.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleLeft;
            dataGridViewCellStyle4.BackColor = System.Drawing.SystemColors.Control;
            dataGridViewCellStyle4.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            dataGridViewCellStyle4.ForeColor = System.Drawing.SystemColors.WindowText;
            dataGridViewCellStyle4.SelectionBackColor = System.Drawing.SystemColors.Highlight;
            dataGridViewCellStyle4.SelectionForeColor = System.Drawing.SystemColors.HighlightText;
            dataGridViewCellStyle4.WrapMode = System.Windows.Forms.DataGridViewTriState.True;
            this.gridFrom.ColumnHeadersDefaultCellStyle = dataGridViewCellStyle4;
            this.gridFrom.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.gridFrom.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.contactColumn,
            this.companyColumn,
            this.EmailColumn});
            dataGridViewCellStyle5.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleLeft;
            dataGridViewCellStyle5.BackColor = System.Drawing.SystemColors.Window;
            dataGridViewCellStyle5.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            dataGridViewCellStyle5.ForeColor = System.Drawing.SystemColors.ControlText;
            dataGridViewCellStyle5.SelectionBackColor = System.Drawing.SystemColors.Highlight;
            dataGridViewCellStyle5.SelectionForeColor = System.Drawing.SystemColors.HighlightText;
            dataGridViewCellStyle5.WrapMode = System.Windows.Forms.DataGridViewTriState.False;
            this.gridFrom.DefaultCellStyle = dataGridViewCellStyle5;
            resources.ApplyResources(this.gridFrom, "gridFrom");
            this.gridFrom.EditMode = System.Windows.Forms.DataGridViewEditMode.EditProgrammatically;
            this.gridFrom.Name = "gridFrom";
            dataGridViewCellStyle6.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleLeft;
            dataGridViewCellStyle6.BackColor = System.Drawing.SystemColors.Control;
            dataGridViewCellStyle6.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            dataGridViewCellStyle6.ForeColor = System.Drawing.SystemColors.WindowText;
            dataGridViewCellStyle6.SelectionBackColor = System.Drawing.SystemColors.Highlight;
            dataGridViewCellStyle6.SelectionForeColor = System.Drawing.SystemColors.HighlightText;
            dataGridViewCellStyle6.WrapMode = System.Windows.Forms.DataGridViewTriState.True;
            this.gridFrom.RowHeadersDefaultCellStyle = dataGridViewCellStyle6;
            this.gridFrom.RowHeadersVisible = false;
            this.maintableLayoutPanel.SetRowSpan(this.gridFrom, 4);
            this.gridFrom.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
            this.gridFrom.ColumnHeaderMouseClick += new System.Windows.Forms.DataGridViewCellMouseEventHandler(this.gridFrom_ColumnHeaderMouseClick);
            this.gridFrom.SelectionChanged += new System.EventHandler(this.gridFrom_SelectionChanged);
            // 
            // contactColumn
            // 
            this.contactColumn.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
            this.contactColumn.DataPropertyName = "Name";
            this.contactColumn.FillWeight = 65.86295F;
            resources.ApplyResources(this.contactColumn, "contactColumn");
            this.contactColumn.Name = "contactColumn";
            this.contactColumn.ReadOnly = true;
            this.contactColumn.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.Programmatic;
            // 
            // companyColumn
            // 
            this.companyColumn.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
            this.companyColumn.DataPropertyName = "Company";
            this.companyColumn.FillWeight = 65.86295F;
            resources.ApplyResources(this.companyColumn, "companyColumn");
            this.companyColumn.Name = "companyColumn";
            this.companyColumn.ReadOnly = true;
            this.companyColumn.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.Programmatic;
            // 
            // EmailColumn
            // 
            this.EmailColumn.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
            this.EmailColumn.DataPropertyName = "Email";
            this.EmailColumn.FillWeight = 18.27411F;
            resources.ApplyResources(this.EmailColumn, "EmailColumn");
            this.EmailColumn.Name = "EmailColumn";
            this.EmailColumn.ReadOnly = true;
            this.EmailColumn.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.Programmatic;
            // 
            // lblSelectFromContacts
            // 
            resources.ApplyResources(this.lblSelectFromContacts, "lblSelectFromContacts");
            this.lblSelectFromContacts.Name = "lblSelectFromContacts";
            // 
            // lblAttachTheseContacts
            // 
            resources.ApplyResources(this.lblAttachTheseContacts, "lblAttachTheseContacts");
            this.lblAttachTheseContacts.Name = "lblAttachTheseContacts";
            // 
            // buttonAddSelected
            // 
            resources.ApplyResources(this.buttonAddSelected, "buttonAddSelected");
            this.buttonAddSelected.Name = "buttonAddSelected";
            this.buttonAddSelected.UseVisualStyleBackColor = true;
            this.buttonAddSelected.Click += new System.EventHandler(this.buttonAddSelected_Click);
            // 
            // buttonRemoveSelected
            // 
            resources.ApplyResources(this.buttonRemoveSelected, "buttonRemoveSelected");
            this.buttonRemoveSelected.Name = "buttonRemoveSelected";
            this.buttonRemoveSelected.UseVisualStyleBackColor = true;
            this.buttonRemoveSelected.Click += new System.EventHandler(this.buttonRemoveSelected_Click);
            // 
            // buttonAddAll
            // 
            resources.ApplyResources(this.buttonAddAll, "buttonAddAll");
            this.buttonAddAll.Name = "buttonAddAll";
            this.buttonAddAll.UseVisualStyleBackColor = true;
            this.buttonAddAll.Click += new System.EventHandler(this.buttonAddAll_Click);
            // 
            // buttonRemoveAll
            // 
            resources.ApplyResources(this.buttonRemoveAll, "buttonRemoveAll");
            this.buttonRemoveAll.Name = "buttonRemoveAll";
            this.buttonRemoveAll.UseVisualStyleBackColor = true;
            this.buttonRemoveAll.Click += new System.EventHandler(this.buttonRemoveAll_Click);
            // 
            // pagedDataPager1
            // 
            resources.ApplyResources(this.pagedDataPager1, "pagedDataPager1");
            this.pagedDataPager1.CurrentPage = 0;
            this.pagedDataPager1.Name = "pagedDataPager1";
            this.pagedDataPager1.TotalPages = 0;
            // 
            // buttontableLayoutPanel
            // 
            resources.ApplyResources(this.buttontableLayoutPanel, "buttontableLayoutPanel");
            this.buttontableLayoutPanel.Controls.Add(this.btnOK, 0, 0);
            this.buttontableLayoutPanel.Controls.Add(this.btnCancel, 1, 0);
            this.buttontableLayoutPanel.Name = "buttontableLayoutPanel";
            // 
            // btnOK
            // 
            resources.ApplyResources(this.btnOK, "btnOK");
            this.btnOK.Name = "btnOK";
            this.btnOK.UseVisualStyleBackColor = true;
            this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
            // 
            // btnCancel
            // 
            resources.ApplyResources(this.btnCancel, "btnCancel");
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.UseVisualStyleBackColor = true;
            // 
            // selectBravedorDatabaseControl
            // 
            resources.ApplyResources(this.selectBravedorDatabaseControl, "selectBravedorDatabaseControl");
            ((System.Windows.Forms.Control)(this.selectBravedorDatabaseControl)).Name = "selectBravedorDatabaseControl";
            this.selectBravedorDatabaseControl.SelectedItem = null;
            ((System.Windows.Forms.GroupBox)(this.selectBravedorDatabaseControl)).TabStop = false;
            this.selectBravedorDatabaseControl.SelectedIndexChanged += new System.EventHandler(this.selectBravedorDatabaseControl_SelectedIndexChanged);
            // 
            // privateCheckBox
            // 
            resources.ApplyResources(this.privateCheckBox, "privateCheckBox");
            this.privateCheckBox.Name = "privateCheckBox";
            this.privateCheckBox.UseVisualStyleBackColor = true;
            this.privateCheckBox.CheckedChanged += new System.EventHandler(this.privateCheckBox_CheckedChanged);
            // 
            // selectFromGroupBox
            // 
            this.selectFromGroupBox.Controls.Add(this.filterComboBox);
            this.selectFromGroupBox.Controls.Add(this.CompanyOrGroupComboBox);
            this.selectFromGroupBox.FlatStyle = System.Windows.Forms.FlatStyle.System;
            resources.ApplyResources(this.selectFromGroupBox, "selectFromGroupBox");
            this.selectFromGroupBox.Name = "selectFromGroupBox";
            this.selectFromGroupBox.TabStop = false;
            // 
            // filterComboBox
            // 
            resources.ApplyResources(this.filterComboBox, "filterComboBox");
            this.filterComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.filterComboBox.FormattingEnabled = true;
            this.filterComboBox.Items.AddRange(new object[] {
            resources.GetString("filterComboBox.Items"),
            resources.GetString("filterComboBox.Items1"),
            resources.GetString("filterComboBox.Items2")});
            this.filterComboBox.Name = "filterComboBox";
            this.filterComboBox.SelectedIndexChanged += new System.EventHandler(this.filterComboBox_SelectedIndexChanged);
            // 
            // CompanyOrGroupComboBox
            // 
            resources.ApplyResources(this.CompanyOrGroupComboBox, "CompanyOrGroupComboBox");
            this.CompanyOrGroupComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.CompanyOrGroupComboBox.FormattingEnabled = true;
            this.CompanyOrGroupComboBox.Name = "CompanyOrGroupComboBox";
            this.CompanyOrGroupComboBox.SelectedIndexChanged += new System.EventHandler(this.CompanyOrGroupComboBox_SelectedIndexChanged);
            // 
            // btnNewContact
            // 
            resources.ApplyResources(this.btnNewContact, "btnNewContact");
            this.btnNewContact.Name = "btnNewContact";
            this.btnNewContact.UseVisualStyleBackColor = true;
            this.btnNewContact.Click += new System.EventHandler(this.btnNewContact_Click);
            // 
            // searchBtn
            // 
            resources.ApplyResources(this.searchBtn, "searchBtn");
            this.searchBtn.Name = "searchBtn";
            this.searchBtn.UseVisualStyleBackColor = true;
            this.searchBtn.Click += new System.EventHandler(this.searchBtn_Click);
            // 
            // lookForTxt
            // 
            resources.ApplyResources(this.lookForTxt, "lookForTxt");
            this.lookForTxt.Name = "lookForTxt";
            // 
            // rbCompany
            // 
            resources.ApplyResources(this.rbCompany, "rbCompany");
            this.rbCompany.Name = "rbCompany";
            this.rbCompany.TabStop = true;
            this.rbCompany.UseVisualStyleBackColor = true;
            // 
            // rbContact
            // 
            resources.ApplyResources(this.rbContact, "rbContact");
            this.rbContact.Checked = true;
            this.rbContact.Name = "rbContact";
            this.rbContact.TabStop = true;
            this.rbContact.UseVisualStyleBackColor = true;
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            // 
            // SelectContactsDialog
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.btnCancel;
            this.Controls.Add(this.label1);
            this.Controls.Add(this.searchBtn);
            this.Controls.Add(this.rbCompany);
            this.Controls.Add(this.rbContact);
            this.Controls.Add(this.lookForTxt);
            this.Controls.Add(this.btnNewContact);
            this.Controls.Add(this.selectFromGroupBox);
            this.Controls.Add(this.privateCheckBox);
            this.Controls.Add(this.selectBravedorDatabaseControl);
            this.Controls.Add(this.buttontableLayoutPanel);
            this.Controls.Add(this.maintableLayoutPanel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.Fixed3D;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "SelectContactsDialog";
            this.ShowIcon = false;
            this.maintableLayoutPanel.ResumeLayout(false);
            this.maintableLayoutPanel.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.gridAttach)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.gridFrom)).EndInit();
            this.buttontableLayoutPanel.ResumeLayout(false);
            this.selectFromGroupBox.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
	}
}
