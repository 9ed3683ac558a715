namespace Bravedor.Security.Cryptography
{
    /// <summary>
    /// Hands out the helper that encodes database information and files for the web services.
    /// </summary>
    public static class DebugHelper
    {
        /// <summary>
        /// Starts a session with the encoding helper.
        /// </summary>
        /// <param name="security">receives the helper, set up with its keys</param>
        public static void InitDebugSession(out Security security)
        {
            security = new Security();
        }
    }
}
