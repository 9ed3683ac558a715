using System;

namespace bravedor.web.api
{
    /// <summary>
    /// Gives the key that identifies the program to the Web API when it asks for a token.
    /// </summary>
    public class AuthenticationTokenHandler
    {
        private BravedorWebApiConfiguration configuration;

        /// <summary>
        /// Creates the handler for the given settings.
        /// </summary>
        public AuthenticationTokenHandler(BravedorWebApiConfiguration configuration)
        {
            this.configuration = configuration;
        }

        /// <summary>
        /// The value of the ApiKey header for a request to requestUri: the key the program was
        /// issued, held in the settings' BearerToken until sign-in replaces it.
        /// </summary>
        /// <param name="requestUri">the address the request goes to</param>
        /// <returns>the API key</returns>
        public string GetApiKey(Uri requestUri)
        {
            return configuration.BearerToken;
        }
    }
}
