using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Runtime.Serialization;
using System.Text;
using System.Threading;
using System.Windows.Threading;
using dravevo;
using Microsoft.VisualStudio.TestTools.UnitTesting;

namespace UnitTest
{
    /// <summary>
    /// A measuring unit read through DataReaderPort over TCP on 127.0.0.1, the test playing the
    /// device. The channel list is given to Start, as ConnectionTest does: the list file is read by
    /// UnitList.ReadChannelList, which shows a MessageBox on errors (no PresentationFramework under
    /// Mono). A total is not computed here: its increment is converted by UnitConverter's SQL table.
    /// </summary>
    [TestClass]
    public class DataReaderPortTest
    {
        TcpListener device;
        DataReaderPort port;

        [TestInitialize]
        public void StartDevice()
        {
            // DataReaderPort.Connected reads the unit's MAC address with 'arp -a' (net-tools); a
            // missing arp would end the test run from the port's connect thread
            bool arp = Array.Exists((Environment.GetEnvironmentVariable("PATH") ?? "").Split(':'), x => File.Exists(Path.Combine(x, "arp")));
            if (!arp) Assert.Inconclusive("arp (net-tools) is needed by DataReaderPort.Connected");
            device = new TcpListener(IPAddress.Loopback, 0);
            device.Start();
        }

        [TestCleanup]
        public void StopDevice()
        {
            if (device != null) device.Stop();
        }

        // The port as a program makes it; LngDictionary is made without its constructor, which
        // loads the language texts as WPF resources (not in Mono): texts show as their keys
        DataReaderPort NewPort(string protocol)
        {
            UnitListType unit = new UnitListType { connectionType = "ETH", protocol = protocol, ethIP = "127.0.0.1", separatorString = "Semicolon", timeout = 3000 };
            unit.ethPorts.Add(((IPEndPoint)device.LocalEndpoint).Port);
            MainData mainData = DBTest.NewMainData(Path.GetTempPath());
            dct.LngDictionary dictionary = (dct.LngDictionary)FormatterServices.GetUninitializedObject(typeof(dct.LngDictionary));
            DataReaderPort newPort = new DataReaderPort(unit, mainData, dictionary);
            newPort.portConnected += p => { };
            return newPort;
        }

        TcpClient Accept()
        {
            System.Threading.Tasks.Task<TcpClient> accept = device.AcceptTcpClientAsync();
            Assert.IsTrue(accept.Wait(5000), "the port did not connect");
            return accept.Result;
        }

        static void Send(NetworkStream stream, string text)
        {
            byte[] bytes = Encoding.ASCII.GetBytes(text);
            stream.Write(bytes, 0, bytes.Length);
        }

        [TestMethod]
        public void AsciiLinesGiveScaledChannelValues()
        {
            port = NewPort("Ascii");
            double[] data = null;
            ManualResetEvent received = new ManualResetEvent(false);
            port.dataReceived += (p, d) => { data = (double[])d.Clone(); received.Set(); };
            port.Start(new List<ChannelListType>
            {
                new ChannelListType { name = "Flow", unit = "m³/min", Scaling = "2" },
                new ChannelListType { name = "Pressure", unit = "bar", Offset = 1 },
            });

            using (TcpClient client = Accept())
            {
                // a value needs two samples (two times): the first line only starts the channels
                Send(client.GetStream(), "1.5;2.5\r\n");
                Assert.IsTrue(SpinWait.SpinUntil(() => port.DataPortInfo.IncomingData != "-", 5000));
                Assert.IsFalse(received.WaitOne(0));
                Send(client.GetStream(), "1.75;3.5;\r\n");
                Assert.IsTrue(received.WaitOne(5000));
                port.Stop();
            }

            CollectionAssert.AreEqual(new double[] { 3.5, 4.5 }, data);
            Assert.AreEqual(DataReaderPort.Statuses.OK, port.DataPortInfo.Status);
        }

        [TestMethod]
        public void ModbusTcpPollsOneGroupAndScalesIt()
        {
            // the port polls from its DispatcherTimer, so it runs on a thread with a dispatcher,
            // as on a program's window thread
            Dispatcher dispatcher = null;
            double[] data = null;
            ManualResetEvent started = new ManualResetEvent(false), valid = new ManualResetEvent(false);
            Thread window = new Thread(() =>
            {
                dispatcher = Dispatcher.CurrentDispatcher;
                port = NewPort("ModbusTCP");
                port.dataReceived += (p, d) =>
                {
                    if (p.DataPortInfo.Status == DataReaderPort.Statuses.OK && data == null) { data = (double[])d.Clone(); valid.Set(); }
                };
                port.Start(new List<ChannelListType>
                {
                    new ChannelListType { name = "Pressure", unit = "bar", channelType = ChannelListType.TypeOfChannel.Modbus, IsModbus = true, ModbusUnitId = 1,
                        ModbusFunction = ChannelListType.ModbusFunctions.ReadHoldingRegister, ModbusRegNr = 10, DataType = ChannelListType.DataTypes.int16, Scaling = "0.1", Offset = 1 },
                    new ChannelListType { name = "Flow", unit = "m³/min", channelType = ChannelListType.TypeOfChannel.Modbus, IsModbus = true, ModbusUnitId = 1,
                        ModbusFunction = ChannelListType.ModbusFunctions.ReadHoldingRegister, ModbusRegNr = 11, DataType = ChannelListType.DataTypes.int16, Scaling = "0 0 100 50" },
                    new ChannelListType { name = "Manual", unit = "m", channelType = ChannelListType.TypeOfChannel.Virtual },
                });
                started.Set();
                Dispatcher.Run();
            });
            window.IsBackground = true;
            window.Start();
            Assert.IsTrue(started.WaitOne(5000));

            byte[] request = new byte[12];
            using (TcpClient client = Accept())
            {
                NetworkStream stream = client.GetStream();
                stream.ReadTimeout = 5000;
                // the device answers every read request with registers 10 = 250, 11 = 40
                while (!valid.WaitOne(0))
                {
                    for (int read = 0, n = 1; read < request.Length; read += n)
                        Assert.AreNotEqual(0, n = stream.Read(request, read, request.Length - read));
                    byte[] reply = { request[0], request[1], 0, 0, 0, 7, 1, 3, 4, 0, 250, 0, 40 };
                    stream.Write(reply, 0, reply.Length);
                }
                dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() => { port.Stop(); Dispatcher.CurrentDispatcher.InvokeShutdown(); }));
                Assert.IsTrue(window.Join(5000));
            }

            // consecutive registers of one unit and function are one request: unit 1, function 3,
            // from register 10, 2 registers
            CollectionAssert.AreEqual(new byte[] { 0, 0, 0, 6, 1, 3, 0, 10, 0, 2 }, request.Skip(2).ToArray());
            // 250 * 0.1 + 1; 40 on the scale 0..100 -> 0..50; the virtual channel, valid with no value set
            CollectionAssert.AreEqual(new double[] { 26, 20, 0 }, data);
        }

        [TestMethod]
        public void TotalAndVirtualChannelSetOnARunningPortAreInItsData()
        {
            port = NewPort("Ascii");
            double[] data = null;
            ManualResetEvent received = new ManualResetEvent(false);
            port.dataReceived += (p, d) => { data = (double[])d.Clone(); received.Set(); };
            port.Start(new List<ChannelListType>
            {
                new ChannelListType { name = "Flow", unit = "m³/min" },
                new ChannelListType { name = "Volume", unit = "m³", channelType = ChannelListType.TypeOfChannel.Total, TotalSrcChannel = "Flow", TotalSrcUnit = "m³/min" },
                new ChannelListType { name = "Manual", unit = "m", channelType = ChannelListType.TypeOfChannel.Virtual },
            });

            using (TcpClient client = Accept())
            {
                port.SetTotal("Volume", 12.5);
                port.SetTotal("Manual", 3);
                // one line: Flow has no value yet (one sample), so the total keeps what was set
                Send(client.GetStream(), "4\r\n");
                Assert.IsTrue(received.WaitOne(5000));
                port.Stop();
            }

            CollectionAssert.AreEqual(new double[] { 0, 12.5, 3 }, data);
            port.GetData(out double[] stored, out string names, out bool isValid);
            Assert.AreEqual("[Flow],[Volume],[Manual]", names);
            Assert.AreEqual(12.5, stored[1]);
        }
    }
}
