/*
 * Wraps one address-book database entry: connection settings go to the base WebDatabaseInfo, and
 * the item keeps its own copies of the registry index, host, database name, URL and virtual name.
 * Identity rests on the registry index alone, so equality and the hash code both use it. ToString
 * formats Host and Database with the default-database resource pattern or the regular one.
 */
using System;

namespace Bravedor.Outlook.Service.Web
{
    /// <summary>
    /// Summary description for WebABDatabaseItem.
    /// </summary>
    public class WebABDatabaseItem : WebDatabaseInfo
    {
        string name = null;
        string host = null;
        bool defaultDatabase = false;
        /// <summary>
        /// Starts at -1, and the constructor always replaces it with key.
        /// </summary>
        int index = -1;
        bool valid = false;
        private string url;
        private string virtualName;

        public WebABDatabaseItem(string pad, string user, string pass, bool defaultDatabase, int key, string host, string database, string url, string virtualName)
            : base(host, database, user, pass, defaultDatabase, url, virtualName, pad)
        {
            index = key;
            // A null host or database becomes an empty string only in these local copies; the base
            // constructor still gets the raw values.
            this.host = host == null ? String.Empty : host;
            this.name = database == null ? String.Empty : database;
            this.url = url;
            this.virtualName = virtualName;
            this.defaultDatabase = defaultDatabase;
            // valid is set only here, so every constructed item reports IsValid as true.
            this.valid = true;
        }

        public int RegistryKey
        {
            get
            {
                return index;
            }
        }

        public bool IsValid
        {
            get
            {
                return this.valid;
            }
        }

        public string URL
        {
            get
            {
                return this.url;
            }
        }

        public string VirutalName
        {
            get {
                return this.virtualName;
            }
        }

        public override string ToString()
        {
            if (DefaultDatabase)
            {
                return String.Format(strings.DefaultDatabaseInfoDisplayString, Host, Database);
            }
            return String.Format(strings.DatabaseInfoDisplayString, Host, Database);
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }
            WebABDatabaseItem webObj = obj as WebABDatabaseItem;
            // Objects that are not WebABDatabaseItem fall back to the base class comparison.
            if (webObj == null)
            {
                return base.Equals(obj);
            }
            // Only the index counts, so items with keys 2 and 2 are equal even when host or
            // database differ, while keys 2 and 3 are not.
            return webObj.index == this.index;
        }

        public override int GetHashCode()
        {
            // Items are equal by their registry index, so they hash by it.
            return this.index;
        }
    }
}
