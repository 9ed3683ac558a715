/*
 * Loads the history settings from the configuration service into the controls, tracks whether the
 * user has changed them, and writes back only the changed ones. The constructor fills the controls
 * and records a baseline for each setting. HasChanges compares the controls against those
 * baselines, except the format option, which it compares against the stored service value itself.
 * Save writes each changed setting and moves its baseline, so HasChanges then reports false until
 * the user edits again.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

using Bravedor.Outlook.Service.Interfaces;
using Bravedor.Outlook.Service.Shared;

namespace Bravedor.Outlook.Service.Web
{
	public partial class WebOptionsControl : UserControl, IUserInterface
	{
		#region fields
		private IServiceProvider serviceProvider;
		private IConfigurationService configService;
		/// <summary>
		/// Baseline for the private-history checkbox, set at load and moved by Save.
		/// </summary>
		private bool historySendPrivateOption;
		/// <summary>
		/// True when exactly one address book exists; the read-only text box then replaces the
		/// combo, and HasDatabaseChanged always returns false.
		/// </summary>
		private bool isOnlyOneAddressBook;
		/// <summary>
		/// Combo index of the stored record-history option. It stays -1 when no enum member matches
		/// the stored value, so an unselected combo (SelectedIndex -1) counts as unchanged.
		/// </summary>
		private int recordHistoryOptionConfiguredIndex = -1;
		/// <summary>
		/// Baseline database that HasDatabaseChanged compares the combo selection against; null
		/// until LoadDatabaseAndAddressBook sets it.
		/// </summary>
		private IDatabaseInfo configuredDB;

		#endregion

		#region Constructor
        public WebOptionsControl(IServiceProvider services)
        {
            // Runs first so the controls exist before the load methods fill them; the service
            // lookup must also come before those methods, since each one reads configService.
            this.InitializeComponent();
            this.serviceProvider = services;
            this.configService = (IConfigurationService)this.serviceProvider.GetService(typeof(IConfigurationService));
            this.LoadHistoryOptions();
            this.SetConfigureHistoryFormatOption();
            this.SetHistoryPrivateOption();
            this.LoadDatabaseAndAddressBook();
        }

        #endregion

        #region IUserInterface members

        Control IUserInterface.OptionsControl
        {
            get
            {
                return this;
            }
        }

        public string TitleText
        {
            get
            {
                return this.titleText.Text;
            }
        }

        public bool HasChanges
        {
            get
            {
                return this.HasDatabaseChanged() || this.HasFormatOptionChanged() || this.HasHistoryOptionChanged() || this.HasHistoryPrivateOptionChanged();
                
            }
        }

        public void Save()
        {
            if (this.HasDatabaseChanged().Equals(true))
            {
                // The baseline takes the stored database too, so the next HasChanges sees no
                // difference.
                this.configService.Database = this.configuredDB = (IDatabaseInfo)this.historyDBCombo.SelectedItem;
            }

            if (this.HasFormatOptionChanged().Equals(true))
            {
                // The three radio buttons share one group box, so checking one clears the others;
                // the final else stands for the attachments button.
                if (this.dateTimeSubjectRB.Checked.Equals(true))
                {
                    this.configService.FormatSendOption = HistoryFormatOptions.SubjectOnly;
                }
                else if (this.dateTimeSubjectMessageRB.Checked.Equals(true))
                {
                    this.configService.FormatSendOption = HistoryFormatOptions.SubjectAndMessage;
                }
                else
                {
                    this.configService.FormatSendOption = HistoryFormatOptions.IncludeAttachments;
                }
            }

            if (this.HasHistoryOptionChanged().Equals(true))
            {
                // The combo holds localized text, so the selected text is mapped back to the enum
                // value through Localization.GetValue, the counterpart of the GetText used when
                // filling the combo; the index then becomes the new baseline.
                this.configService.DefaultSendRecordHistoryOption =
                    (RecordHistoryOption)Localization.GetValue(typeof(RecordHistoryOption), this.historyOptionCbo.SelectedItem.ToString());
                this.recordHistoryOptionConfiguredIndex = this.historyOptionCbo.SelectedIndex;
            }

            if (this.HasHistoryPrivateOptionChanged().Equals(true))
            {
                this.configService.HistorySendPrivateOption = this.historySendPrivateOption =
                    this.historyPrivateCB.Checked;
            }
        }
		#endregion

		#region private methods

		private void SetConfigureHistoryFormatOption()
		{
			// A stored value outside these three cases leaves the designer default, subject and
			// message, checked.
			switch (this.configService.FormatSendOption)
			{
				case HistoryFormatOptions.SubjectOnly:
					this.dateTimeSubjectRB.Checked = true;
					break;
				case HistoryFormatOptions.SubjectAndMessage:
					this.dateTimeSubjectMessageRB.Checked = true;
					break;
				case HistoryFormatOptions.IncludeAttachments:
					this.asAttachmentRB.Checked = true;
					break;
			}
		}

		private void LoadDatabaseAndAddressBook()
		{
			try
			{
				// Reading the database can throw. With no address books the text box is shown and
				// the combo is never filled; any other failure is only shown, and loading
				// continues with configuredDB still null.
				this.configuredDB = this.configService.Database;
			}
			catch (ConfigurationServiceNoAddressBooksException)
			{
				this.historyDBCombo.Visible = false;
				this.singleAddressBook.Visible = true;
				return;
			}
			catch (Exception e)
			{
				MessageBox.Show(e.Message);
			}

			IOutlookAddressBookService abService = (IOutlookAddressBookService)this.serviceProvider.GetService(typeof(IOutlookAddressBookService));

			IDatabaseInfo firstDB = abService.FirstAddressBook;

			// if this is the first time using the service configure the first db as the configured db
			if (this.configuredDB == null)
			{
				// First use: nothing is stored, so the default slot from the address book service
				// becomes both the baseline and the stored value.
				this.configuredDB = firstDB;
				this.configService.Database = firstDB;
			}

			// populate the combobox
			this.isOnlyOneAddressBook = abService.AddressBooks.Count.Equals(1);
			if (this.isOnlyOneAddressBook)
			{
				this.historyDBCombo.Visible = false;
				this.singleAddressBook.Visible = true;
				this.singleAddressBook.Text = this.configuredDB.ToString();
			}
			else
			{
				this.singleAddressBook.Visible = false;
				this.historyDBCombo.Visible = true;
				this.historyDBCombo.Items.AddRange(abService.AddressBooks.ToArray());
				// FindString gives a first guess: the first item whose text starts with the
				// configured name, ignoring case. The equality search below overrides it when an
				// exact match exists; e.g. configured Sales with items Sales East, Sales selects
				// index 0 first, then index 1.
				int index = this.historyDBCombo.FindString(this.configuredDB.ToString());
				if(index > -1)
				{
					this.historyDBCombo.SelectedIndex = index;
				}else if(this.historyDBCombo.Items.Count > 0)
				{
					this.historyDBCombo.SelectedIndex = 0;
				}
				for (int i = 0; i < abService.AddressBooks.Count; i++)
				{
					if (this.configuredDB.Equals(abService.AddressBooks[i]))
					{
						index = i;
						break;
					}
				}
				// Keeps an index from either search within the items the combo actually holds.
				if (index > -1 && index < this.historyDBCombo.Items.Count)
				{
					this.historyDBCombo.SelectedIndex = index;
				}
			}
		}

        private void LoadHistoryOptions()
        {
            // Enum.GetValues returns members ordered by numeric value, so the combo indexes follow
            // that order.
            var historyItems = Enum.GetValues(typeof(RecordHistoryOption));
            // configured option
            RecordHistoryOption configuredHistoryItem = this.configService.DefaultSendRecordHistoryOption;
            foreach(var item in historyItems)
            {
                int index = this.historyOptionCbo.Items.Add(Localization.GetText((Enum)item));
                // set index of configured
                if(item.Equals(configuredHistoryItem))
                {
                    this.historyOptionCbo.SelectedIndex = index;
                    this.recordHistoryOptionConfiguredIndex = index;
                }
            }
        }

		private void SetHistoryPrivateOption()
		{
			// Sets the checkbox and the baseline from the same stored value, so
			// HasHistoryPrivateOptionChanged starts out false.
			this.historySendPrivateOption = this.historyPrivateCB.Checked = this.configService.HistorySendPrivateOption;
		}

		private bool HasFormatOptionChanged()
		{
			bool result = false;
			// Compares against the stored value instead of a baseline field, so once Save writes
			// FormatSendOption this returns false with no extra bookkeeping; an unknown stored
			// value also yields false.
			switch (this.configService.FormatSendOption)
			{
				case HistoryFormatOptions.SubjectOnly:
					result = this.dateTimeSubjectRB.Checked.Equals(false);
					break;
				case HistoryFormatOptions.SubjectAndMessage:
					result = this.dateTimeSubjectMessageRB.Checked.Equals(false);
					break;
				case HistoryFormatOptions.IncludeAttachments:
					result = this.asAttachmentRB.Checked.Equals(false);
					break;
			}
			return result;
		}

		private bool HasDatabaseChanged()
		{
			// With one book or an empty combo no selection can differ, and SelectedItem is never
			// read when nothing is listed.
			if (this.isOnlyOneAddressBook || this.historyDBCombo.Items.Count.Equals(0))
			{
				return false;
			}
			
			IDatabaseInfo selectedDB = (IDatabaseInfo)this.historyDBCombo.SelectedItem;
			return this.configuredDB.Equals(selectedDB).Equals(false);
		}

		private bool HasHistoryOptionChanged()
		{
			return this.recordHistoryOptionConfiguredIndex.Equals(this.historyOptionCbo.SelectedIndex).Equals(false);
		}

		private bool HasHistoryPrivateOptionChanged()
		{
			return this.historySendPrivateOption.Equals(this.historyPrivateCB.Checked).Equals(false);
		}
		#endregion

	}
}
