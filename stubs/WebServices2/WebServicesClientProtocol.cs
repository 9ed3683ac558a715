// Stand-in for Web Services Enhancements (WSE) 2.0, Microsoft.Web.Services2: a SOAP client
// protocol whose RequestSoapContext carries attachments.
//
// On the wire: a call without attachments is the plain SOAP request of SoapHttpClientProtocol.
// A call with attachments is sent as one MIME multipart/related body (SOAP with attachments):
//   Content-Type: multipart/related; type="text/xml"; boundary="<boundary>"
//   part 1: the SOAP envelope (Content-Type of the plain request, Content-ID: <soap>)
//   part n: attachment n-1 (Content-Type: its type, Content-ID: <attachment{n-1}>, raw bytes)
// The SOAPAction header is the same as for the plain request. The attachments are sent once:
// after the call RequestSoapContext is a new, empty context.
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Web.Services.Protocols;
using Microsoft.Web.Services2.Dime;

namespace Microsoft.Web.Services2
{
    /// <summary>
    /// What goes with the next request beside its SOAP envelope.
    /// </summary>
    public class SoapContext
    {
        private DimeAttachmentCollection attachments = new DimeAttachmentCollection();

        /// <summary>
        /// Attachments sent with the request.
        /// </summary>
        public DimeAttachmentCollection Attachments
        {
            get { return attachments; }
        }
    }

    /// <summary>
    /// Base class of generated web service proxies that send attachments.
    /// </summary>
    public class WebServicesClientProtocol : SoapHttpClientProtocol
    {
        private SoapContext requestSoapContext = new SoapContext();

        /// <summary>
        /// Context of the next request.
        /// </summary>
        public SoapContext RequestSoapContext
        {
            get { return requestSoapContext; }
        }

        /// <summary>
        /// Hands out a request that sends the attachments of RequestSoapContext with the envelope.
        /// </summary>
        protected override WebRequest GetWebRequest(Uri uri)
        {
            WebRequest request = base.GetWebRequest(uri);
            if (requestSoapContext.Attachments.Count == 0)
            {
                return request;
            }
            AttachmentsWebRequest ret = new AttachmentsWebRequest(request, requestSoapContext.Attachments);
            requestSoapContext = new SoapContext();
            return ret;
        }

        /// <summary>
        /// A request that collects the SOAP envelope and sends it with the attachments as multipart/related.
        /// </summary>
        private class AttachmentsWebRequest : WebRequest
        {
            private WebRequest inner;
            private DimeAttachmentCollection attachments;
            private MemoryStream envelope = new MemoryStream();
            private string contentType;

            internal AttachmentsWebRequest(WebRequest inner, DimeAttachmentCollection attachments)
            {
                this.inner = inner;
                this.attachments = attachments;
            }

            public override string Method
            {
                get { return inner.Method; }
                set { inner.Method = value; }
            }

            public override WebHeaderCollection Headers
            {
                get { return inner.Headers; }
                set { inner.Headers = value; }
            }

            public override string ContentType
            {
                get { return contentType; }
                set { contentType = value; }
            }

            public override Stream GetRequestStream()
            {
                return envelope;
            }

            public override WebResponse GetResponse()
            {
                string boundary = "----=_Part_" + Guid.NewGuid().ToString("N");
                inner.ContentType = "multipart/related; type=\"text/xml\"; boundary=\"" + boundary + "\"";
                using (Stream s = inner.GetRequestStream())
                {
                    WritePart(s, boundary, contentType, "soap", envelope.ToArray());
                    for (int i = 0; i < attachments.Count; i++)
                    {
                        MemoryStream content = new MemoryStream();
                        attachments[i].Stream.CopyTo(content);
                        WritePart(s, boundary, attachments[i].Type, "attachment" + i, content.ToArray());
                    }
                    byte[] end = Encoding.ASCII.GetBytes("--" + boundary + "--\r\n");
                    s.Write(end, 0, end.Length);
                }
                return inner.GetResponse();
            }

            private static void WritePart(Stream s, string boundary, string type, string id, byte[] content)
            {
                byte[] head = Encoding.ASCII.GetBytes("--" + boundary + "\r\nContent-Type: " + type + "\r\nContent-ID: <" + id + ">\r\n\r\n");
                s.Write(head, 0, head.Length);
                s.Write(content, 0, content.Length);
                s.Write(new byte[] { 13, 10 }, 0, 2);
            }
        }
    }
}
