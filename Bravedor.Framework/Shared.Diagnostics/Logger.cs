namespace Bravedor.Shared.Diagnostics
{
    /// <summary>
    /// Writes debug messages of a component to the product's log (see <see cref="Trace"/>).
    /// </summary>
    public class Logger
    {
        /// <summary>
        /// Writes a debug message.
        /// </summary>
        /// <param name="source">the part of the component that writes</param>
        /// <param name="message">the message</param>
        public void WriteDebug(string source, string message)
        {
            Trace.Write(source, "Debug", message);
        }
    }
}
