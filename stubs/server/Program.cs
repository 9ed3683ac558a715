// Stand-in for the product's servers: one small HTTP server on a loopback port for both parts.
//   mono Bravedor.StandInServer.exe PORT DATAFOLDER
// It listens on 127.0.0.1:PORT and answers for both host names 127.0.0.1 and localhost.
// It serves, under any path prefix (so one address can be both the address book's Url and its
// WebAPIURL):
//   POST .../*.asmx            the SOAP history services (HistoryService.cs)
//   GET  .../authorize         Basic user:password with ApiKey and ClientID headers: a bearer token (text)
//   GET  .../preauth           Basic user:password with Bravedor-Database-Name: 200 for a user of that database
//   POST .../api/templates     multipart upload with a bearer token from /authorize: stores the file
// DATAFOLDER receives what is written; when it is new the shipped App_Data files are copied in
// first. It runs until the process is stopped.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;

namespace Bravedor.StandInServer
{
    /// <summary>
    /// The server process.
    /// </summary>
    public static class Program
    {
        private static DataStore store;
        private static HistoryService history;
        private static readonly ConcurrentDictionary<string, string> tokens = new ConcurrentDictionary<string, string>();

        /// <summary>
        /// Serves on 127.0.0.1:args[0] with the data folder args[1].
        /// </summary>
        public static int Main(string[] args)
        {
            int port;
            if (args.Length != 2 || !int.TryParse(args[0], out port))
            {
                Console.Error.WriteLine("usage: Bravedor.StandInServer.exe PORT DATAFOLDER");
                return 2;
            }
            store = new DataStore(args[1], Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "App_Data"));
            history = new HistoryService(store);

            HttpListener listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            listener.Prefixes.Add("http://localhost:" + port + "/");
            listener.Start();
            Console.WriteLine("Listening on http://127.0.0.1:" + port + "/, data in " + Path.GetFullPath(args[1]));
            while (true)
            {
                HttpListenerContext context = listener.GetContext();
                ThreadPool.QueueUserWorkItem(_ => Handle(context));
            }
        }

        private static void Handle(HttpListenerContext context)
        {
            HttpListenerRequest request = context.Request;
            string path = request.Url.AbsolutePath.TrimEnd('/');
            int status = 404;
            byte[] answer = new byte[0];
            string contentType = "text/plain; charset=utf-8";
            try
            {
                byte[] body = ReadAll(request.InputStream);
                if (request.HttpMethod == "POST" && path.EndsWith(".asmx", StringComparison.OrdinalIgnoreCase))
                {
                    contentType = "text/xml; charset=utf-8";
                    status = Soap(request.ContentType, body, out answer);
                }
                else if (request.HttpMethod == "GET" && path.EndsWith("/authorize"))
                {
                    status = Authorize(request, out answer);
                }
                else if (request.HttpMethod == "GET" && path.EndsWith("/preauth"))
                {
                    string[] basic = Basic(request);
                    status = basic != null && store.IsUser(request.Headers["Bravedor-Database-Name"], basic[0], basic[1]) ? 200 : 401;
                }
                else if (request.HttpMethod == "POST" && path.EndsWith("/api/templates"))
                {
                    status = UploadTemplate(request, body, out answer);
                }
            }
            catch (Exception e)
            {
                status = 500;
                answer = Encoding.UTF8.GetBytes(e.ToString());
            }
            Console.WriteLine(request.HttpMethod + " " + request.Url.PathAndQuery + " -> " + status);
            try
            {
                context.Response.StatusCode = status;
                context.Response.ContentType = contentType;
                context.Response.ContentLength64 = answer.Length;
                context.Response.OutputStream.Write(answer, 0, answer.Length);
                context.Response.Close();
            }
            catch (Exception)
            {
                // The client went away.
            }
        }

        /// <summary>
        /// Runs a SOAP call, plain or multipart/related (envelope first, then the attachments).
        /// </summary>
        private static int Soap(string contentType, byte[] body, out byte[] answer)
        {
            byte[] envelope = body;
            List<byte[]> attachments = new List<byte[]>();
            if (contentType != null && contentType.StartsWith("multipart/related", StringComparison.OrdinalIgnoreCase))
            {
                attachments = StandInServer.Soap.SplitMultipart(body, StandInServer.Soap.HeaderParameter(contentType, "boundary"), new List<Dictionary<string, string>>());
                envelope = attachments[0];
                attachments.RemoveAt(0);
            }
            try
            {
                System.Xml.XmlElement op = StandInServer.Soap.ReadOperation(envelope);
                answer = StandInServer.Soap.Response(op.LocalName, history.Invoke(op, attachments));
                return 200;
            }
            catch (Exception e)
            {
                answer = StandInServer.Soap.Fault(e is SoapFault ? e.Message : e.ToString());
                return 500;
            }
        }

        /// <summary>
        /// A bearer token for a known user (of the database named, when one is), 401 otherwise.
        /// </summary>
        private static int Authorize(HttpListenerRequest request, out byte[] answer)
        {
            answer = new byte[0];
            string[] basic = Basic(request);
            if (basic == null || string.IsNullOrEmpty(request.Headers["ApiKey"]) || string.IsNullOrEmpty(request.Headers["ClientID"]))
            {
                return 401;
            }
            string database = request.Headers["Bravedor-Database-Name"];
            if (string.IsNullOrEmpty(database))
            {
                database = store.DatabaseOfUser(basic[0], basic[1]);
            }
            if (database == null || !store.IsUser(database, basic[0], basic[1]))
            {
                return 401;
            }
            string token = Guid.NewGuid().ToString("N");
            tokens[token] = database;
            answer = Encoding.UTF8.GetBytes(token);
            return 200;
        }

        /// <summary>
        /// Stores the file parts of a multipart upload under their file names (the last part of the
        /// path sent); 401 without a token from /authorize.
        /// </summary>
        private static int UploadTemplate(HttpListenerRequest request, byte[] body, out byte[] answer)
        {
            answer = new byte[0];
            string auth = request.Headers["Authorization"] ?? string.Empty;
            if (!auth.StartsWith("Bearer ") || !tokens.ContainsKey(auth.Substring(7).Trim()))
            {
                return 401;
            }
            List<Dictionary<string, string>> headers = new List<Dictionary<string, string>>();
            List<byte[]> parts = StandInServer.Soap.SplitMultipart(body, StandInServer.Soap.HeaderParameter(request.ContentType, "boundary"), headers);
            StringBuilder stored = new StringBuilder();
            for (int i = 0; i < parts.Count; i++)
            {
                string disposition;
                headers[i].TryGetValue("content-disposition", out disposition);
                string name = StandInServer.Soap.HeaderParameter(disposition, "filename");
                if (!string.IsNullOrEmpty(name))
                {
                    name = name.Substring(name.LastIndexOfAny(new char[] { '\\', '/' }) + 1);
                    stored.AppendLine(store.AddTemplate(name, parts[i]));
                }
            }
            answer = Encoding.UTF8.GetBytes(stored.ToString());
            return stored.Length > 0 ? 200 : 400;
        }

        /// <summary>
        /// User and password of a Basic Authorization header, or null.
        /// </summary>
        private static string[] Basic(HttpListenerRequest request)
        {
            string auth = request.Headers["Authorization"] ?? string.Empty;
            if (!auth.StartsWith("Basic "))
            {
                return null;
            }
            string pair = Encoding.UTF8.GetString(Convert.FromBase64String(auth.Substring(6).Trim()));
            int colon = pair.IndexOf(':');
            return colon < 0 ? null : new string[] { pair.Substring(0, colon), pair.Substring(colon + 1) };
        }

        private static byte[] ReadAll(Stream stream)
        {
            MemoryStream ms = new MemoryStream();
            stream.CopyTo(ms);
            return ms.ToArray();
        }
    }
}
