// Stand-in for the product's servers: reading and writing the document/literal SOAP 1.1 messages
// that the wsdl.exe-style proxies send (wrapped parameters in the http://tempuri.org/ namespace),
// plain or as multipart/related with attachments (see stubs/WebServices2).
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Serialization;

namespace Bravedor.StandInServer
{
    /// <summary>
    /// A SOAP fault to answer with; its message is the fault string.
    /// </summary>
    public class SoapFault : Exception
    {
        public SoapFault(string message) : base(message)
        {
        }
    }

    /// <summary>
    /// SOAP envelope helpers.
    /// </summary>
    public static class Soap
    {
        /// <summary>
        /// Namespace of the operations and their types.
        /// </summary>
        public const string Ns = "http://tempuri.org/";
        private const string EnvelopeNs = "http://schemas.xmlsoap.org/soap/envelope/";
        private static readonly Dictionary<string, XmlSerializer> serializers = new Dictionary<string, XmlSerializer>();

        /// <summary>
        /// The operation element of the body of envelope.
        /// </summary>
        public static XmlElement ReadOperation(byte[] envelope)
        {
            XmlDocument doc = new XmlDocument();
            doc.Load(new MemoryStream(envelope));
            XmlNamespaceManager nsm = new XmlNamespaceManager(doc.NameTable);
            nsm.AddNamespace("soap", EnvelopeNs);
            XmlNode body = doc.SelectSingleNode("/soap:Envelope/soap:Body", nsm);
            foreach (XmlNode node in body.ChildNodes)
            {
                if (node is XmlElement)
                {
                    return (XmlElement)node;
                }
            }
            throw new SoapFault("Empty SOAP body.");
        }

        /// <summary>
        /// Text of parameter name, or null when it was not sent.
        /// </summary>
        public static string ReadString(XmlElement op, string name)
        {
            XmlElement e = op[name, Ns];
            return e == null ? null : e.InnerText;
        }

        /// <summary>
        /// Parameter name read as a T, or null when it was not sent.
        /// </summary>
        public static T Read<T>(XmlElement op, string name) where T : class
        {
            XmlElement e = op[name, Ns];
            return e == null ? null : (T)Serializer(typeof(T), name).Deserialize(new XmlNodeReader(e));
        }

        /// <summary>
        /// The response envelope of operation: its elements in order, null ones left out.
        /// </summary>
        public static byte[] Response(string operation, IEnumerable<KeyValuePair<string, object>> elements)
        {
            return Envelope(w =>
            {
                w.WriteStartElement(operation + "Response", Ns);
                foreach (KeyValuePair<string, object> e in elements)
                {
                    if (e.Value is string || e.Value is Guid)
                    {
                        w.WriteElementString(e.Key, Ns, e.Value.ToString());
                    }
                    else if (e.Value != null)
                    {
                        Serializer(e.Value.GetType(), e.Key).Serialize(w, e.Value);
                    }
                }
                w.WriteEndElement();
            });
        }

        /// <summary>
        /// A fault envelope (soap:Server) with message as the fault string.
        /// </summary>
        public static byte[] Fault(string message)
        {
            return Envelope(w =>
            {
                w.WriteStartElement("soap", "Fault", EnvelopeNs);
                w.WriteElementString("faultcode", "soap:Server");
                w.WriteElementString("faultstring", message);
                w.WriteEndElement();
            });
        }

        /// <summary>
        /// Splits a multipart body into its parts' contents (headers dropped), in order, with each
        /// part's headers (lower-case names) in headers.
        /// </summary>
        public static List<byte[]> SplitMultipart(byte[] body, string boundary, List<Dictionary<string, string>> headers)
        {
            List<byte[]> parts = new List<byte[]>();
            byte[] marker = Encoding.ASCII.GetBytes("--" + boundary);
            int pos = IndexOf(body, marker, 0);
            while (pos >= 0)
            {
                int start = pos + marker.Length;
                if (start + 1 < body.Length && body[start] == '-' && body[start + 1] == '-')
                {
                    break;
                }
                int next = IndexOf(body, marker, start);
                if (next < 0)
                {
                    break;
                }
                int headEnd = IndexOf(body, Encoding.ASCII.GetBytes("\r\n\r\n"), start);
                Dictionary<string, string> head = new Dictionary<string, string>();
                foreach (string line in Encoding.UTF8.GetString(body, start, headEnd - start).Split(new string[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries))
                {
                    int colon = line.IndexOf(':');
                    if (colon > 0)
                    {
                        head[line.Substring(0, colon).Trim().ToLowerInvariant()] = line.Substring(colon + 1).Trim();
                    }
                }
                int contentStart = headEnd + 4;
                int contentEnd = next - 2; // the CRLF before the boundary belongs to it
                byte[] content = new byte[Math.Max(contentEnd - contentStart, 0)];
                Array.Copy(body, contentStart, content, 0, content.Length);
                parts.Add(content);
                headers.Add(head);
                pos = next;
            }
            return parts;
        }

        /// <summary>
        /// The value of parameter name in a header value such as a Content-Type, unquoted, or null.
        /// </summary>
        public static string HeaderParameter(string header, string name)
        {
            foreach (string part in (header ?? string.Empty).Split(';'))
            {
                string[] pair = part.Split(new char[] { '=' }, 2);
                if (pair.Length == 2 && pair[0].Trim().Equals(name, StringComparison.OrdinalIgnoreCase))
                {
                    return pair[1].Trim().Trim('"');
                }
            }
            return null;
        }

        private static int IndexOf(byte[] data, byte[] what, int from)
        {
            for (int i = from; i <= data.Length - what.Length; i++)
            {
                int j = 0;
                while (j < what.Length && data[i + j] == what[j])
                {
                    j++;
                }
                if (j == what.Length)
                {
                    return i;
                }
            }
            return -1;
        }

        private static byte[] Envelope(Action<XmlWriter> writeBody)
        {
            MemoryStream ms = new MemoryStream();
            XmlWriterSettings settings = new XmlWriterSettings();
            settings.Encoding = new UTF8Encoding(false);
            using (XmlWriter w = XmlWriter.Create(ms, settings))
            {
                w.WriteStartElement("soap", "Envelope", EnvelopeNs);
                w.WriteStartElement("soap", "Body", EnvelopeNs);
                writeBody(w);
                w.WriteEndElement();
                w.WriteEndElement();
            }
            return ms.ToArray();
        }

        private static XmlSerializer Serializer(Type type, string elementName)
        {
            lock (serializers)
            {
                string key = type.FullName + "|" + elementName;
                XmlSerializer serializer;
                if (!serializers.TryGetValue(key, out serializer))
                {
                    XmlRootAttribute root = new XmlRootAttribute(elementName);
                    root.Namespace = Ns;
                    serializer = new XmlSerializer(type, root);
                    serializers[key] = serializer;
                }
                return serializer;
            }
        }
    }
}
