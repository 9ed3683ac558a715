using System;
using System.Windows.Forms;

namespace Bravedor.Outlook.Service.Interfaces
{
    /// <summary>
    /// The provider's options page.
    /// </summary>
    public interface IUserInterface
    {
        /// <summary>
        /// The control shown on the options page.
        /// </summary>
        Control OptionsControl { get; }

        /// <summary>
        /// The page title.
        /// </summary>
        string TitleText { get; }

        /// <summary>
        /// True when a setting on the page was changed.
        /// </summary>
        bool HasChanges { get; }

        /// <summary>
        /// Stores the changed settings.
        /// </summary>
        void Save();
    }
}
