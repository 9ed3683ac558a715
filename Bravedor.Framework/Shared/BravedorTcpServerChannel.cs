using System.Collections;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Tcp;

namespace Bravedor.Shared
{
    /// <summary>
    /// A .NET remoting TCP server channel bound to this machine on a free port. While it is open,
    /// its address ("tcp://host:port") is written to the file <see cref="UriFile"/>, named after
    /// the channel in the temporary folder, for clients in other processes to read.
    /// </summary>
    public class BravedorTcpServerChannel
    {
        private string name;
        private string host;
        private TcpServerChannel channel;

        /// <summary>
        /// Creates the channel; it listens once opened.
        /// </summary>
        /// <param name="name">the channel's name, unique on this machine</param>
        /// <param name="host">the host name to bind to and give to clients</param>
        public BravedorTcpServerChannel(string name, string host)
        {
            this.name = name;
            this.host = host;
        }

        /// <summary>
        /// The file that holds the channel's address while it is open.
        /// </summary>
        public string UriFile
        {
            get { return Path.Combine(Path.GetTempPath(), name + ".uri"); }
        }

        /// <summary>
        /// Registers the channel, starts listening and writes its address to <see cref="UriFile"/>.
        /// </summary>
        public void Open()
        {
            IPAddress address = Dns.GetHostAddresses(host).First(a => a.AddressFamily == AddressFamily.InterNetwork);
            IDictionary properties = new Hashtable();
            properties["name"] = name;
            properties["port"] = 0;
            properties["bindTo"] = address.ToString();
            properties["machineName"] = host;

            channel = new TcpServerChannel(properties, null);
            ChannelServices.RegisterChannel(channel, false);
            File.WriteAllText(UriFile, channel.GetChannelUri());
        }

        /// <summary>
        /// Stops listening, unregisters the channel and removes <see cref="UriFile"/>.
        /// </summary>
        public void Close()
        {
            File.Delete(UriFile);
            ChannelServices.UnregisterChannel(channel);
            channel = null;
        }
    }
}
