/*
 * Binds the inherited UdpClient to a fixed local endpoint so Receive gets datagrams there, and
 * answers senders with ASCII text.
 */
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace dravevo
{
    public class UdpListener : UdpBase
    {
        private IPEndPoint listenOn;
        public UdpListener(IPEndPoint endpoint)
        {
            listenOn = endpoint;
            // ReuseAddress must be set before Bind so that other sockets can share the same port.
            Client.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
            Client.Client.Bind(listenOn);
        }
        public void Reply(string message, IPEndPoint endpoint)
        {
            var datagram = Encoding.ASCII.GetBytes(message);
            // Sent from the bound socket, so the reply leaves from the listening port.
            Client.Send(datagram, datagram.Length, endpoint);
        }
        public void Close()
        {
            Client.Close();
        }
    }
}
