/*
 * Sends ASCII UDP datagrams from one shared static socket, each prefixed with a fixed tag and a
 * space. Start must run first: it closes any previous socket, opens a new one, and computes
 * broadcast endpoints for the data and debug ports from the local IP and mask. Every send method
 * returns without sending while the socket is null.
 */
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace dravevo
{
    public class Udp
    {
        static private IPEndPoint dstBroadcast;
        static private IPEndPoint dstDebug;
        static public Socket socket;
        static public void Start(string myIp, string myIpMask, int senderPort, int dataPort, int debugPort)
        {
            if (socket != null) socket.Close();
            socket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
            socket.EnableBroadcast = true;
            // Both endpoints share the address from GetBroadcastIP and differ only in port.
            dstBroadcast = new IPEndPoint(IPFunctions.GetBroadcastIP(myIp, myIpMask), dataPort);
            dstDebug = new IPEndPoint(IPFunctions.GetBroadcastIP(myIp, myIpMask), debugPort);

        }
        static public void Send(IPAddress ip, int port, string message)
        {
            if (socket == null) return;
            // The receiver sees the tag, a space, then the message.
            byte[] data = Encoding.ASCII.GetBytes("UDP@AM_dms " +  message);
            
            IPEndPoint dst = new IPEndPoint(ip,port);
            socket.SendTo(data, dst);
        }
        static public void Send(string ip, int port, string message)
        {
            if (socket == null) return;

            // A target equal to the machine's own name is dropped without sending. Any other text
            // that is not an address makes IPAddress.Parse throw, and this method does not catch
            // it.
            if (ip == System.Environment.MachineName)
                return;

            byte[] data = Encoding.ASCII.GetBytes("UDP@AM_dms " + message);
            
            IPEndPoint dst = new IPEndPoint(IPAddress.Parse(ip), port);
            socket.SendTo(data,dst);
        }
        static public void SendDebug(string message)
        {
            if (socket == null) return;
            byte[] data = Encoding.ASCII.GetBytes("UDP@AM_dms " + message);

            // Goes to the subnet broadcast address on debugPort.
            socket.SendTo(data, dstDebug);
        }
        static public void SendBroadcast(string message)
        {
            if (socket == null) return;
            byte[] data = Encoding.ASCII.GetBytes("UDP@AM_dms " + message);

            // Goes to the subnet broadcast address on dataPort.
            socket.SendTo(data, dstBroadcast);
        }
    }
}
