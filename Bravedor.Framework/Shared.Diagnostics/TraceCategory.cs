namespace Bravedor.Shared.Diagnostics
{
    /// <summary>
    /// The part of the product a trace entry comes from.
    /// </summary>
    public enum TraceCategory
    {
        /// <summary>
        /// Calls to the web services and the Web API.
        /// </summary>
        SHL_WEBSERVICES,

        /// <summary>
        /// A component such as the mail merge program.
        /// </summary>
        SHL_COMPONENT
    }
}
