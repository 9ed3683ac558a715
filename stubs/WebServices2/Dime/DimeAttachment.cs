// Stand-in for Web Services Enhancements (WSE) 2.0, Microsoft.Web.Services2.Dime: an attachment
// that WebServicesClientProtocol sends with the SOAP call (see WebServicesClientProtocol.cs).
using System.Collections.ObjectModel;
using System.IO;

namespace Microsoft.Web.Services2.Dime
{
    /// <summary>
    /// How the type of an attachment is given.
    /// </summary>
    public enum TypeFormat
    {
        /// <summary>
        /// The type is a media type such as application/octet-stream.
        /// </summary>
        MediaType
    }

    /// <summary>
    /// One attachment of a request: its type and its content.
    /// </summary>
    public class DimeAttachment
    {
        private string type;
        private TypeFormat typeFormat;
        private Stream stream;

        /// <summary>
        /// Creates an attachment of the given type whose content is read from stream when the call is sent.
        /// </summary>
        public DimeAttachment(string type, TypeFormat typeFormat, Stream stream)
        {
            this.type = type;
            this.typeFormat = typeFormat;
            this.stream = stream;
        }

        /// <summary>
        /// The media type of the content.
        /// </summary>
        public string Type
        {
            get { return type; }
        }

        /// <summary>
        /// The content.
        /// </summary>
        public Stream Stream
        {
            get { return stream; }
        }
    }

    /// <summary>
    /// The attachments of a request.
    /// </summary>
    public class DimeAttachmentCollection : Collection<DimeAttachment>
    {
    }
}
