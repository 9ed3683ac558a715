using Microsoft.Win32;

namespace bravedor.web.api
{
    /// <summary>
    /// Settings of the calls to the BRAVEDOR Web API.
    /// </summary>
    public class BravedorWebApiConfiguration
    {
        private const string ADDRESS_BOOK_KEY = @"Software\BRAVEDOR\APFWOutlookAddressBooks\1";
        private const string WEB_API_URL_VALUE = "WebAPIURL";
        private const string DEFAULT_BASE_URL = "http://localhost";

        /// <summary>
        /// The key the program was issued until sign-in, then the token /authorize gave.
        /// </summary>
        public string BearerToken { get; set; }

        /// <summary>
        /// The BRAVEDOR database the calls are for.
        /// </summary>
        public string BravedorDatabaseName { get; set; }

        /// <summary>
        /// The credentials, "user:password".
        /// </summary>
        public string Credentials { get; set; }

        /// <summary>
        /// The address of the Web API: the WebAPIURL of the first address book, without a trailing '/';
        /// http://localhost when there is none.
        /// </summary>
        public string BASE_URL
        {
            get
            {
                using (RegistryKey key = Registry.CurrentUser.OpenSubKey(ADDRESS_BOOK_KEY))
                {
                    string url = (key != null ? key.GetValue(WEB_API_URL_VALUE) as string : null);
                    return string.IsNullOrEmpty(url) ? DEFAULT_BASE_URL : url.TrimEnd('/');
                }
            }
        }
    }
}
