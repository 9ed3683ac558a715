using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Bravedor.Outlook.Service.Interfaces;

namespace Bravedor.Outlook.Service.Shared
{
    /// <summary>
    /// A group box with a drop-down list of databases to choose from.
    /// </summary>
    public class SelectBravedorDatabaseControl : GroupBox
    {
        private ComboBox databaseCombo;
        private List<IDatabaseInfo> items;

        /// <summary>
        /// Raised when another database is selected, by the user or through SelectedItem.
        /// </summary>
        public event EventHandler SelectedIndexChanged;

        public SelectBravedorDatabaseControl()
        {
            databaseCombo = new ComboBox();
            databaseCombo.DropDownStyle = ComboBoxStyle.DropDownList;
            databaseCombo.Dock = DockStyle.Fill;
            databaseCombo.SelectedIndexChanged += new EventHandler(databaseCombo_SelectedIndexChanged);
            Controls.Add(databaseCombo);
        }

        /// <summary>
        /// The databases listed, shown by their ToString.
        /// </summary>
        public List<IDatabaseInfo> Items
        {
            get { return items; }
            set
            {
                items = value;
                databaseCombo.Items.Clear();
                if (items != null)
                {
                    databaseCombo.Items.AddRange(items.ToArray());
                }
            }
        }

        /// <summary>
        /// The selected database, or null. Setting selects the listed item equal to the value.
        /// </summary>
        public IDatabaseInfo SelectedItem
        {
            get { return (IDatabaseInfo)databaseCombo.SelectedItem; }
            set { databaseCombo.SelectedIndex = (value == null || items == null) ? -1 : items.IndexOf(value); }
        }

        private void databaseCombo_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (SelectedIndexChanged != null)
            {
                SelectedIndexChanged(this, e);
            }
        }
    }
}
