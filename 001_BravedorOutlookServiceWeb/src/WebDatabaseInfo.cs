using System;
using Bravedor.Outlook.Service.Interfaces;

namespace Bravedor.Outlook.Service.Web
{
    /// <summary>
    /// Represents the connection information required to turn an APFW sql server database into one 
    /// of the Addrees Books that can be searched using adress search.
    /// </summary>
    public class WebDatabaseInfo : IDatabaseInfo
    {
        private bool defaultDatabase;
        private string databaseHost = string.Empty;
        private string databaseName = string.Empty;
        private string userName = string.Empty;
        private string password = string.Empty;
        private string url = string.Empty;
        private string virtualName = string.Empty;
        private string padFile = string.Empty;

        //only allow construct from service
        internal WebDatabaseInfo()
        {
        }

        /// <summary>
        /// The connection is built with no pad file. The PadFile property then returns an empty
        /// string.
        /// </summary>
        public WebDatabaseInfo(string host, string database, string user, string password, bool defaultDatabase, string serviceUrl, string virtualName) : this(host, database, user, password, defaultDatabase, serviceUrl, virtualName, string.Empty)
        {
        }
        /// <summary>
        /// Null arguments become empty strings, so every property is non-null. Only the user name
        /// is trimmed.
        /// </summary>
        public WebDatabaseInfo(string host, string database, string user, string password, bool defaultDatabase, string serviceUrl, string virtualName, string padFile)
        {
            this.databaseHost = (host == null ? string.Empty : host);
            this.databaseName = (database == null ? string.Empty : database);
            this.userName = (user == null ? string.Empty : user.Trim());
            this.password = (password == null ? string.Empty : password);
            this.url = (serviceUrl == null ? string.Empty : serviceUrl);
            this.virtualName = (virtualName == null ? string.Empty : virtualName);
            this.padFile = (padFile == null ? string.Empty : padFile);
            this.defaultDatabase = defaultDatabase;
        }

        /// <summary>
        /// Gets the name of the database
        /// </summary>
        /// <value>The database.</value>
        public string Host
        {
            get { return this.databaseHost; }
        }

        /// <summary>
        /// Gets the name of the database.
        /// </summary>
        /// <value>The database.</value>
        public string Database
        {
            get { return this.databaseName; }
        }

        /// <summary>
        /// Gets the name of the user.
        /// </summary>
        /// <value>The name of the user.</value>
        public string UserName
        {
            get { return this.userName; }
        }

        /// <summary>
        /// Gets the password.
        /// </summary>
        /// <value>The password.</value>
        public string Password
        {
            get { return this.password; }
        }

        /// <summary>
        /// Returns true if this information relates to the default database
        /// </summary>
        /// <value></value>
        public bool DefaultDatabase
        {
            get
            {
                return this.defaultDatabase;
            }
        }

        /// <summary>
        /// URL of the Web Service
        /// </summary>
        /// <value></value>
        public string Url
        {
            get
            {
                return this.url;
            }
        }

        /// <summary>
        /// Optional virtual folder name for the Web service
        ///  e.g Bravedor.Data.WS is installed as virtual folder Zw1
        /// </summary>
        /// <value></value>
        public string VirtualFolderName
        {
            get
            {
                return this.virtualName;
            }
        }

        
        /// <summary>
        /// A string suitable for display to the user containing the key info sprint.
        /// </summary>
        /// <returns></returns>
        public string AltToString()
        {
            // The default database is marked as such, as in ToString.
            if (this.DefaultDatabase)
                return string.Format(strings.WebDBInfoFormatDefault, Url, Database);
            else
                return string.Format(strings.WebDBInfoFormat, Url, Database);
        }

        /// <summary>
        /// returns a string representing the address Book Info.
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {//localised text
            if (this.DefaultDatabase)
                return string.Format(strings.WebDBInfoFormatDefault, Url, Database);
            else
                return string.Format(strings.WebDBInfoFormat, Url, Database);
        }

        /// <summary>
        /// Host, database, user name, URL and virtual folder name are compared ignoring case, and
        /// the user name is also trimmed. The password must match exactly. DefaultDatabase and
        /// PadFile play no part.
        /// </summary>
        public override bool Equals(object value)
        {
            WebDatabaseInfo wdi = value as WebDatabaseInfo;
            if (wdi == null)
            {
                return false;
            }
            
            bool answer = false;
            //local vars help with debugging
            string hIn = (this.Host == null ? string.Empty : this.Host.ToLower());
            string dbIn = (this.Database == null ? string.Empty : this.Database.ToLower());
            string unIn = (this.UserName == null ? string.Empty : this.UserName.Trim().ToLower());
            string pwIn = (this.Password == null ? string.Empty : this.Password);
            string uIn = (this.Url == null ? string.Empty : this.Url.ToLower());
            string lIn = (this.VirtualFolderName == null ? string.Empty : this.VirtualFolderName.ToLower());
            
            string hCheck = (wdi.Host == null ? string.Empty : wdi.Host.ToLower());
            string dbCheck = (wdi.Database == null ? string.Empty : wdi.Database.ToLower());
            string unCheck = (wdi.UserName == null ? string.Empty : wdi.UserName.Trim().ToLower());
            string pwCheck = (wdi.Password == null ? string.Empty : wdi.Password);
            string uCheck = (wdi.Url == null ? string.Empty : wdi.Url.ToLower());
            string lCheck = (wdi.VirtualFolderName == null ? string.Empty : wdi.VirtualFolderName.ToLower());

            if (hIn.Equals(hCheck) && dbIn.Equals(dbCheck) && unIn.Equals(unCheck) && pwIn.Equals(pwCheck) && uIn.Equals(uCheck) && lIn.Equals(lCheck))
            {//all the same
                answer = true;
            }

            return answer;
        }

        public override int GetHashCode()
        {
            // Case is ignored where Equals ignores it, so equal instances hash alike.
            return this.databaseHost.ToLower().GetHashCode() ^ this.databaseName.ToLower().GetHashCode() ^ this.userName.ToLower().GetHashCode() ^ this.password.GetHashCode() ^ this.url.ToLower().GetHashCode();
        }

        public string PadFile
        {
            get { return padFile; }
        }
    }
}
