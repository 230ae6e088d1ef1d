using System.Net;
using System.Text;
using System.Threading.Tasks;
using dravevo;
using Microsoft.VisualStudio.TestTools.UnitTesting;

namespace UnitTest
{
    [TestClass]
    public class UdpTest
    {
        // a listener on 127.0.0.1 and a port the system picks; the port is read from its client
        private class Listener : UdpListener
        {
            public Listener() : base(new IPEndPoint(IPAddress.Loopback, 0)) { }
            public int Port { get { return ((IPEndPoint)Client.Client.LocalEndPoint).Port; } }
        }

        [TestMethod]
        public void ModuleMessageReachesTheListenerWithItsPrefixAndTheReplyComesBack()
        {
            Listener listener = new Listener();
            try
            {
                Udp.Start("127.0.0.1", "255.0.0.0", 0, 0, 0);
                // a host name equal to this machine's name is skipped: only the next message arrives
                Udp.Send(System.Environment.MachineName, listener.Port, udp.ProgramClosed);
                Udp.Send("127.0.0.1", listener.Port, udp.CMStatus + "1");

                Task<Received> received = listener.Receive();
                Assert.IsTrue(received.Wait(5000), "no datagram");
                Assert.AreEqual(udp.Prefix + udp.CMStatus + "1", received.Result.Message);

                // the reply goes to the sender's port without the prefix
                listener.Reply(udp.RunSecondCM, received.Result.Sender);
                byte[] buffer = new byte[100];
                Udp.socket.ReceiveTimeout = 5000;
                int n = Udp.socket.Receive(buffer);
                Assert.AreEqual(udp.RunSecondCM, Encoding.ASCII.GetString(buffer, 0, n));
            }
            finally
            {
                listener.Close();
                Udp.socket.Close();
                Udp.socket = null;
            }
        }
    }
}
