using System;

namespace Bravedor.Outlook.Service.Shared
{
    /// <summary>
    /// A sender or recipient of an e-mail. Two are equal when address (any case) and name match.
    /// </summary>
    public class RecipientInfo
    {
        private string emailAddress;
        private string displayName;

        public RecipientInfo(string emailAddress, string displayName)
        {
            this.emailAddress = emailAddress;
            this.displayName = displayName;
        }

        /// <summary>
        /// The e-mail address.
        /// </summary>
        public string EmailAddress
        {
            get { return emailAddress; }
        }

        /// <summary>
        /// The name shown for the address.
        /// </summary>
        public string DisplayName
        {
            get { return displayName; }
        }

        public override bool Equals(object obj)
        {
            RecipientInfo other = obj as RecipientInfo;
            return other != null &&
                string.Equals(emailAddress, other.emailAddress, StringComparison.OrdinalIgnoreCase) &&
                string.Equals(displayName, other.displayName);
        }

        public override int GetHashCode()
        {
            return (emailAddress == null ? 0 : emailAddress.ToLowerInvariant().GetHashCode()) ^
                (displayName == null ? 0 : displayName.GetHashCode());
        }
    }
}
