/*
 * Base class for UDP endpoints. It owns one broadcast-enabled UdpClient shared with subclasses.
 * Receive awaits the next datagram and returns its ASCII text together with the sender's endpoint.
 */
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;

namespace dravevo
{
    /// <summary>
    /// One datagram received by UdpBase.Receive: its text and who sent it.
    /// </summary>
    public struct Received
    {
        public string Message;
        public IPEndPoint Sender;
    }

    public abstract class UdpBase
    {
        protected UdpClient Client;
        protected UdpBase()
        {
            // Created unbound. Subclasses bind it to a local endpoint.
            Client = new UdpClient();
            Client.EnableBroadcast = true;
        }

        /// <summary>
        /// Decodes the whole buffer. Bytes outside ASCII come out as '?'.
        /// </summary>
        public async Task<Received> Receive()
        {
            var result = await Client.ReceiveAsync();
            return new Received()
            {
                Message = Encoding.ASCII.GetString(result.Buffer, 0, result.Buffer.Length),
                Sender = result.RemoteEndPoint
            };
        }
    }
}
