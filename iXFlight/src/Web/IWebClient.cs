/*
 * Contract for a client with a settable server address and port, connect and disconnect, and a
 * read-only connection state.
 */
using System.Net.Sockets;

namespace iXFlight.Web
{
    public interface IWebClient
    {
        public string ServerAddress { get; set; }
        public uint ServerPort { get; set; }
        public bool IsConnected { get; }

        public void Connect();
        public void Disconnect();
    }
}
