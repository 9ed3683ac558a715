namespace bravedor.web.api
{
    /// <summary>
    /// Client of the BRAVEDOR Web API.
    /// </summary>
    public class ApiClient
    {
        private BravedorWebApiConfiguration configuration;

        /// <summary>
        /// Creates a client with the given settings.
        /// </summary>
        public ApiClient(BravedorWebApiConfiguration configuration)
        {
            this.configuration = configuration;
        }

        /// <summary>
        /// The settings the client calls with.
        /// </summary>
        public BravedorWebApiConfiguration Configuration
        {
            get { return configuration; }
        }
    }
}
