using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace dravevo
{
    /// <summary>
    /// One instance serves one unit. Its methods are reached from dispatcher timer ticks, socket
    /// receive callbacks, a connect thread and background tasks, and they share dataObject, whose
    /// lock guards the byte FIFO while bytes are written and while they are parsed.
    /// </summary>
    public class DataReaderPort
    {
        //COnstants
        public enum DataPortStates {  init, started, stopped }
        //Members
        public UnitListType unit;
        public DataPortInfoType DataPortInfo { get; set; }
        /// <summary>
        /// Recomputed from unit.protocol on every read. It is true for the three Modbus variants,
        /// which all go through the group polling held in modbusObject, and modbusObject is only
        /// created when this is true at construction.
        /// </summary>
        public bool IsModbusProtocol
        {
            get
            {
                switch(UnitList.GetProtocol(unit.protocol))
                {
                    case UnitList.Protocols.ModbusAscii: return true;
                    case UnitList.Protocols.ModbusRtu: return true;
                    case UnitList.Protocols.ModbusTCP: return true;
                }
                return false;
            }
        }
        /// <summary>
        /// Reads the protocol cached by the constructor, so it does not re-parse unit.protocol the
        /// way IsModbusProtocol does.
        /// </summary>
        public bool IsMpcProtocol { get { return protocol == UnitList.Protocols.MPC; } }
        public string ChannelListInfo { get; set; }
        private MainData mainData = null;
        private dct.LngDictionary dictionary = null;
        /// <summary>
        /// Watchdog and serial polling timer with a 100 ms interval. Each tick takes 100 from
        /// timeout_ticks; on a COM link it also drains the serial port and counts down dataTimeout.
        /// </summary>
        System.Windows.Threading.DispatcherTimer timer = new System.Windows.Threading.DispatcherTimer();
        int timerPreviusMsValue = 0;
        public DataReaderObject dataObject = new DataReaderObject();
        public DataReaderChannelList dataReaderChannelList = new DataReaderChannelList();
        /// <summary>
        /// The first complete Ascii or WITS packet seen on a COM link clears this flag, and that
        /// packet's buffered bytes are dropped instead of parsed, so text captured mid-line when
        /// the port opened never reaches the parser. Stop does not reset it, so this happens once
        /// per instance.
        /// </summary>
        bool isFirstPacket = true;
        private ModbusObject modbusObject = null;
        public DataPortStates dataPortState = DataPortStates.init;
        UnitList.Protocols protocol = UnitList.Protocols.Unknown;
        UnitList.Connections connection = UnitList.Connections.ETH;
        /// <summary>
        /// Milliseconds left before the watchdog restarts the connection. SetTimeout reloads it
        /// with unit.timeout.
        /// </summary>
        private int timeout_ticks;
        /// <summary>
        /// Allocated in Start with one slot per DAS channel and filled in place by
        /// CalculateAllChannels. GetData hands out this same array, and CalculateAllChannels locks
        /// on it while writing.
        /// </summary>
        double[] outputData;
        /// <summary>
        /// Set true when at least one DAS channel was valid in the last CalculateAllChannels, false
        /// when none was.
        /// </summary>
        bool outputDataIsValid = false;
        /// <summary>
        /// Channel names built from the DAS list in Start. CheckIfDataAvailable reports false while
        /// it is empty.
        /// </summary>
        string channelListString = "";
        System.Threading.Thread ConnectThread;
        /// <summary>
        /// Milliseconds left of the quiet gap that ends a serial packet when unit.dataTimeout is
        /// not -1. Each received chunk reloads it and timer_Tick counts it down. It stays -1 until
        /// the first chunk, so nothing is parsed by timeout before data arrives.
        /// </summary>
        int dataTimeout = -1;
        /// <summary>
        /// Incremented by Stop. The mCTU, MPC and PLC loops capture it when they start and keep
        /// running only while it still matches, so a loop from an earlier connection ends after a
        /// restart.
        /// </summary>
        int connectGeneration = 0;

        /// <summary>
        /// The numeric order matters: dataPort_ReceivedMessage maps the device's integer type by
        /// value, so 0 is Info, 1 Warning, 2 Error and 3 Unknown, and any other number also becomes
        /// Unknown.
        /// </summary>
        public enum MessageTypes
        {
            Info,
            Warning,
            Error,
            Unknown
        }

        /// <summary>
        /// Builds the port for one unit without connecting. The empty handlers are subscribed first
        /// so these events are never null, and the raise calls elsewhere need no null checks.
        /// Protocol and connection type are resolved once here and cached. The Modbus helper is
        /// created only for Modbus protocols. The connection name shown in DataPortInfo is the COM
        /// port name, or the IP plus the first configured TCP port.
        /// </summary>
        public DataReaderPort(UnitListType unit, MainData mainData, dct.LngDictionary dictionary)
        {
            this.unit = unit;
            this.mainData = mainData;
            this.dictionary = dictionary;

            logMessage += new LogMessage(DataReaderPort_logMessage);
            messageReceived += new MessageReceived(DataReaderPort_messageReceived);
            dataReceived += new DataReceived(DataReaderPort_dataReceived);
            dataRepeated += new DataRepeated(DataReaderPort_dataRepeated);
            channelListsReady += new ChannelListsReady(DataReaderPort_channelListsReady);
            rawDataReceived += new RawDataReceived(DataReaderPort_rawDataReceived);
            unitUidChanged += new UnitUidChanged(DataReaderPort_unitUidChanged);

            // The static ReceiveCallback only holds dataObject. These two handlers are its route
            // back to this instance: received data goes to ParseData and log text goes to
            // logMessage.
            dataObject.dataReceivedInternal += new DataReaderObject.DataReceivedInternal(dataObject_dataReceivedInternal);
            dataObject.logMessageInternal += new DataReaderObject.LogMessageInternal(dataObject_logMessageInternal);
            receivedData += new ReceivedData(DataReaderPort_receivedData);

            // The protocol is also copied into dataObject because ReceiveCallback is static and
            // needs it to decide whether to parse a chunk at once. It does not parse at once for
            // Modbus TCP.
            protocol = UnitList.GetProtocol(unit.protocol);
            dataObject.protocol = protocol;

            // The watchdog is hooked up here but not started; SetTimeout starts it on the first
            // connection attempt.
            timer.Tick += new EventHandler(timer_Tick);
            timer.Interval = TimeSpan.FromMilliseconds(100);

            if(IsModbusProtocol)
            {
                // The answer wait time comes from unit.timeout. The helper's own 10 ms timer
                // drives polling, and Connected starts it only once request groups exist.
                modbusObject = new ModbusObject(unit.timeout);
                modbusObject.timer.Tick += new EventHandler(modbusTimer_Tick);
            }

            DataPortInfo = new DataPortInfoType(dictionary);
            connection = UnitList.GetConnection(unit.connectionType);

            if(connection == UnitList.Connections.COM)
            {
                DataPortInfo.ConnectionName = unit.comPortName;
            }
            else if(connection == UnitList.Connections.ETH)
            {
                // With no TCP ports configured only the IP is shown. The connect methods that read
                // ethPorts[0] then have no port to use.
                if(unit.ethPorts.Count > 0)
                    DataPortInfo.ConnectionName = unit.ethIP + ":" + unit.ethPorts[0].ToString(); 
                else
                    DataPortInfo.ConnectionName = unit.ethIP;
            }

            DataPortInfo.InfoChanged();
        }

        #region Events
        /// <summary>
        /// These events are raised from timer ticks, socket callbacks, the connect thread and
        /// background tasks, so a subscriber can be called on any of those threads.
        /// </summary>
        public event LogMessage logMessage;
        public delegate void LogMessage(DataReaderPort port, string message);
        public event MessageReceived messageReceived;
        public delegate void MessageReceived(DataReaderPort port, MessageTypes messageType, string message);
        /// <summary>
        /// Carries outputData itself, not a copy. It is raised only when at least one DAS channel
        /// is valid.
        /// </summary>
        public event DataReceived dataReceived;
        public delegate void DataReceived(DataReaderPort port, double[] data);
        /// <summary>
        /// Raised by GetData when the latest data is not valid, with the same array that was last
        /// published.
        /// </summary>
        public event DataRepeated dataRepeated;
        public delegate void DataRepeated(DataReaderPort port, double[] data);
        /// <summary>
        /// PrepareChannelList raises this for every protocol except Goes. For Goes, Connected
        /// raises it after the device configuration has changed the totals and outputs.
        /// </summary>
        public event ChannelListsReady channelListsReady;
        public delegate void ChannelListsReady(DataReaderPort port);
        public event RawDataReceived rawDataReceived;
        public delegate void RawDataReceived(DataReaderPort port, byte[] data);
        public event PortConnected portConnected;
        public delegate void PortConnected(DataReaderPort port);
        public event ReceivedData receivedData;
        public delegate void ReceivedData(DataReaderPort port, object incomingData);
        /// <summary>
        /// Raised by the MPC polling loop when the device reports a UID different from unit.uid,
        /// after unit.uid has been updated.
        /// </summary>
        public event UnitUidChanged unitUidChanged;
        public delegate void UnitUidChanged(DataReaderPort port, string newUid);

        /// <summary>
        /// Per-port state shared with the static ReceiveCallback through the socket's async state.
        /// Locking this object keeps writes into dataBuffer from overlapping with parsing in
        /// ParseData and with ClosePort.
        /// </summary>
        public class DataReaderObject
        {
            public event DataReceivedInternal dataReceivedInternal;
            public delegate void DataReceivedInternal(object data);
            public event LogMessageInternal logMessageInternal;
            public delegate void LogMessageInternal(string message);
            public delegate void ConnectedInternal();

            /// <summary>
            /// Raises dataReceivedInternal, which the constructor wires to ParseData, so parsing
            /// runs on the caller's thread: a socket callback, a serial poll or a PLCComm event.
            /// </summary>
            public void CallCheckData(object data)
            {
                dataReceivedInternal(data);
            }

            public void LogMessage(string message)
            {
                logMessageInternal(message);
            }

            //COM port
            public System.IO.Ports.SerialPort serialPort = null;

            //Socket port
            public Socket socket = null;

            //Goes port
            //Goes PLC
            public System.Net.Http.HttpClient httpClient = null;
            public PLCComm.DataPort dataPort = null;

            public UnitList.Protocols protocol = UnitList.Protocols.Unknown;
            /// <summary>
            /// FIFO of received bytes, built with a capacity of 10000. The Ascii, WITS and Modbus
            /// parsers consume it from the front.
            /// </summary>
            public FifoBuffer dataBuffer = new FifoBuffer(10000);
            public bool receivedNewDataIntFlag = false;
            /// <summary>
            /// Receive chunk for the socket. Each BeginReceive fills up to 1000 bytes, and
            /// ReceiveCallback copies them into dataBuffer.
            /// </summary>
            public byte[] bufferTemp = new byte[1000];
            /// <summary>
            /// Text gathered by TryParseAscii and TryParseWITS across reads until a packet is
            /// complete. Both clear it after every parse attempt.
            /// </summary>
            public string asciiData = "";
            /// <summary>
            /// Body of the last successful mCTU poll, read by ParseData for that protocol.
            /// </summary>
            public string httpResponseContent;
            /// <summary>
            /// Last MPC readings whose unit matched unit.MPCUnit. TryParseMpc reads them.
            /// </summary>
            public MpcHttpClient.ReadingsShort readings;
        }

        /// <summary>
        /// Views over one set of ChannelListType objects. The same instances appear in
        /// channelListAll and in the category lists, so a value written through one list is seen
        /// through the others.
        /// </summary>
        public class DataReaderChannelList
        {
            public List<ChannelListType> channelListAll;
            public List<ChannelListType> channelListInputs;
            public List<ChannelListType> channelListOutputs;
            public List<ChannelListType> channelListTotals;
            public List<ChannelListType> channelListVirtualChannels;
            /// <summary>
            /// The published order. An index here is the index in outputData and in the channel
            /// names string.
            /// </summary>
            public List<ChannelListType> channelListDAS;
        }

        /// <summary>
        /// Polling state for Modbus. channelLists holds the request groups, currentGroupIndex is
        /// the group whose answer is awaited, and the time fields pace requests and answer waits.
        /// </summary>
        public class ModbusObject
        {
            /// <summary>
            /// Milliseconds to keep waiting for an answer before the next request is sent.
            /// </summary>
            public int timeoutWaitForAnswer;
            public const int TIMEOUT_DEADTIME = 100;
            /// <summary>
            /// Earliest time modbusTimer_Tick acts again. Ticks before it return at once, so the 10
            /// ms timer works in 100 ms steps.
            /// </summary>
            public DateTime time;
            /// <summary>
            /// The default DateTime means no answer is pending. Otherwise it is the deadline for
            /// the current request's answer.
            /// </summary>
            public DateTime maxAnswerWaitingTime;
            public System.Windows.Threading.DispatcherTimer timer = new System.Windows.Threading.DispatcherTimer();
            //Groups to read
            public List<List<ChannelListType>> channelLists = new List<List<ChannelListType>>();
            /// <summary>
            /// Starts at -1 so the first increment in modbusTimer_Tick selects group 0.
            /// </summary>
            public int currentGroupIndex = -1;
            /// <summary>
            /// Read position saved while an output write is in flight, -1 when none is. The next
            /// tick restores it so the read cycle goes on where it left off.
            /// </summary>
            public int currentGroupIndexTemp = -1;
            /// <summary>
            /// Incremented before each Modbus TCP request, and compared with the transaction id in
            /// the reply header.
            /// </summary>
            public int transactionId = 0;

            /// <summary>
            /// The timeout is kept in ms for the answer deadline. The 10 ms tick is only the
            /// polling granularity.
            /// </summary>
            public ModbusObject(int timeout)
            {
                timeoutWaitForAnswer = timeout;
                timer.Interval = TimeSpan.FromMilliseconds(10);
            }
        }

        public async Task<string> ReadTag(string plcTag)
        {
            await Task.Delay(50);
            return "TagValue";
        }

        /// <summary>
        /// Parser result whose value and isValid arrays are indexed like the target list: the
        /// inputs, or the current Modbus group. Every entry starts valid, so parsers that need an
        /// unmatched channel to count as invalid clear isValid themselves.
        /// </summary>
        public class ReceivedDataType
        {
            public bool[] isValid;
            public float[] value;
            public int Length {get { return length; } }
            int length = 0;

            public ReceivedDataType(int length)
            {
                isValid = new bool[length];
                for (int i = 0; i < isValid.Length; i++ ) isValid[i] = true;
                value = new float[length];
                this.length = length;
            }
        }
        #endregion

        #region Data port info
        public enum Statuses { Init, OK, Warning, Error, NotAvailable}
        /// <summary>
        /// Display state for the port. Setting a property raises nothing; callers call InfoChanged
        /// after changing fields.
        /// </summary>
        public class DataPortInfoType
        {
            public event DataPortInfoChanged dataPortInfoChanged;
            public delegate void DataPortInfoChanged(DataPortInfoType sender);


            private string incomingData = "";
            Statuses status = Statuses.Init; //"Init", "Ok", "Warning", "Error"
            /// <summary>
            /// The default DateTime means no previous packet, so no interval is computed.
            /// </summary>
            System.DateTime previousIncomingDataDateTime = new DateTime();

            public Statuses Status
            {
                get
                {
                    return status;
                }
                set
                {
                    status = value;
                    // Clearing the previous time on Error keeps the first packet after an error
                    // from showing an interval that spans the outage.
                    if(status == Statuses.Error) previousIncomingDataDateTime = new DateTime();
                }
            }
            //Sample: ttyAMA0:9600
            public string ConnectionName { get; set; } 
            public string ConnectionState { get; set; } 

            public string IncomingData
            {
                get
                {
                    return incomingData;
                }
                set
                {
                    incomingData = value;
                    // Any text other than "-" counts as a packet and yields the seconds since the
                    // previous one, rounded to three decimals. For example, setting "12" and then
                    // "12" again 1.5 s later shows "1.5". Setting "-" shows "-" and forgets the
                    // previous time.
                    if(incomingData != "-")
                    {                    
                        if(previousIncomingDataDateTime != new DateTime())
                        {
                            IncomingDataInterval = Math.Round((DateTime.Now - previousIncomingDataDateTime).TotalSeconds, 3).ToString();
                        }
                        previousIncomingDataDateTime = DateTime.Now;
                    }
                    else
                    {
                        IncomingDataInterval = "-";
                        previousIncomingDataDateTime = new DateTime();
                    }
                }
            } //Sample: 21A or CRC_Err
            public string IncomingDataInterval { get; set; }
            public string ChannelListInfo { get; set; } //Sample: Inp: 4, Out: 3, Tot: 2
            public string MACAddress { get; set; } //Sample: 5557-FA555-A

            /// <summary>
            /// The no-op handler keeps the event non-null for InfoChanged. Setting IncomingData to
            /// "-" here also starts the interval timing from the unset state.
            /// </summary>
            public DataPortInfoType(dct.LngDictionary dictionary)
            {
                dataPortInfoChanged += new DataPortInfoChanged(DataPortInfoType_dataPortInfoChanged);
                Status = Statuses.Init;
                ConnectionName = "-";
                ConnectionState = dictionary.Translate("Init");
                IncomingData = "-";
                IncomingDataInterval = "-";
                ChannelListInfo = "-";
            }

            void DataPortInfoType_dataPortInfoChanged(DataPortInfoType sender)
            {
            }

            /// <summary>
            /// Raises the change event once for all fields set since the last call.
            /// </summary>
            public void InfoChanged()
            {
                dataPortInfoChanged(this);
            }
        }
        #endregion

        #region Port common interface initialisation functions and variables
        private void DataReaderPort_unitUidChanged(DataReaderPort port, string newUid)
        {
        }

        void DataReaderPort_receivedData(DataReaderPort port, object data)
        {
        }

        /// <summary>
        /// Forwards log text that arrives through dataObject, for example from the static receive
        /// callback, to this port's logMessage.
        /// </summary>
        void dataObject_logMessageInternal(string message)
        {
            logMessage(this, message);
        }

        void dataObject_connectedInternal()
        {
            Connected();
        }

        /// <summary>
        /// The boolean result of ParseData is dropped here; callers on this route only push data
        /// in.
        /// </summary>
        void dataObject_dataReceivedInternal(object data)
        {
            ParseData(data);
        }

        #region Initial events
        private void DataReaderPort_logMessage(DataReaderPort port, string message)
        {
        }

        private void DataReaderPort_messageReceived(DataReaderPort port, MessageTypes messageType, string message)
        {
        }

        private void DataReaderPort_dataReceived(DataReaderPort port, double[] data)
        {
        }

        private void DataReaderPort_dataRepeated(DataReaderPort port, double[] data)
        {
        }

        private void DataReaderPort_channelListsReady(DataReaderPort port)
        {
        }

        private void DataReaderPort_rawDataReceived(DataReaderPort port, byte[] data)
        {
        }
        #endregion
        #endregion

        /// <summary>
        /// Runs once a link is up: from OpenPort, the socket or data-port connect thread, or the
        /// HTTP and PLC tasks. It finishes setup for the current link and always ends by raising
        /// portConnected.
        /// </summary>
        void Connected()
        {
            //Read MAC address for ETH connection
            if(connection == UnitList.Connections.ETH)
            {
                // Blocks for a ping and an arp run. The MAC found, or an empty string, becomes
                // unit.uid for an ETH unit.
                unit.uid = GetMacAddress(unit.ethIP);
                DataPortInfo.MACAddress = unit.uid;
                DataPortInfo.InfoChanged();
            }

            //Start modbus timer if needed
            if(IsModbusProtocol)
            {
                // Polling starts only when request groups exist. Resetting transactionId makes the
                // first Modbus TCP request use id 1.
                if(modbusObject.channelLists.Count > 0)
                {
                    if(!modbusObject.timer.IsEnabled) modbusObject.timer.Start();
                }
                modbusObject.transactionId = 0;
            }

            //Read channel cofiguration for Goes
            if(UnitList.GetProtocol(unit.protocol) == UnitList.Protocols.Goes)
            {
                //Nr of channels
                int nr = 0;
                // Device channel numbers start at 1. The per-channel types are applied only when
                // the device count equals the number of prepared inputs, so a mismatched channel
                // list is left as it is.
                if(dataObject.dataPort.Read_DeviceConfig_NrOfChannels(1000, out nr))
                {
                    //Check if data correctly loaded in mainWindow.xaml.cs
                    if(nr > 0 && nr == dataReaderChannelList.channelListInputs.Count)
                    {
                        //Read every channel
                        for(int i = 0; i < nr; i++)
                        {
                            PLCComm.DataPort.ChannelConfig ch = new PLCComm.DataPort.ChannelConfig();
                            if(dataObject.dataPort.Read_ChannelConfig_WithoutNameAndUnit(i + 1, 1000, out ch))
                            {
                                // A totalizer input is marked as a DMH total and gets "DMHTotal,"
                                // put in front of its parameters. If the device enables its
                                // totalizer, the same object is added to the totals once by name,
                                // and its 1-based device channel is stored for SetTotal to write
                                // back.
                                if(ch.InputType == 5) //Type totalizer 
                                {
                                    dataReaderChannelList.channelListInputs[i].IsDMHTotal = true;
                                    dataReaderChannelList.channelListInputs[i].parameters = "DMHTotal," + dataReaderChannelList.channelListInputs[i].parameters;

                                    if(ch.TotalizerEnable)
                                    {
                                        if(!dataReaderChannelList.channelListTotals.Exists(x => x.name == dataReaderChannelList.channelListInputs[i].name))
                                        {
                                            dataReaderChannelList.channelListTotals.Add(dataReaderChannelList.channelListInputs[i]);

                                            dataReaderChannelList.channelListTotals.Last().DMHChannelNumber = i + 1;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }


                //Read output configuration
                if(dataObject.dataPort.Read_DeviceConfig_NrOfOutputChannels(1000, out nr))
                {
                    // Only a positive device count replaces the output list that
                    // PrepareChannelList built. The new items are not in channelListAll; outputs
                    // with mode 0 are left out, and each one kept is named by its 1-based device
                    // number.
                    if(nr > 0)
                    {
                        dataReaderChannelList.channelListOutputs.Clear();

                        for(int i = 0; i < nr; i++)
                        {
                            PLCComm.DataPort.OutputChannelConfig outCh = new PLCComm.DataPort.OutputChannelConfig();

                            if(dataObject.dataPort.Read_OutputChannelConfig(i + 1, 1000, out outCh))
                            {
                                if(outCh.Mode != 0)
                                {
                                    ChannelListType item = new ChannelListType();
                                    item.name = "Output " + (i + 1);
                                    item.nameTranslated = dictionary.Translate("Output_DigitalOutput") + (i + 1);

                                    item.DMHOutputChannelNumber = i + 1;
                                    item.IsDMHOutput = true;

                                    item.OutputMinThreshold = outCh.MinValue;
                                    item.OutputMaxThreshold = outCh.MaxValue;

                                    // The device mode is matched to a work mode by integer value.
                                    // When no value matches, the item keeps its default WorkMode.
                                    foreach(ChannelListType.OutputWorkModes enumWorkMode in Enum.GetValues(typeof(ChannelListType.OutputWorkModes)))
                                    {
                                        if((int)enumWorkMode == outCh.Mode)
                                        {
                                            item.WorkMode = enumWorkMode;
                                            break;
                                        }
                                    }

                                    dataReaderChannelList.channelListOutputs.Add(item);
                                }
                            }
                        }
                    }
                }

                // The info text is rebuilt only when totals or outputs exist. channelListsReady is
                // raised for Goes even when the configuration reads failed.
                if(dataReaderChannelList.channelListTotals.Count > 0 || dataReaderChannelList.channelListOutputs.Count > 0)
                {
                    //Preview channel list info
                    DataPortInfo.ChannelListInfo = dictionary.Translate("Inputs") + ": " + dataReaderChannelList.channelListInputs.Count + " (";
                    DataPortInfo.ChannelListInfo += dictionary.Translate("Outputs") + ": " + dataReaderChannelList.channelListOutputs.Count + ", ";
                    DataPortInfo.ChannelListInfo += dictionary.Translate("Totalizer") + ": " + dataReaderChannelList.channelListTotals.Count + ")";

                    DataPortInfo.InfoChanged();
                    logMessage(this, DataPortInfo.ChannelListInfo);
                }

                channelListsReady(this);
            }

            // Raised for every connection type and protocol, after the protocol-specific setup
            // above.
            portConnected(this);
        }
        /// <summary>
        /// Windows only function, for Linux and RaspberryPi use arp table
        /// </summary>
        /// <param name="ip"></param>
        /// <returns></returns>
        public string GetMacAddress(string ip)
        {
            //Wake up given IP
            InternetConnection.Ping(ip);

            //Run ARP to get MAC address 
            System.Diagnostics.Process pProcess = new System.Diagnostics.Process();
            // Runs the system arp tool with redirected output and no window. The whole output is
            // read before it is matched.
            pProcess.StartInfo.FileName = "arp";
            pProcess.StartInfo.Arguments = "-a ";
            pProcess.StartInfo.UseShellExecute = false;
            pProcess.StartInfo.RedirectStandardOutput = true;
            pProcess.StartInfo.CreateNoWindow = true; //not diplay a windows
            pProcess.Start();
            string output = pProcess.StandardOutput.ReadToEnd();

            //Filter results to get mac address
            string pattern = @"(?<ip>([0-9]{1,3}\.?){4})\s*(?<mac>([a-f0-9]{2}-?){6})";
            // Matches IP and MAC pairs in the arp output, with or without dashes between MAC
            // octets and ignoring case. The first pair whose IP text equals ip exactly gives the
            // MAC; otherwise an empty string is returned.
            foreach(System.Text.RegularExpressions.Match m in System.Text.RegularExpressions.Regex.Matches(output, pattern, RegexOptions.IgnoreCase))
            {
                if(m.Groups["ip"].Value == ip) return m.Groups["mac"].Value;
            }

            return "";
        }

        /// <summary>
        /// The order matters. Stop first increments the generation and clears channelListAll, the
        /// status is marked Error, ChangePort moves the next TCP port to the front, and Start
        /// reconnects with the channel list stored from the last Start.
        /// </summary>
        void Restart()
        {
            Stop();
            DataPortInfo.Status = Statuses.Error;
            ChangePort();
            Start();
        }

        void timer_Tick(object sender, EventArgs e)
        {
            int timeoutTimerIntervalValue = 100; //ms
            // Example: with unit.timeout 3000, thirty ticks bring the count to 0, and the next
            // tick stops the timer and restarts the link, about 3.1 s after the last reload.
            if(timeout_ticks > 0)
            {
                timeout_ticks -= timeoutTimerIntervalValue;
            }
            else
            {
                timer.Stop();
                logMessage(this, dictionary.Translate("Timeout"));

                // Restart runs on the timer thread. Its Start call restarts this timer through
                // SetTimeout, so a failing unit is retried every timeout period.
                Restart(); //Connection restart
            }

            // On a COM link the serial bytes are read here on each tick, so the serial read
            // latency is up to one tick.
            if(connection == UnitList.Connections.COM)
            {
                if(dataObject.serialPort != null)
                {
                    if(dataObject.serialPort.IsOpen) //Check this?
                    {
                         SerialPort_CheckIfNewDataReceived();
                    }
                }

                // Modbus RTU and ASCII responses are framed by the Modbus timer, so only the other
                // serial protocols use the quiet-gap countdown.
                if(protocol != UnitList.Protocols.ModbusAscii && protocol != UnitList.Protocols.ModbusRtu)
                {
                    if(unit.dataTimeout != -1)
                    {
                        // Counts down in 100 ms steps. The parse is triggered on the step that
                        // brings the value from above 0 to 0 or below.
                        int previousDataTimeout = dataTimeout;
                        dataTimeout -= timeoutTimerIntervalValue;
                        // Example: with dataTimeout 250 the value goes 150, 50, -50, and the parse
                        // runs on the third tick. Later ticks keep it negative and do not parse
                        // again until new bytes reload it.
                        if(previousDataTimeout > 0 && dataTimeout <= 0) ParseData(null);
                    }
                }
            }
        }

        /// <summary>
        /// Reloads the watchdog with unit.timeout in ms and starts the timer if it is stopped.
        /// Connection attempts call it, and so does every CalculateAllChannels run that has at
        /// least one valid channel.
        /// </summary>
        void SetTimeout()
        {
            timeout_ticks = unit.timeout; //in ms

            if(!timer.IsEnabled)
            {
                timerPreviusMsValue = DateTime.Now.Millisecond;
                timer.Start();
            }
        }

        /// <summary>
        /// Returns true at once when channelListAll is already set, so the category lists are built
        /// once per Start after Stop cleared it. A supplied list is used before the unit's file. An
        /// empty supplied list or a missing file gives false, with channelListAll left as an empty
        /// list so the count checks below still work.
        /// </summary>
        bool PrepareChannelList(List<ChannelListType> channelList)
        {
            if(dataReaderChannelList.channelListAll != null) return true;

            dataReaderChannelList.channelListInputs = new List<ChannelListType>();
            dataReaderChannelList.channelListTotals = new List<ChannelListType>();
            dataReaderChannelList.channelListOutputs = new List<ChannelListType>();
            dataReaderChannelList.channelListDAS = new List<ChannelListType>();
            dataReaderChannelList.channelListVirtualChannels = new List<ChannelListType>();

            bool error = false;
            // The file path is the main directory, then the units folder, then the unit's channel
            // list file name.
            string filename = Path.Combine(mainData.mainDirectoryPath, mainData.unitsFolder, unit.channelListFilename);

            if(channelList != null)
            {
                dataReaderChannelList.channelListAll = channelList;

                if(dataReaderChannelList.channelListAll.Count == 0)
                {
                    DataPortInfo.ChannelListInfo = dictionary.Translate("ChannelListIsEmpty");
                    logMessage(this, "Channel list error. Count = 0");
                    error = true;
                }
            }
            else
            {
                if(File.Exists(filename))
                {
                    UnitList unitList = new UnitList(dictionary);
                    dataReaderChannelList.channelListAll = unitList.ReadChannelList(filename);
                }
                else
                {
                    dataReaderChannelList.channelListAll = new List<ChannelListType>();

                    error = true; //File does not exist
                    DataPortInfo.ChannelListInfo = dictionary.Translate("FileNotFound");
                    logMessage(this, "Channel list error. FileNotFound");
                }
            }

            // Example: [A Standard, B ToSkip, T Total with source A, V Virtual] gives inputs [A,
            // B], totals [T] and DAS [A, T, V]. The skipped B keeps its input index, so the parser
            // positions still line up, but B is never published.
            if(dataReaderChannelList.channelListAll.Count > 0)
            {
                ChannelListType previusChannel = null;

                foreach(ChannelListType channel in dataReaderChannelList.channelListAll)
                {
                    if(channel.channelType == ChannelListType.TypeOfChannel.Standard || channel.channelType == ChannelListType.TypeOfChannel.Modbus || channel.channelType == ChannelListType.TypeOfChannel.ToSkip
                        || channel.channelType == ChannelListType.TypeOfChannel.WITS || channel.channelType == ChannelListType.TypeOfChannel.mCTU || channel.channelType == ChannelListType.TypeOfChannel.ABPLC)
                        dataReaderChannelList.channelListInputs.Add(channel);

                    if(channel.channelType == ChannelListType.TypeOfChannel.ModbusOutput)
                    {
                        dataReaderChannelList.channelListOutputs.Add(channel);
                        // Each output starts in its off state: NormalOpen starts at 0 and the
                        // other state at 1, the same values GetOutputValue gives for an inactive
                        // output.
                        if(channel.OutputState == ChannelListType.OutputStates.NormalOpen) channel.CurrentValue = 0;//Normal Closed
                        else channel.CurrentValue = 1; //Normal Opened
                    }

                    if(channel.channelType == ChannelListType.TypeOfChannel.Total)
                    {
                        int sourceChIndex = -1;
                        // A total is used only when a channel with the named source exists and is
                        // not ToSkip. It then goes into both the totals and the DAS lists.
                        sourceChIndex = dataReaderChannelList.channelListAll.FindIndex(x => x.name == channel.TotalSrcChannel);
                        if(sourceChIndex != -1)
                        {
                            if(dataReaderChannelList.channelListAll[sourceChIndex].channelType != ChannelListType.TypeOfChannel.ToSkip)
                            {
                                dataReaderChannelList.channelListTotals.Add(channel);
                                dataReaderChannelList.channelListDAS.Add(channel);
                            }
                        }
                    }

                    if(channel.channelType == ChannelListType.TypeOfChannel.Virtual)
                    {
                        dataReaderChannelList.channelListVirtualChannels.Add(channel);
                    }

                    if(channel.channelType == ChannelListType.TypeOfChannel.Standard || channel.channelType == ChannelListType.TypeOfChannel.Modbus ||  channel.channelType == ChannelListType.TypeOfChannel.ModbusOutput 
                        ||channel.channelType == ChannelListType.TypeOfChannel.WITS  || channel.channelType == ChannelListType.TypeOfChannel.mCTU || channel.channelType == ChannelListType.TypeOfChannel.ABPLC
                        || channel.channelType == ChannelListType.TypeOfChannel.Virtual)
                        dataReaderChannelList.channelListDAS.Add(channel);
                }

                //Prepare modbus groups
                if(IsModbusProtocol)
                {
                    // Rebuilt on every prepare. Each output channel gets its own one-channel group
                    // first, and then the Modbus input channels are grouped.
                    modbusObject.channelLists = new List<List<ChannelListType>>();

                    //Insert Modbus output as separate groups each message
                    foreach(ChannelListType channel in dataReaderChannelList.channelListAll)
                    {
                        if(channel.channelType == ChannelListType.TypeOfChannel.ModbusOutput)
                        {
                            modbusObject.channelLists.Add(new List<ChannelListType>());
                            modbusObject.channelLists.Last().Add(channel);
                        }
                    }

                    foreach(ChannelListType channel in dataReaderChannelList.channelListAll)
                    {
                        if(channel.channelType == ChannelListType.TypeOfChannel.Modbus)
                        {
                            // A Modbus channel joins the previous group only when it has the same
                            // unit id, function and data type and its register directly follows.
                            // Example: uint16 registers 10, 11, 12 form one group and register 14
                            // starts a new one. For real_2R the step is 2 (20, 22) and for
                            // Memograph it is 3.
                            if(previusChannel == null)
                                modbusObject.channelLists.Add(new List<ChannelListType>());
                            else
                            {
                                if(channel.DataType == ChannelListType.DataTypes.Memograph)
                                {
                                    if(channel.ModbusUnitId != previusChannel.ModbusUnitId || channel.ModbusFunction != previusChannel.ModbusFunction || channel.DataType != previusChannel.DataType || channel.ModbusRegNr != previusChannel.ModbusRegNr + 3)
                                        modbusObject.channelLists.Add(new List<ChannelListType>());
                                }
                                else if(channel.DataType == ChannelListType.DataTypes.real_2R || channel.DataType == ChannelListType.DataTypes.uint32_2R || channel.DataType == ChannelListType.DataTypes.int32_2R)
                                {
                                    if(channel.ModbusUnitId != previusChannel.ModbusUnitId || channel.ModbusFunction != previusChannel.ModbusFunction || channel.DataType != previusChannel.DataType || channel.ModbusRegNr != previusChannel.ModbusRegNr + 2)
                                        modbusObject.channelLists.Add(new List<ChannelListType>());
                                }
                                else
                                {
                                    if(channel.ModbusUnitId != previusChannel.ModbusUnitId || channel.ModbusFunction != previusChannel.ModbusFunction || channel.DataType != previusChannel.DataType || channel.ModbusRegNr != previusChannel.ModbusRegNr + 1)
                                        modbusObject.channelLists.Add(new List<ChannelListType>());
                                }
                            }                           

                            modbusObject.channelLists.Last().Add(channel);

                            previusChannel = channel;
                        }
                    }
                }

                //Preview channel list info
                string msg =  dictionary.Translate("Inputs") + ": " + dataReaderChannelList.channelListInputs.Count + "   (";
                msg += dictionary.Translate("Outputs") + ": " + dataReaderChannelList.channelListOutputs.Count + ", ";
                msg += dictionary.Translate("Totalizer") + ": " + dataReaderChannelList.channelListTotals.Count + ")";
                // The translated text goes to the display and the fixed English text goes to the
                // log.
                DataPortInfo.ChannelListInfo = msg;

                msg = "Inputs: " + dataReaderChannelList.channelListInputs.Count + "   (";
                msg += "Outputs: " + dataReaderChannelList.channelListOutputs.Count + ", ";
                msg += "Totalizer: " + dataReaderChannelList.channelListTotals.Count + ")";
                logMessage(this, msg);
            }

            // For Goes this is left to Connected, which first applies the device configuration.
            if(!error && protocol != UnitList.Protocols.Goes)
                channelListsReady(this);

            return !error;
        }

        /// <summary>
        /// Uses the list stored by the last Start(list), so Restart reconnects with the same
        /// external list.
        /// </summary>
        public void Start()
        {
            Start(externalChannelList);
        }
        List<ChannelListType> externalChannelList = null;

        /// <summary>
        /// Stores the supplied list even when it is null, in which case PrepareChannelList loads
        /// the unit's file. The result of PrepareChannelList is not checked; an empty list still
        /// connects with zero DAS channels.
        /// </summary>
        public void Start(List<ChannelListType> channelList)
        {
            // Any Start clears pause, even one that returns early because the port is already
            // started.
            pause = false;
            if(dataPortState == DataPortStates.started) return;
            externalChannelList = channelList;
            dataPortState = DataPortStates.started;

            if(unit == null)
            {
                DataPortInfo.Status = Statuses.NotAvailable;
                DataPortInfo.InfoChanged();
                return;
            }
            
            PrepareChannelList(channelList);
            // A new array per Start. The previous array a consumer got from GetData is no longer
            // updated.
            outputData = new double[dataReaderChannelList.channelListDAS.Count];
            outputDataIsValid = false;

            channelListString = DB.PrepareChannelNamesString(dataReaderChannelList.channelListDAS);

            // Bytes left from an earlier connection are dropped so they are not parsed with the
            // new stream.
            dataObject.dataBuffer.Clear();
            if(connection == UnitList.Connections.COM)
            {
                if(string.IsNullOrWhiteSpace(unit.comPortName))
                {
                    DataPortInfo.Status = Statuses.NotAvailable;
                    DataPortInfo.InfoChanged();
                    return;
                }
                OpenPort();
            }
            else if(connection == UnitList.Connections.ETH)
            {
                UnitList.Protocols unitProtocol = UnitList.GetProtocol(unit.protocol);

                // The default branch opens a raw TCP socket, which covers Ascii, WITS and Modbus
                // TCP units.
                switch (unitProtocol)
                {
                    case UnitList.Protocols.Goes:
                        ConnectDataPort();
                        break;
                    case UnitList.Protocols.HTTP_mCTU:
                        mctuHttpClientConnect();
                        break;
                    case UnitList.Protocols.MPC:
                        mpcHttpClientConnect();
                        break;
                    case UnitList.Protocols.ABPLC:
                        ABPLCConnect();
                        break;
                    default:
                        SocketConnect();
                        break;
                }
            }
        }
        /// <summary>
        /// Set by Pause. It only skips CalculateAllChannels at the end of a Modbus poll cycle;
        /// polling and the other protocols carry on.
        /// </summary>
        bool pause = false;

        public void Pause()
        {
            pause = true;
        }

        public void Stop()
        {
            if(dataPortState == DataPortStates.stopped) return;
            dataPortState = DataPortStates.stopped;
            // The new generation ends the mCTU, MPC and PLC loops started by earlier Start calls.
            connectGeneration++;

            timer.Stop();
            if(IsModbusProtocol) modbusObject.timer.Stop();

            if(connection == UnitList.Connections.COM)
            {
                ClosePort();
            }
            else if(connection == UnitList.Connections.ETH)
            {
                UnitList.Protocols unitProtocol = UnitList.GetProtocol(unit.protocol);

                switch(unitProtocol)
                {
                    case UnitList.Protocols.Goes:
                        CloseDataPort();
                        break;
                    case UnitList.Protocols.ABPLC:
                        break;
                    default:
                        CloseSocket();
                        break;
                }

                if(ConnectThread != null) ConnectThread.Abort();
            }
            
            logMessage(this, dictionary.Translate("Stop"));
            DataPortInfo.IncomingData = "-";
            DataPortInfo.InfoChanged();

            // Clearing this makes the next Start prepare the lists again, and makes
            // CalculateAllChannels return at once until then.
            dataReaderChannelList.channelListAll = null;
        }

        /// <summary>
        /// Overwrites the running value of a software total in both its filtered and raw forms. It
        /// returns true whenever the name is in the totals list, including DMH totals, for which
        /// nothing is written here.
        /// </summary>
        public bool SetValueTotalChannel(string channelName, double newValue)
        {
            int totalIndex = -1;
            totalIndex = dataReaderChannelList.channelListTotals.FindIndex(x => x.name == channelName);
            if(totalIndex != -1)
            {
                ChannelListType ch = dataReaderChannelList.channelListTotals[totalIndex];
                if(ch.channelType == ChannelListType.TypeOfChannel.Total)
                {
                    ch.OutValue = newValue;
                    ch.OutValueNotFiltered = newValue;
                }
                else if(ch.IsDMHTotal)
                {
                }
                return true;
            }
            return false;
        }

        public bool CheckIfDataAvailable()
        {
            if(outputData == null || string.IsNullOrWhiteSpace(channelListString))
                return false;
            else
                return true;
        }

        /// <summary>
        /// data is outputData itself, so later CalculateAllChannels runs change what the caller
        /// holds. When the last data was not valid the display shows "-" and dataRepeated is raised
        /// with the same array.
        /// </summary>
        public void GetData(out double[] data, out string channelListString, out bool isValidData)
        {
            data = outputData;
            channelListString = this.channelListString;
            isValidData = outputDataIsValid;

            if(!isValidData)
            {
                DataPortInfo.IncomingData = "-";
                DataPortInfo.InfoChanged();
                dataRepeated(this, data);
            }
        }

        /// <summary>
        /// Every total with a matching name is set, and so is every virtual channel with that name.
        /// A DMH total is set on the device by reading its channel configuration (500 ms) and
        /// writing it back (1000 ms).
        /// </summary>
        public void SetTotal(string channelName, double newValue)
        {
            foreach(ChannelListType ch in dataReaderChannelList.channelListTotals)
            {
                if(ch.name == channelName)
                {
                    if(ch.channelType == ChannelListType.TypeOfChannel.Total)
                    {
                        ch.SetValue(newValue);
                    }
                    else if(ch.IsDMHTotal)
                    {
                        if(dataObject == null) return;
                        if(dataObject.dataPort == null) return;
                        
                        PLCComm.DataPort.ChannelConfig cfg = null;
                        if(dataObject.dataPort.Read_ChannelConfig_WithoutNameAndUnit(ch.DMHChannelNumber, 500, out cfg))
                        {
                            // Example: newValue 0.25 writes 25 into CalFactorRefValueInPercent,
                            // with F1 set. Nothing is written when the read fails.
                            cfg.F1 = true;
                            cfg.CalFactorRefValueInPercent = (float)(newValue * 100);
                            dataObject.dataPort.Send_ChannelConfig(cfg, 1000);
                        }
                    }
                }
            }

            foreach(ChannelListType ch in dataReaderChannelList.channelListVirtualChannels)
            {
                if(ch.name == channelName)
                {
                    if(ch.channelType == ChannelListType.TypeOfChannel.Virtual)
                    {
                        ch.SetValue(newValue);
                    }
                }
            }
        }

        /// <summary>
        /// Clears the latch so SetOutput evaluates the output again on the next calculation.
        /// </summary>
        public void ResetLatch(string channelName)
        {
            foreach(ChannelListType ch in dataReaderChannelList.channelListOutputs)
            {
                if(ch.name == channelName)
                {
                    if(ch.channelType == ChannelListType.TypeOfChannel.ModbusOutput)
                    {
                        ch.LatchActive = false;
                    }
                }
            }
        }

        /// <summary>
        /// Goes through SetTotal with 0, so DMH totals are also reset on the device.
        /// </summary>
        public void ResetTotals()
        {
            for(int i = 0; i < dataReaderChannelList.channelListTotals.Count; i++)
            {
                if(dataReaderChannelList.channelListTotals != null)
                {
                    if(i < dataReaderChannelList.channelListTotals.Count) SetTotal(dataReaderChannelList.channelListTotals[i].name, 0);
                }
            }
        }
        #region COM port
        void OpenPort()
        {
            try
            {
                DataPortInfo.ConnectionName = unit.comPortName;
                DataPortInfo.ConnectionState = dictionary.Translate("OpeningPort");
                DataPortInfo.InfoChanged();
                logMessage(this, "OpeningPort: " + unit.comPortName);

                // Uses the unit's name, baud rate, parity, data bits and stop bits. ReadTimeout is
                // unit.timeout in ms.
                dataObject.serialPort = new System.IO.Ports.SerialPort(unit.comPortName, unit.comPortBaudRate, unit.comPortParity, unit.comPortDataBits, unit.comPortStopBits);
                dataObject.serialPort.ReadTimeout = unit.timeout;
                dataObject.serialPort.Open();

                logMessage(this, "PortOpened");
                // Connected runs before the state text changes to PortOpened.
                Connected();
                DataPortInfo.ConnectionState = dictionary.Translate("PortOpened");
                DataPortInfo.InfoChanged();
            }
            catch
            {
                DataPortInfo.Status = Statuses.Error;
                DataPortInfo.ConnectionState = dictionary.Translate("CannotOpenPort");

                logMessage(this, "CannotOpenPort");
            }
            finally
            {
                // The watchdog starts even when opening failed, so a failed open is retried
                // through Restart after unit.timeout.
                SetTimeout();
            }
        }

        void serialPort_DataReceived(object sender, System.IO.Ports.SerialDataReceivedEventArgs e)
        {
            SerialPort_CheckIfNewDataReceived();
        }

        /// <summary>
        /// Copies every available byte into the FIFO under the dataObject lock and also into a
        /// separate array for rawDataReceived. An exception, such as a port closed meanwhile, is
        /// logged and the bytes read so far stay buffered.
        /// </summary>
        void SerialPort_CheckIfNewDataReceived()
        {
            System.IO.Ports.SerialPort serialPort = dataObject.serialPort;
            try
            {
                int availableBytes = serialPort.BytesToRead;
                if(availableBytes > 0)
                {
                    byte[] dataBytes = new byte[availableBytes];

                    lock(dataObject)
                    {
                        for(int i = 0; i < availableBytes; i++)
                        {
                            byte b = (byte)serialPort.ReadByte();
                            dataObject.dataBuffer.WriteByte(b);
                            dataBytes[i] = b;
                        }
                    }

                    if(unit.dataTimeout != -1)
                    {
                        // Each chunk restarts the quiet gap. The minimum of 2 ms makes sure the
                        // countdown is above 0, so the next tick parses.
                        dataTimeout = unit.dataTimeout;
                        if(dataTimeout < 2) dataTimeout = 2;
                    }

                    rawDataReceived(this, dataBytes);

                    // Ascii and WITS are parsed as soon as bytes arrive. Modbus serial replies
                    // wait for the Modbus timer.
                    if(protocol != UnitList.Protocols.ModbusAscii && protocol != UnitList.Protocols.ModbusRtu)
                        dataObject.CallCheckData(null);
                }
            }
            catch(Exception exc)
            {
                logMessage(this, "DataReceived error: " + exc.Message);
            }
        }

        /// <summary>
        /// Runs under the dataObject lock so no parse reads the port while it closes. Any exception
        /// is ignored, and the port reference is cleared whether or not it was open.
        /// </summary>
        void ClosePort()
        {
            try
            {
                lock(dataObject)
                {
                    if(dataObject.serialPort != null)
                    {
                        if(dataObject.serialPort.IsOpen)
                        {
                            dataObject.serialPort.DiscardInBuffer();
                            dataObject.serialPort.Dispose();
                            dataObject.serialPort.Close();
                        }
                        dataObject.serialPort = null;
                        DataPortInfo.ConnectionState = dictionary.Translate("PortClosed");
                        DataPortInfo.InfoChanged();
                        logMessage(this, "PortClosed");
                    }
                }
            }
            catch { }
        }
        #endregion

        #region ETH port
        void SocketConnect()
        {
            // Runs on a background thread so the blocking connect waits do not hold the caller.
            ConnectThread = new System.Threading.Thread(() =>
            {         
                // Makes at most one attempt per configured port and stops early once Stop has
                // marked the port stopped.
                for(int i = 0; i < unit.ethPorts.Count; i++)
                {
                    if(dataPortState == DataPortStates.stopped)
                    {
                        break;
                    }

                    // Always takes the first port. ChangePort rotates the list after a failure, so
                    // each attempt tries the next port.
                    int port = unit.ethPorts[0];
                    DataPortInfo.ConnectionName = unit.ethIP + ":" + unit.ethPorts[0].ToString();
                    DataPortInfo.ConnectionState = dictionary.Translate("Connecting") + ": " + unit.ethIP + "/" + port.ToString();
                    DataPortInfo.InfoChanged();
                    logMessage(this, dictionary.Translate("Connecting") + ": " + unit.ethIP + "/" + port.ToString());

                    dataObject.socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                    System.Net.IPEndPoint ipEndPoint = new System.Net.IPEndPoint(System.Net.IPAddress.Parse(unit.ethIP), port);
                    IAsyncResult asyncResult = dataObject.socket.BeginConnect(ipEndPoint, null, null);
                    // Waits up to unit.timeout ms for the connect to finish.
                    bool connected = asyncResult.AsyncWaitHandle.WaitOne(TimeSpan.FromMilliseconds(unit.timeout));

                    if(!connected)
                    {
                        DataPortInfo.Status = Statuses.Error;
                        DataPortInfo.ConnectionState = dictionary.Translate("CannotConnect");
                        logMessage(this, "CannotConnect");
                        // Moves the failed port to the back before the short pause, so the next
                        // attempt or a later Restart starts with another port.
                        ChangePort();
                        DataPortInfo.InfoChanged();
                        System.Threading.Thread.Sleep(100);
                    }
                    else
                    {
                        // The wait handle is also signalled when the connect fails, so Connected
                        // tells success from failure.
                        if(dataObject.socket.Connected)
                        {
                            //Completes connection
                            dataObject.socket.EndConnect(asyncResult);
                            //Start listening for data
                            dataObject.socket.BeginReceive(dataObject.bufferTemp, 0, dataObject.bufferTemp.Length, SocketFlags.None, new AsyncCallback(ReceiveCallback), dataObject);

                            DataPortInfo.ConnectionState = dictionary.Translate("Connected");
                            logMessage(this, "Connected");
                            Connected();
                            DataPortInfo.InfoChanged();
                            // Leaving the loop keeps the working port first in the list, so a
                            // later Restart tries it first.
                            break;
                        }
                        else
                        {
                            DataPortInfo.Status = Statuses.Error;
                            DataPortInfo.ConnectionState = dictionary.Translate("CannotConnect");
                            logMessage(this, "CannotConnect");
                            dataObject.socket.Close();
                            ChangePort();
                            DataPortInfo.InfoChanged();
                            System.Threading.Thread.Sleep(100);
                        }
                    }
                }

                // Runs after success and after all ports failed alike. If all failed, the watchdog
                // restarts the whole attempt after unit.timeout.
                SetTimeout();
            } );

            ConnectThread.IsBackground = true;
            ConnectThread.Start();
        }

        /// <summary>
        /// Rotates the TCP ports left by one. Example: [502, 503, 504] becomes [503, 504, 502].
        /// With one port, or on a COM link, nothing changes.
        /// </summary>
        void ChangePort()
        {
            if(connection == UnitList.Connections.ETH)
            {
                if(unit.ethPorts.Count > 1)
                {
                    int temp = unit.ethPorts[0];
                    unit.ethPorts.RemoveAt(0);
                    unit.ethPorts.Add(temp);
                }
            }
        }

        /// <summary>
        /// Static, so it reaches the port only through the DataReaderObject passed as async state.
        /// It copies the chunk into the FIFO under lock, then issues the next receive, so it keeps
        /// running until the socket reports not connected or an exception stops it.
        /// </summary>
        static private void ReceiveCallback(IAsyncResult ar)
        {
            DataReaderObject readerObject = (DataReaderObject)ar.AsyncState;
            Socket socket = readerObject.socket;

            try
            {
                //Read received data and send it to parsing if end of packet found
                if(socket.Connected)
                {
                    int recData = socket.EndReceive(ar);

                    //Read data form socket to databuffer
                    if(recData > 0)
                    {
                        lock(readerObject)
                        {
                            for(int i = 0; i < recData; i++)
                            {
                                readerObject.dataBuffer.WriteByte(readerObject.bufferTemp[i]);
                            }
                        }

                        // Modbus TCP replies are left in the buffer for the Modbus timer, which
                        // frames them against the request it sent.
                        if(readerObject.protocol != UnitList.Protocols.ModbusTCP)
                            readerObject.CallCheckData(null);
                    }

                    //Wait for more packets
                    socket.BeginReceive(readerObject.bufferTemp, 0, readerObject.bufferTemp.Length, SocketFlags.None, new AsyncCallback(ReceiveCallback), readerObject);
                }
            }
            catch(Exception exc)
            {
                // Exceptions here, for example once Stop has disposed the socket, are only logged,
                // and no new receive is issued.
                readerObject.LogMessage(". DataReceived error: " + exc.Message);
            }
        }

        private void CloseSocket()
        {
            if(dataObject.socket != null)
            {
                dataObject.socket.Dispose();
                dataObject.socket.Close();

                DataPortInfo.ConnectionState = dictionary.Translate("Closed");
                logMessage(this, "Closed");
                DataPortInfo.InfoChanged();
            }
        }
        #endregion

        #region Data port
        void ConnectDataPort()
        {
            ConnectThread = new System.Threading.Thread(() =>
            {
                for(int i = 0; i < unit.ethPorts.Count; i++)
                {
                    int port = unit.ethPorts[0];
                    DataPortInfo.ConnectionName = unit.ethIP + ":" + unit.ethPorts[0].ToString();
                    DataPortInfo.ConnectionState = dictionary.Translate("Connecting") + ": " + unit.ethIP + "/" + port.ToString();
                    DataPortInfo.InfoChanged();
                    logMessage(this, dictionary.Translate("Connecting") + ": " + unit.ethIP + "/" + port.ToString());

                    bool securityKeyOk = false;
                    // The PLCComm port and its handlers are created once. Later attempts move the
                    // existing instance to the next address with ChangePort, so the handlers are
                    // never added twice.
                    if(dataObject.dataPort == null)
                    {
                        //connect for the first time
                        dataObject.dataPort = new PLCComm.DataPort(unit.ethIP, port, unit.timeout, unit.timeout);
                        //add events
                        dataObject.dataPort.ReceivedData_CommandSendData += new PLCComm.DataPort.IncomingDataSendData(dataPort_ReceivedData_CommandSendData);
                        dataObject.dataPort.ReceivedMessage += new PLCComm.DataPort.SendMessageEvent(dataPort_ReceivedMessage);
                        dataObject.dataPort.ReceivedData += new PLCComm.DataPort.IncomingData(dataPort_ReceivedData);
                        dataObject.dataPort.rawDataReceived += new PLCComm.DataPort.RawDataReceived(dataPort_rawDataReceived);
                        dataObject.dataPort.LogMessage += new PLCComm.DataPort.LogMsg(dataPort_LogMessage);

                        securityKeyOk = true;
                    }
                    else
                    {
                        dataObject.dataPort.ChangePort(unit.ethIP, port, unit.timeout, unit.timeout);
                    }

                    // Connect blocks this background thread. On failure the ports are rotated as
                    // in SocketConnect.
                    if(dataObject.dataPort.Connect())
                    {
                        if(securityKeyOk)
                        {
                        }

                        DataPortInfo.ConnectionState = dictionary.Translate("Connected");
                        logMessage(this, "Connected");
                        Connected();
                        break;
                    }
                    else
                    {
                        DataPortInfo.Status = Statuses.Error;
                        DataPortInfo.ConnectionState = dictionary.Translate("CannotConnect");
                        logMessage(this, "CannotConnect");
                        ChangePort();
                        System.Threading.Thread.Sleep(100);
                        DataPortInfo.InfoChanged();
                    }
                }

                SetTimeout();
            } );

            ConnectThread.IsBackground = true;
            ConnectThread.Start();
        }

        void dataPort_LogMessage(string message)
        {
            logMessage(this, message);
        }

        /// <summary>
        /// Forwards every data-port object to receivedData unchanged; only CommandSendData packets
        /// reach the parser.
        /// </summary>
        void dataPort_ReceivedData(object incomingData)
        {
            if(incomingData is PLCComm.DataPort.ChannelNameUnitAndParameters)
            {
            }

            if(incomingData is PLCComm.DataPort.EventOrDiagnosticMessage)
            {
                PLCComm.DataPort.EventOrDiagnosticMessage msg = incomingData as PLCComm.DataPort.EventOrDiagnosticMessage;
            }

            receivedData(this, incomingData);
        }

        /// <summary>
        /// Example: a message type of 2 becomes Error, and 7 becomes Unknown.
        /// </summary>
        void dataPort_ReceivedMessage(PLCComm.DataPort.SendMessage message)
        {
            MessageTypes type = MessageTypes.Unknown;

            foreach(MessageTypes enumType in Enum.GetValues(typeof(MessageTypes)))
            {
                if((int)enumType == message.type)
                {
                    type = enumType;
                    break;
                }
            }

            messageReceived(this, type, message.text);
        }

        /// <summary>
        /// Protocol numbers 1, 2 and 3 go to ParseData through dataObject; packets with other
        /// numbers are dropped.
        /// </summary>
        void dataPort_ReceivedData_CommandSendData(PLCComm.DataPort.SendData incomingData)
        {
            if(incomingData.protocolNumber == 1)
            {
                PLCComm.DataPort.SendData.DataProtocol_1 protocol1 = incomingData.packet as PLCComm.DataPort.SendData.DataProtocol_1;
                //Check data
                dataObject.CallCheckData(protocol1);
            }
            else if(incomingData.protocolNumber == 2)
            {
                PLCComm.DataPort.SendData.DataProtocol_2 protocol2 = incomingData.packet as PLCComm.DataPort.SendData.DataProtocol_2;
                //Check data
                dataObject.CallCheckData(protocol2);
            }
            else if(incomingData.protocolNumber == 3)
            {
                PLCComm.DataPort.SendData.DataProtocol_3 protocol3 = incomingData.packet as PLCComm.DataPort.SendData.DataProtocol_3;
                //Check data
                dataObject.CallCheckData(protocol3);
            }
        }

        void dataPort_rawDataReceived(byte[] data)
        {
            rawDataReceived(this, data);
        }
        
        /// <summary>
        /// The state is shown as Closed even when no data port was ever created.
        /// </summary>
        private void CloseDataPort()
        {
            if(dataObject.dataPort != null)
            {
                dataObject.dataPort.Close();
            }

            DataPortInfo.ConnectionState = dictionary.Translate("Closed");
            logMessage(this, "Closed");
            DataPortInfo.InfoChanged();
        }

        public void GetChannelNameAndUnit()
        {
            PLCComm.DataPort.ChannelNameUnitAndParameters temp = null;

            if(dataObject.dataPort.Read_ChanneNameUnitAndParametrs(1, 1, 1000, out temp))
            {
            }
        }

        #region Goes dataPort auxiliary function
        /// <summary>
        /// Returns true when values were taken; the local named error holds that result. Protocols
        /// 1 and 2 carry the values directly. Protocol 3 is a byte payload decoded in the order of
        /// the input channels. Null input gives false.
        /// </summary>
        bool TryParseGoesData(object goesData, out ReceivedDataType receivedData)
        {
            receivedData = null;
            bool error = false;

            try
            {
                if(goesData != null)
                {
                    int rcvDataLength = 0;

                    if(goesData is PLCComm.DataPort.SendData.DataProtocol_1)
                    {
                        PLCComm.DataPort.SendData.DataProtocol_1 goesData1 = goesData as PLCComm.DataPort.SendData.DataProtocol_1;
                        // The values are used as they are, one per array entry, and all start
                        // valid.
                        receivedData = new ReceivedDataType(goesData1.data.Length);
                        receivedData.value = goesData1.data;
                        error = true;
                        rcvDataLength = receivedData.Length;
                    }
                    else if(goesData is PLCComm.DataPort.SendData.DataProtocol_2)
                    {
                        PLCComm.DataPort.SendData.DataProtocol_2 goesData2 = goesData as PLCComm.DataPort.SendData.DataProtocol_2;

                        receivedData = new ReceivedDataType(goesData2.data.Length);
                        receivedData.value = goesData2.data;
                        error = true;
                        rcvDataLength = receivedData.Length;
                    }
                    else if(goesData is PLCComm.DataPort.SendData.DataProtocol_3)
                    {             
                        PLCComm.DataPort.SendData.DataProtocol_3 goesData3 = goesData as PLCComm.DataPort.SendData.DataProtocol_3;
                        // Read offset in the payload. It moves forward by each channel's size
                        // unless a channel sets its own Position.
                        int position = 0;

                        receivedData = new ReceivedDataType(dataReaderChannelList.channelListInputs.Count);
                        bool dataOk = true;
                        for(int i = 0; i < dataReaderChannelList.channelListInputs.Count; i++)
                        {
                            // A channel with Position not equal to -1 reads from that byte offset,
                            // and the following channels continue from there.
                            if(dataReaderChannelList.channelListInputs[i].Position != -1)
                                position = dataReaderChannelList.channelListInputs[i].Position;

                            //Goes.GoesPackets.DigitalIn:
                            if(dataReaderChannelList.channelListInputs[i].DataType == ChannelListType.DataTypes.bit)
                            {
                                // A channel whose bytes run past the payload stops decoding and
                                // makes the whole packet fail.
                                if((position + 1) > goesData3.data.Length)
                                {
                                    dataOk = false;
                                    break;
                                }
                                if(dataReaderChannelList.channelListInputs[i].channelType != ChannelListType.TypeOfChannel.ToSkip)
                                {
                                    int bitPos = dataReaderChannelList.channelListInputs[i].BitPosition;
                                    byte b = goesData3.data[position];
                                    // Example: byte 0x04 with BitPosition 2 gives 1, and with
                                    // BitPosition 0 gives 0.
                                    receivedData.value[i] = ((b >> bitPos) & 1);
                                }
                                // Each bit channel still uses up a whole byte. Bit channels that
                                // share a byte must therefore set Position to that same byte.
                                position++;
                            }
                            //Goes.GoesPackets.uint8:
                            else if(dataReaderChannelList.channelListInputs[i].DataType == ChannelListType.DataTypes.uint8)
                            {
                                if((position + 1) > goesData3.data.Length)
                                {
                                    dataOk = false;
                                    break;
                                }
                                if(dataReaderChannelList.channelListInputs[i].channelType != ChannelListType.TypeOfChannel.ToSkip)
                                    receivedData.value[i] = goesData3.data[position];
                                position++;
                            }
                            //Goes.GoesPackets.Uint16:
                            else if(dataReaderChannelList.channelListInputs[i].DataType == ChannelListType.DataTypes.uint16)
                            {
                                if((position + 2) > goesData3.data.Length)
                                {
                                    dataOk = false;
                                    break;
                                }
                                if(dataReaderChannelList.channelListInputs[i].channelType != ChannelListType.TypeOfChannel.ToSkip)
                                {
                                    byte[] bytes = new byte[2];
                                    Array.Copy(goesData3.data, position, bytes, 0, 2);
                                    // The payload is big-endian and is reversed for BitConverter.
                                    // Example: bytes 0x01 0x2C give 300.
                                    Array.Reverse(bytes);
                                    receivedData.value[i] = BitConverter.ToUInt16(bytes, 0);
                                }
                                position += 2;
                            }
                            //Goes.GoesPackets.Int16:
                            else if(dataReaderChannelList.channelListInputs[i].DataType == ChannelListType.DataTypes.int16)
                            {
                                if((position + 2) > goesData3.data.Length)
                                {
                                    dataOk = false;
                                    break;
                                }
                                if(dataReaderChannelList.channelListInputs[i].channelType != ChannelListType.TypeOfChannel.ToSkip)
                                {
                                    byte[] bytes = new byte[2];
                                    Array.Copy(goesData3.data, position, bytes, 0, 2);
                                    Array.Reverse(bytes);
                                    receivedData.value[i] = BitConverter.ToInt16(bytes, 0);
                                }
                                position += 2;
                            }
                            //Goes.GoesPackets.Uint32:
                            else if(dataReaderChannelList.channelListInputs[i].DataType == ChannelListType.DataTypes.uint32)
                            {
                                if((position + 4) > goesData3.data.Length)
                                {
                                    dataOk = false;
                                    break;
                                }
                                if(dataReaderChannelList.channelListInputs[i].channelType != ChannelListType.TypeOfChannel.ToSkip)
                                {
                                    byte[] bytes = new byte[4];
                                    Array.Copy(goesData3.data, position, bytes, 0, 4);
                                    Array.Reverse(bytes);
                                    receivedData.value[i] = BitConverter.ToUInt32(bytes, 0);
                                }
                                position += 4;
                            }
                            //Goes.GoesPackets.Int32:
                            else if(dataReaderChannelList.channelListInputs[i].DataType == ChannelListType.DataTypes.int32)
                            {
                                if((position + 4) > goesData3.data.Length)
                                {
                                    dataOk = false;
                                    break;
                                }
                                if(dataReaderChannelList.channelListInputs[i].channelType != ChannelListType.TypeOfChannel.ToSkip)
                                {
                                    byte[] bytes = new byte[4];
                                    Array.Copy(goesData3.data, position, bytes, 0, 4);
                                    Array.Reverse(bytes);
                                    receivedData.value[i] = BitConverter.ToInt32(bytes, 0);
                                }
                                position += 4;
                            }
                            //Goes.GoesPackets.Float:
                            else if(dataReaderChannelList.channelListInputs[i].DataType == ChannelListType.DataTypes.real)
                            {
                                if((position + 4) > goesData3.data.Length)
                                {
                                    dataOk = false;
                                    break;
                                }
                                if(dataReaderChannelList.channelListInputs[i].channelType != ChannelListType.TypeOfChannel.ToSkip)
                                {
                                    byte[] bytes = new byte[4];
                                    Array.Copy(goesData3.data, position, bytes, 0, 4);
                                    Array.Reverse(bytes);
                                    receivedData.value[i] = (float)BitConverter.ToSingle(bytes, 0);
                                }
                                position += 4;
                            }

                            // Counts the channels handled before any early stop. The count is
                            // shown as the incoming data size.
                            rcvDataLength++;
                        }
                        // The result is the decode outcome: true only when every channel fitted in
                        // the payload.
                        error = dataOk;
                    }

                    if(receivedData != null)
                    {
                        DataPortInfo.IncomingData = rcvDataLength.ToString();
                    }
                }
            }
            catch(Exception exc)
            {
                // A decode exception is logged and gives false, with the partial size shown when a
                // result had been created.
                logMessage(this, dictionary.Translate("IncorrectData!") + " " + exc.Message);

                if(receivedData != null)
                {
                    DataPortInfo.IncomingData = receivedData.Length.ToString();
                }

                return false;
            }

            return error;
        }
        #endregion
        #endregion

        #region Modbus
        /// <summary>
        /// One step of the request and answer cycle. It waits for the answer to the last request,
        /// then parses it, sends pending output writes before reads, and moves to the next group.
        /// After the last group it closes the cycle, calculates all channels and shows how many
        /// channels are valid.
        /// </summary>
        void modbusTimer_Tick(object sender, EventArgs e)
        {
            if(modbusObject.time <= DateTime.Now)
            {
                modbusObject.time = DateTime.Now.AddMilliseconds(100);

                // While nothing has arrived and the deadline is not reached, no new request is
                // sent.
                if(dataObject.dataBuffer.Count() == 0 && modbusObject.maxAnswerWaitingTime != new DateTime()) //If no data available
                {
                    if(DateTime.Now <= modbusObject.maxAnswerWaitingTime) return; //Skip sending other requests and wait for max timeout time
                }

                // A failed parse with bytes in the buffer also waits until the deadline. After a
                // good parse, or once the deadline has passed, the code below sets a new deadline
                // and sends the next request.
                bool parsingOk = ParseData(null); //Pars data if available
                if(parsingOk == false && modbusObject.maxAnswerWaitingTime != new DateTime()) //No more data available
                {
                    //Check if need wait for max timeout time
                    if(DateTime.Now <= modbusObject.maxAnswerWaitingTime) return;
                }

                //Nothing returned. Wait more or if timeout skip
                modbusObject.maxAnswerWaitingTime = DateTime.Now.AddMilliseconds(modbusObject.timeoutWaitForAnswer);

                //Clear for new packet
                dataObject.dataBuffer.Clear();

                //Restore index to the latest sent message (if latest group was sent to check if output was set)
                if(modbusObject.currentGroupIndexTemp != -1)
                {
                    // The output write was sent last, so its answer has been handled, and the read
                    // cycle continues from the group saved before the write.
                    modbusObject.currentGroupIndex = modbusObject.currentGroupIndexTemp;
                    modbusObject.currentGroupIndexTemp = -1;
                }

                //Output handling and sending
                //Check all output channels if there was value change
                for(int i = 0; i < modbusObject.channelLists.Count; i++)
                {
                    List<ChannelListType> list = modbusObject.channelLists[i];
                    if(list.Count > 0)
                    {
                        // An output group is sent whenever its value changed and the change is not
                        // yet confirmed. The value stays changed, and the write is resent, until
                        // ParseData stores the confirmed echo.
                        if(list[0].channelType == ChannelListType.TypeOfChannel.ModbusOutput)
                        {
                            //Send if output value was change
                            if(list[0].PreviusValue != list[0].CurrentValue)
                            {
                                //Send and save index to the current message group
                                modbusObject.currentGroupIndexTemp = modbusObject.currentGroupIndex;
                                // The read position is saved first so the next tick can come back
                                // to it.
                                modbusObject.currentGroupIndex = i;
                                SendRequest(list[0], 1);
                                return;
                            }
                        }
                    }
                }

                //Send next request
                modbusObject.currentGroupIndex++;
                // Wrapping to group 0 closes a cycle. Modbus input values are stored as groups
                // answer, but they are calculated and published only here, once per cycle.
                if(modbusObject.currentGroupIndex >= modbusObject.channelLists.Count)
                {
                    modbusObject.currentGroupIndex = 0; //Move to next cycle
                    if(!pause) CalculateAllChannels();

                    //Statistic on how many channels are finally valide
                    int validCounter = 0;
                    foreach(List<ChannelListType> modbusGroup in modbusObject.channelLists)
                    {
                        // Each group counts as valid when its first channel is valid, and output
                        // groups are not counted. Example: groups of 4 and 2 inputs, with the
                        // first valid, show 4.
                        if(modbusGroup[0].IsValidValue) //Check if first channel has valid messageget
                        {
                            if(modbusGroup[0].channelType != ChannelListType.TypeOfChannel.ModbusOutput)
                                validCounter += modbusGroup.Count;
                        }
                    }

                    DataPortInfo.IncomingData = validCounter.ToString();
                    DataPortInfo.InfoChanged();
                }

                // Reads are requested by the first channel of the group and the group size.
                SendRequest(modbusObject.channelLists[modbusObject.currentGroupIndex][0], modbusObject.channelLists[modbusObject.currentGroupIndex].Count);
            }
        }

        /// <summary>
        /// Wraps the unit, function, register and value or count bytes in the frame for the unit's
        /// protocol and writes it to the serial port or the socket. When the socket is not
        /// connected nothing is sent and a debug line is written.
        /// </summary>
        void SendRequest(ChannelListType channel, int channelCount)
        {
            List<byte> msgToByteList = new List<byte>();
            List<byte> modbusMsg = PrepareModbusMessage(channel, channelCount);

            UnitList.Protocols protocol = UnitList.GetProtocol(unit.protocol);
            if(protocol == UnitList.Protocols.ModbusAscii)
            {
                // Example: bytes 01 03 00 00 00 02 become ':' followed by the text 010300000002,
                // then the LRC text FA, then CR LF.
                msgToByteList.Add(0x3A);
                //Write msg
                foreach(byte b in modbusMsg)
                {
                    string msgByteInHex = b.ToString("X2");
                    msgToByteList.Add((byte)msgByteInHex[0]);
                    msgToByteList.Add((byte)msgByteInHex[1]);
                }

                //Write crc
                byte lrc = CalculateLRC(modbusMsg);
                string crcString = lrc.ToString("X2");
                msgToByteList.Add((byte)crcString[0]);
                msgToByteList.Add((byte)crcString[1]);

                //Write message end
                msgToByteList.Add(0x0D);
                msgToByteList.Add(0x0A);
            }
            else if(protocol == UnitList.Protocols.ModbusRtu)
            {
                foreach(byte b in modbusMsg) msgToByteList.Add(b);
     
                //Write crc
                int crc = CalculateCRC(modbusMsg);
                // The value from CalculateCRC is already byte-swapped, so shifting right by 8
                // sends the low byte of the CRC register first.
                msgToByteList.Add((byte)(crc >> 8));
                msgToByteList.Add((byte)(crc & 0xFF));
            }
            else if(protocol == UnitList.Protocols.ModbusTCP)
            {
                // Example: with transaction id 5 and a 6-byte message the header is 00 05 00 00 00
                // 06. The length counts the unit id, which is the first byte of the message. After
                // 32000 the id goes back to 0.
                modbusObject.transactionId++;
                if(modbusObject.transactionId > 32000) modbusObject.transactionId = 0;

                msgToByteList.Add((byte)(modbusObject.transactionId >> 8)); //IP Header
                msgToByteList.Add((byte)(modbusObject.transactionId & 0xFF));

                msgToByteList.Add(0x0);
                msgToByteList.Add(0x0);

                int length = modbusMsg.Count;
                msgToByteList.Add((byte)(length >> 8));
                msgToByteList.Add((byte)(length & 0xFF));

                foreach(byte b in modbusMsg) msgToByteList.Add(b);
            }

            byte[] outMsgBytes = msgToByteList.ToArray();

            if(connection == UnitList.Connections.COM)
            {
                dataObject.serialPort.Write(outMsgBytes, 0, outMsgBytes.Length);
            }
            else if(connection == UnitList.Connections.ETH)
            {
                if(dataObject.socket.Connected)
                    dataObject.socket.Send(outMsgBytes);
                else
                    System.Diagnostics.Debug.WriteLine("Cannot send data. Socket disconnected");
            }
        }

        /// <summary>
        /// Two's complement of the byte sum. Example: 01 03 00 00 00 02 add up to 6, so the LRC is
        /// 0xFA.
        /// </summary>
        byte CalculateLRC(List<byte> data)
        {
            byte lrc = 0x00;
            foreach(byte b in data) lrc += b;
            return (byte)(-lrc);
        }

        /// <summary>
        /// Bitwise CRC with 0xFFFF start and 0xA001 feedback over the message bytes. The two bytes
        /// are swapped before returning.
        /// </summary>
        ushort CalculateCRC(List<byte> data)
        {
            UInt16 crc = 0xFFFF;

            for(int pos = 0; pos < data.Count; pos++)
            {
                crc ^= (UInt16)data[pos]; // XOR byte into least sig. byte of crc

                for(int i = 8; i > 0; --i)
                { // Loop over each bit I 8 bits
                    if((crc & 0x0001) != 0) // If the LSB is set
                    {
                        crc >>= 1;
                        crc ^= 0xA001; // Shift right and XOR 0xA001
                    }
                    else
                        crc >>= 1; // Else LSB is not set
                }
                // Note, this number has low and high bytes swapped, so use it accordingly (or swap bytes)
            }

            //Swap bytes
            ushort swappedCrc = (ushort)(((int)crc >> 8) + (((int)crc & 255) << 8));
            // Example: a register value of 0x1234 is returned as 0x3412, which SendRequest and the
            // RTU receive check both use.
            return swappedCrc;
        }

        /// <summary>
        /// Builds the request without framing: unit id, function and start register, then the count
        /// for reads or the value for writes.
        /// </summary>
        List<byte> PrepareModbusMessage(ChannelListType channel, int channelCount)
        {
            List<byte> msg = new List<byte>();

            msg.Add((byte)channel.ModbusUnitId);
            msg.Add((byte)channel.ModbusFunction);
            msg.Add((byte)(channel.ModbusRegNr >> 8));
            msg.Add((byte)(channel.ModbusRegNr & 0xFF));

            if(channel.channelType != ChannelListType.TypeOfChannel.ModbusOutput)
            {
                if(channel.DataType == ChannelListType.DataTypes.Memograph)
                {
                    // Memograph channels take 3 registers each. Example: unit 1, function 3,
                    // register 100 and 4 channels give 01 03 00 64 00 0C.
                    int regNrTotal = channelCount * 3;
                    msg.Add((byte)(regNrTotal >> 8));
                    msg.Add((byte)(regNrTotal & 0xFF));
                }
                else if(channel.DataType == ChannelListType.DataTypes.real_2R || channel.DataType == ChannelListType.DataTypes.uint32_2R || channel.DataType == ChannelListType.DataTypes.int32_2R)
                {
                    int regNrTotal = channelCount * 2;
                    msg.Add((byte)(regNrTotal >> 8));
                    msg.Add((byte)(regNrTotal & 0xFF));
                }
                else
                {
                    msg.Add((byte)(channelCount >> 8));
                    msg.Add((byte)(channelCount & 0xFF));
                }
            }
            else
            {
                // A bit output sends 0xFF00 for on and 0x0000 for off, the values used for a
                // single coil write.
                if(channel.DataType == ChannelListType.DataTypes.bit)
                {
                    if(channel.CurrentValue > 0)
                    {
                        msg.Add(0xFF);
                        msg.Add(0x0);
                    }
                    else
                    {
                        msg.Add(0x0);
                        msg.Add(0x0);
                    }
                }
                else if(channel.DataType == ChannelListType.DataTypes.uint8)
                {
                    msg.Add(0x0);
                    msg.Add((byte)channel.CurrentValue);
                }
                else if(channel.DataType == ChannelListType.DataTypes.uint16)
                {
                    // BitConverter gives the bytes little-endian, so they are added high byte
                    // first to keep the register big-endian in the frame.
                    byte[] arr = BitConverter.GetBytes((short)channel.CurrentValue);
                    msg.Add(arr[1]);
                    msg.Add(arr[0]);
                }
                else if(channel.DataType == ChannelListType.DataTypes.int16)
                {
                    // Example: -2 gives 0xFE 0xFF from BitConverter, sent as FF FE.
                    byte[] arr = BitConverter.GetBytes((short)channel.CurrentValue);
                    msg.Add(arr[1]);
                    msg.Add(arr[0]);
                }
                else if(channel.DataType == ChannelListType.DataTypes.uint32 || channel.DataType == ChannelListType.DataTypes.uint32_2R)
                {
                    // 32-bit values are added in BitConverter order, lowest byte first on a
                    // little-endian machine.
                    byte[] arr = BitConverter.GetBytes((UInt32)channel.CurrentValue);
                    msg.Add(arr[0]);
                    msg.Add(arr[1]);
                    msg.Add(arr[2]);
                    msg.Add(arr[3]);
                }
                else if(channel.DataType == ChannelListType.DataTypes.int32 || channel.DataType == ChannelListType.DataTypes.int32_2R)
                {
                    byte[] arr = BitConverter.GetBytes((Int32)channel.CurrentValue);
                    msg.Add(arr[0]);
                    msg.Add(arr[1]);
                    msg.Add(arr[2]);
                    msg.Add(arr[3]);
                }
                else if(channel.DataType == ChannelListType.DataTypes.real || channel.DataType == ChannelListType.DataTypes.real_2R)
                {
                    byte[] arr = BitConverter.GetBytes((float)channel.CurrentValue);
                    msg.Add(arr[0]);
                    msg.Add(arr[1]);
                    msg.Add(arr[2]);
                    msg.Add(arr[3]);
                }
                else if(channel.DataType == ChannelListType.DataTypes.Memograph)
                {
                    // Two zero bytes come first, then the four float bytes in BitConverter order.
                    byte[] arr = BitConverter.GetBytes((float)channel.CurrentValue);
                    msg.Add(0x0);
                    msg.Add(0x0);
                    msg.Add(arr[0]);
                    msg.Add(arr[1]);
                    msg.Add(arr[2]);
                    msg.Add(arr[3]);
                }
            }

            return msg;
        }

        /// <summary>
        /// Framing and decoding must both succeed. A framed message that does not match the current
        /// group still gives false.
        /// </summary>
        bool TryParseModbus(out ReceivedDataType receivedData)
        {
            receivedData = null;
            byte[] message;
            if(TryExcludeMessageFromPacket(out message))
            {
                if(TryParseModbusMessage(message, out receivedData))
                {
                    return true;
                }
            }

            return false;
        }

        bool TryParseModbusMessage(byte[] message, out ReceivedDataType receivedData)
        {
            receivedData = null;
            // Decodes against the group last requested. ParseData stores the values into that same
            // group by index.
            var list = modbusObject.channelLists[modbusObject.currentGroupIndex];
            var channel = list[0];
            if(channel.channelType != ChannelListType.TypeOfChannel.ModbusOutput)
            {
                //Normal request responses and errors
                if(message[2] == message.Length - 3) //Read data from device
                {
                    // The reply must come from the unit and function of the group's first channel.
                    // An exception reply has a different function byte and gives false.
                    if(message[0] == channel.ModbusUnitId) //Check UnitID
                    {
                        if(message[1] == (int)channel.ModbusFunction) //Check function
                        {
                            //Read data
                            int rdCount = list.Count; //Received data count
                            // Byte 2 of a read reply is the data byte count; for a normal read the
                            // message length is that count plus 3.
                            int rdLength = message[2]; //Received data length

                            receivedData = new ReceivedDataType(rdCount);

                            switch(channel.DataType)
                            {
                                case ChannelListType.DataTypes.bit:
                                    // Example: with 3 bit channels and data byte 0x05 the values
                                    // are 1, 0, 1, taken from the lowest bit up.
                                    if(rdCount > rdLength * 8) return false; //Incomming message length must match channels length

                                    for(int i = 0; i < rdLength; i++)
                                    {
                                        int startIndex = (i + 3);
                                        for(int x = 0; x < 8; x++)
                                        {
                                            byte mask = (byte)(1 << x);
                                            int channelIndex = (i * 8) + x;
                                            if(channelIndex < rdCount)
                                            {
                                                int res = (message[startIndex] & mask);
                                                if((message[startIndex] & mask) > 0) receivedData.value[channelIndex] = 1;
                                                else receivedData.value[channelIndex] = 0;
                                                receivedData.isValid[channelIndex] = true;
                                            }
                                            else
                                            {
                                                break;
                                            }
                                        }
                                    }

                                    break;
                                case ChannelListType.DataTypes.uint8:
                                    if(rdCount > rdLength) return false; //Incomming message length must match channels length                                   

                                    for(int i = 0; i < rdCount; i++)
                                    {
                                        var startIndex = (i + 3);
                                        receivedData.value[i] = message[startIndex];
                                        receivedData.isValid[i] = true;
                                    }

                                    break;
                                case ChannelListType.DataTypes.uint16:
                                    // Each channel needs 2 data bytes. A reply shorter than the
                                    // group gives false and no values.
                                    if((rdCount * 2) > rdLength) return false; //Incomming message length must match channels length

                                    for(int i = 0; i < rdCount; i++)
                                    {
                                        var startIndex = (i * 2 + 3);
                                        byte[] arr = new byte[2];
                                        Array.Copy(message, startIndex, arr, 0, 2);
                                        // Without SwapBytesOn the big-endian register is reversed
                                        // for BitConverter. With it, the two bytes are used in the
                                        // order they arrive.
                                        if(!list[i].SwapBytesOn) Array.Reverse(arr);
                                        receivedData.value[i] = BitConverter.ToUInt16(arr, 0);
                                        receivedData.isValid[i] = true;
                                    }

                                    break;
                                case ChannelListType.DataTypes.int16:
                                    if((rdCount * 2) > rdLength) return false; //Incomming message length must match channels length

                                    for(int i = 0; i < rdCount; i++)
                                    {
                                        var startIndex = (i * 2 + 3);
                                        byte[] arr = new byte[2];
                                        Array.Copy(message, startIndex, arr, 0, 2);
                                        if(!list[i].SwapBytesOn) Array.Reverse(arr);
                                        receivedData.value[i] = BitConverter.ToInt16(arr, 0);
                                        receivedData.isValid[i] = true;
                                    }

                                    break;
                                case ChannelListType.DataTypes.uint32:
                                    if((rdCount * 4) > rdLength) return false; //Incomming message length must match channels length

                                    for(int i = 0; i < rdCount; i++)
                                    {
                                        var startIndex = (i * 4 + 3);
                                        byte[] arr = new byte[4];
                                        Array.Copy(message, startIndex, arr, 0, 4);
                                        if(!list[i].SwapBytesOn) Array.Reverse(arr);
                                        receivedData.value[i] = BitConverter.ToUInt32(arr, 0);
                                        receivedData.isValid[i] = true;
                                    }

                                    break;
                                case ChannelListType.DataTypes.int32:
                                    if((rdCount * 4) > rdLength) return false; //Incomming message length must match channels length

                                    for(int i = 0; i < rdCount; i++)
                                    {
                                        var startIndex = (i * 4 + 3);
                                        byte[] arr = new byte[4];
                                        Array.Copy(message, startIndex, arr, 0, 4);
                                        if(!list[i].SwapBytesOn) Array.Reverse(arr);
                                        receivedData.value[i] = BitConverter.ToInt32(arr, 0);
                                        receivedData.isValid[i] = true;
                                    }

                                    break;
                                case ChannelListType.DataTypes.real:
                                    if((rdCount * 4) > rdLength) return false; //Incomming message length must match channels length

                                    for(int i = 0; i < rdCount; i++)
                                    {
                                        var startIndex = (i * 4 + 3);
                                        byte[] arr = new byte[4];
                                        Array.Copy(message, startIndex, arr, 0, 4);
                                        if(!list[i].SwapBytesOn) Array.Reverse(arr);
                                        receivedData.value[i] = (float)BitConverter.ToSingle(arr, 0);
                                        receivedData.isValid[i] = true;
                                    }

                                    break;
                                case ChannelListType.DataTypes.uint32_2R:
                                    if((rdCount * 4) > rdLength) return false; //Incomming message length must match channels length

                                    for(int i = 0; i < rdCount; i++)
                                    {
                                        var startIndex = (i * 4 + 3);
                                        byte[] arr = new byte[4];

                                        // By default the first register is the low word. Example:
                                        // bytes 00 01 00 02 give 0x00020001. With SwapRegistersOff
                                        // the first register is the high word and the same bytes
                                        // give 0x00010002. SwapBytesOn then reverses the bytes
                                        // inside each word.
                                        if(!list[i].SwapRegistersOff)
                                        {
                                            arr[1] = message[startIndex];
                                            arr[0] = message[startIndex + 1];

                                            arr[3] = message[startIndex + 2];
                                            arr[2] = message[startIndex + 3];
                                        }
                                        else
                                        {
                                            arr[3] = message[startIndex];
                                            arr[2] = message[startIndex + 1];

                                            arr[1] = message[startIndex + 2];
                                            arr[0] = message[startIndex + 3];
                                        }

                                        if(list[i].SwapBytesOn)
                                        {
                                            Array.Reverse(arr, 0, 2);
                                            Array.Reverse(arr, 2, 2);
                                        }

                                        receivedData.value[i] = BitConverter.ToUInt32(arr, 0);
                                        receivedData.isValid[i] = true;
                                    }

                                    break;
                                case ChannelListType.DataTypes.int32_2R:
                                    if((rdCount * 4) > rdLength) return false; //Incomming message length must match channels length

                                    for(int i = 0; i < rdCount; i++)
                                    {
                                        var startIndex = (i * 4 + 3);
                                        byte[] arr = new byte[4];

                                        if(!list[i].SwapRegistersOff)
                                        {
                                            arr[1] = message[startIndex];
                                            arr[0] = message[startIndex + 1];

                                            arr[3] = message[startIndex + 2];
                                            arr[2] = message[startIndex + 3];
                                        }
                                        else
                                        {
                                            arr[3] = message[startIndex];
                                            arr[2] = message[startIndex + 1];

                                            arr[1] = message[startIndex + 2];
                                            arr[0] = message[startIndex + 3];
                                        }

                                        if(list[i].SwapBytesOn)
                                        {
                                            Array.Reverse(arr, 0, 2);
                                            Array.Reverse(arr, 2, 2);
                                        }

                                        receivedData.value[i] = BitConverter.ToInt32(arr, 0);
                                        receivedData.isValid[i] = true;
                                    }

                                    break;
                                case ChannelListType.DataTypes.real_2R:
                                    if((rdCount * 4) > rdLength) return false; //Incomming message length must match channels length

                                    for(int i = 0; i < rdCount; i++)
                                    {
                                        var startIndex = (i * 4 + 3);
                                        byte[] arr = new byte[4];

                                        if(!list[i].SwapRegistersOff)
                                        {
                                            arr[1] = message[startIndex];
                                            arr[0] = message[startIndex + 1];

                                            arr[3] = message[startIndex + 2];
                                            arr[2] = message[startIndex + 3];
                                        }
                                        else
                                        {
                                            arr[3] = message[startIndex];
                                            arr[2] = message[startIndex + 1];

                                            arr[1] = message[startIndex + 2];
                                            arr[0] = message[startIndex + 3];
                                        }

                                        if(list[i].SwapBytesOn)
                                        {
                                            Array.Reverse(arr, 0, 2);
                                            Array.Reverse(arr, 2, 2);
                                        }

                                        receivedData.value[i] = (float)BitConverter.ToSingle(arr, 0);
                                        receivedData.isValid[i] = true;
                                    }

                                    break;
                                case ChannelListType.DataTypes.Memograph:
                                    // Each channel uses 6 bytes. The first 2 are skipped and the
                                    // last 4 are a big-endian float.
                                    if((rdCount * 6) > rdLength) return false; //Incomming message length must match channels length

                                    for(int i = 0; i < rdCount; i++)
                                    {
                                        var startIndex = (i * 6 + 3);
                                        byte[] arr = new byte[4];
                                        Array.Copy(message, (startIndex + 2), arr, 0, 4);
                                        Array.Reverse(arr);
                                        receivedData.value[i] = (float)BitConverter.ToSingle(arr, 0);
                                        receivedData.isValid[i] = true;
                                    }

                                    break;
                                default:
                                    return false;
                            }

                            return true;
                        }
                    }
                }
            }
            else
            {
                // A single write's reply repeats the request, so the expected message is rebuilt
                // with the output's current value and its length is checked.
                List<byte> testMsg = PrepareModbusMessage(modbusObject.channelLists[modbusObject.currentGroupIndex][0], 1);
                if(message.Length == testMsg.Count)
                {
                    for(int i = 0; i < message.Length; i++)
                    {
                        if(message[i] != testMsg[i])
                        {
                            //Different answer
                            break;
                        }
                    }

                    //Write output message
                    receivedData = new ReceivedDataType(1);
                    // The echo is stored as the output's current value, so ParseData makes the
                    // previous and current values equal and the write counts as done.
                    receivedData.value[0] = (float)modbusObject.channelLists[modbusObject.currentGroupIndex][0].CurrentValue; //Only digital output with no SetValue allowed
                    receivedData.isValid[0] = true;
                    return true;
                }
            }

            receivedData = null;
            return false;
        }

        /// <summary>
        /// Takes one complete reply out of the FIFO for the unit's framing and checks it: LRC for
        /// ASCII, CRC for RTU, and transaction and protocol ids for TCP. On success the message
        /// holds unit id, function and data without the framing.
        /// </summary>
        bool TryExcludeMessageFromPacket(out byte[] message)
        {
            UnitList.Protocols protocol = UnitList.GetProtocol(unit.protocol);
            int rcvCount = dataObject.dataBuffer.Count();

            if(protocol == UnitList.Protocols.ModbusAscii)
            {
                //Remove data untill start of message reached
                for(int i = 0; i < rcvCount; i++)
                {
                    // Bytes before the first ':' are dropped, so noise ahead of a frame is
                    // discarded.
                    if(dataObject.dataBuffer.showByte(0) != 0x3A)
                        dataObject.dataBuffer.ReadByte();
                }

                rcvCount = dataObject.dataBuffer.Count();

                if(rcvCount >= (1 + 2 + 2)) //Start + LRC + CR + LF
                {
                    // The frame is complete only when the buffer ends in CR LF or LF CR. Example:
                    // ":010302000AF0" plus CR LF is 15 bytes, so 10 hex characters, which is 5
                    // message bytes, are read.
                    if((dataObject.dataBuffer.showByte(rcvCount - 2) == 0x0D && (dataObject.dataBuffer.showByte(rcvCount - 1) == 0x0A)) //Test for End CR LF
                        || (dataObject.dataBuffer.showByte(rcvCount - 2) == 0x0A && (dataObject.dataBuffer.showByte(rcvCount - 1) == 0x0D))) //Test for End LF CR
                    {
                        dataObject.dataBuffer.ReadByte(); //Remove start byte

                        //Exclude ASCII part
                        string asciiPart = "";
                        // After the ':' is removed, rcvCount - 5 characters remain before the two
                        // LRC characters and the two line-end bytes.
                        for(int i = 0; i < (rcvCount - 5); i++) //Remove start bytes adn CRLF and LRC bytes
                        {
                            asciiPart += ((char)dataObject.dataBuffer.ReadByte()).ToString();
                        }

                        //Convert to bytes part of packet
                        message = new byte[asciiPart.Length / 2];
                        bool hexOk = true;
                        for(int i = 0; i < message.Length; i++)
                        {
                            // Any pair that is not valid hex fails the frame, even when the LRC
                            // matches.
                            if(!byte.TryParse(asciiPart.Substring(i * 2, 2), System.Globalization.NumberStyles.HexNumber, null, out message[i])) hexOk = false;
                        }

                        //Read LRC and convert to hex
                        string crcCalculatedString = CalculateLRC(message.ToList()).ToString("X2");

                        //Read CRC from packet
                        string crcInPacketString = "";

                        crcInPacketString += ((char)dataObject.dataBuffer.ReadByte()).ToString();
                        crcInPacketString += ((char)dataObject.dataBuffer.ReadByte()).ToString();

                        //Read End of message bytes
                        dataObject.dataBuffer.ReadByte();
                        dataObject.dataBuffer.ReadByte();

                        // The whole frame has been taken from the buffer at this point, so a frame
                        // that fails the check is discarded, not kept for a later try.
                        if(hexOk && crcInPacketString == crcCalculatedString) return true;
                    }
                }
            }
            else if(protocol == UnitList.Protocols.ModbusRtu)
            {
                // More than 5 bytes are needed before the byte count can be trusted. A reply of
                // length n is complete at 5 + n bytes, for example 9 bytes for 4 data bytes.
                if(rcvCount > (1 + 1 + 1 + 2)) //Unit + Function + Length + CRC 
                {
                    int length = dataObject.dataBuffer.showByte(2);

                    if(rcvCount >= 5 + length)
                    {
                        // Every buffered byte except the last two is taken as the message, and the
                        // last two as the CRC. The buffer therefore has to hold exactly one reply,
                        // which it does because the Modbus timer clears it before each request.
                        message = dataObject.dataBuffer.ReadBytes(rcvCount - 2);
                        byte[] crcBytes = new byte[2];
                        crcBytes[1] = (byte)dataObject.dataBuffer.ReadByte();
                        crcBytes[0] = (byte)dataObject.dataBuffer.ReadByte();

                        UInt16 crcInteger = BitConverter.ToUInt16(crcBytes, 0);
                        UInt16 crc = CalculateCRC(message.ToList());

                        if(crcInteger == crc) return true;
                    }
                }
            }
            else if(protocol == UnitList.Protocols.ModbusTCP)
            {
                // At least 9 bytes are needed: the 6-byte header plus unit, function and count.
                // The header's length field says how many bytes follow it.
                if(rcvCount >= 9) //IP Header
                {
                    int length = (dataObject.dataBuffer.showByte(4) << 8) + dataObject.dataBuffer.showByte(5);

                    if(rcvCount - 6 >= length) //Recieved full message
                    {
                        int transactionId = (dataObject.dataBuffer.showByte(0) << 8) + dataObject.dataBuffer.showByte(1);
                        int protocolOk = (dataObject.dataBuffer.showByte(2) << 8) + dataObject.dataBuffer.showByte(3);

                        dataObject.dataBuffer.ReadBytes(6);
                        message = dataObject.dataBuffer.ReadBytes(length);
                        // The frame is taken from the buffer in every case, but it is accepted
                        // only for the awaited transaction id and protocol id 0.
                        if(transactionId == modbusObject.transactionId && protocolOk == 0) return true;
                    }
                    else //Packet shorter than expected
                    {
                        System.Diagnostics.Debug.WriteLine("error");
                    }
                }
            }

            message = null;
            return false;
        }
        #endregion
        #region mCTU
        /// <summary>
        /// Polls an mCTU unit over HTTP on a background task: one successful poll marks the link
        /// connected, then it polls every 100 ms and parses each successful body. The catch covers
        /// only the synchronous setup, such as an empty ethPorts list; failures inside the started
        /// task do not reach it.
        /// </summary>
        private void mctuHttpClientConnect()
        {

            try
            {
                int port = unit.ethPorts[0];
                DataPortInfo.ConnectionName = unit.ethIP + ":" + port.ToString();
                DataPortInfo.ConnectionState = dictionary.Translate("Connecting") + ": " + unit.ethIP + "/" + port.ToString();
                DataPortInfo.InfoChanged();
                logMessage(this, dictionary.Translate("Connecting") + ": " + unit.ethIP + "/" + port.ToString());

                dataObject.httpClient = new System.Net.Http.HttpClient();
                dataObject.httpClient.Timeout = TimeSpan.FromMilliseconds(unit.timeout);
                string ipAndPort = String.Format("{0}:{1}", unit.ethIP, port);

                var cancellationTokenSource = new System.Threading.CancellationTokenSource();
                cancellationTokenSource.CancelAfter(dataObject.httpClient.Timeout);

                // Captured so the loop stops once Stop has incremented the generation.
                int generation = connectGeneration;
                System.Threading.Tasks.Task.Factory.StartNew(async () =>
                {
                    // Send the PUT request
                    var response = await mCTUParser.SendPutRequestAsync(dataObject.httpClient, ipAndPort);
                    // A missing response counts as failure the same as an error status. After a
                    // failure the task ends, and the watchdog restarts the link.
                    if(response?.IsSuccessStatusCode ?? false)
                    {
                        cancellationTokenSource.CancelAfter(dataObject.httpClient.Timeout);
                        // Handle the response
                        logMessage(this, "Connected");
                        Connected();
                        DataPortInfo.ConnectionState = dictionary.Translate("Connected");

                        DataPortInfo.InfoChanged();

                        while(dataPortState != DataPortStates.stopped && generation == connectGeneration)
                        {

                            await Task.Delay(100);
                            response = await mCTUParser.SendPutRequestAsync(dataObject.httpClient, ipAndPort);
                            if(response?.IsSuccessStatusCode ?? false)
                            {

                                dataObject.httpResponseContent = await response.Content.ReadAsStringAsync();

                                byte[] responseBody = await response.Content.ReadAsByteArrayAsync();
                                rawDataReceived(this, responseBody);
                                // The body is stored in dataObject before ParseData, which reads
                                // httpResponseContent and does not take an argument.
                                ParseData(null);
                            }

                        }
                    }
                    else
                    {
                        // On the first failed request the body is still passed on as raw data when
                        // there is one.
                        if((response != null))
                        {

                            byte[] responseBody = await response.Content.ReadAsByteArrayAsync();
                            rawDataReceived(this, responseBody);
                        }
                    }
                }, cancellationTokenSource.Token);
            }
            catch
            {
                // Only setup exceptions get here; SetTimeout still runs, so the watchdog retries.
                DataPortInfo.Status = Statuses.Error;
                DataPortInfo.ConnectionState = dictionary.Translate("CannotConnect");
                logMessage(this, "CannotConnect");
            }
            finally
            {
                SetTimeout();
            }

        }
        #endregion
        #region MPC

        /// <summary>
        /// Polls an MPC unit on a background task every 500 ms. The first reading must parse and
        /// name unit.MPCUnit to count as connected. Each later matching reading is stored, passed
        /// on as raw UTF-8 text and parsed.
        /// </summary>
        private void mpcHttpClientConnect()
        {
            try
            {
                int port = unit.ethPorts[0];
                DataPortInfo.ConnectionName = unit.ethIP + ":" + port.ToString();
                DataPortInfo.ConnectionState = dictionary.Translate("Connecting") + ": " + unit.ethIP + "/" + port.ToString();
                DataPortInfo.InfoChanged();
                logMessage(this, dictionary.Translate("Connecting") + ": " + unit.ethIP + "/" + port.ToString());

                MpcHttpClient mpcClient = new MpcHttpClient($"http://{unit.ethIP}:{port}/", TimeSpan.FromMilliseconds(unit.timeout));
                string ipAndPort = string.Format("{0}:{1}", unit.ethIP, port);

                var cancellationTokenSource = new System.Threading.CancellationTokenSource();
                cancellationTokenSource.CancelAfter(unit.timeout);

                int generation = connectGeneration;
                System.Threading.Tasks.Task.Factory.StartNew(async () =>
                {
                    // Get the readings for the first time to check if the unit is there
                    string response = await mpcClient.GetReadingsAsync(unit.MPCUnit, unit.MPCUnitIndex, true);
                    var readings = MpcHttpClient.ParseReadingsShort(response);
                    // A reply that does not parse or names another unit ends the task without
                    // Connected; the watchdog then restarts the link.
                    if(readings != null && readings.Unit == unit.MPCUnit)
                    {
                        cancellationTokenSource.CancelAfter(unit.timeout);
                        // Handle the response
                        logMessage(this, "Connected");
                        Connected();
                        DataPortInfo.ConnectionState = dictionary.Translate("Connected");
                        DataPortInfo.InfoChanged();

                        while(dataPortState != DataPortStates.stopped && generation == connectGeneration)
                        {
                            // Update UID if it changes 
                            if(readings != null && readings.Unit == unit.MPCUnit && !string.IsNullOrEmpty(readings.UnitUId) && readings.UnitUId != unit.uid)
                            {
                                // The UID check runs before each wait, so a UID changed in the
                                // latest reading is applied on the next pass.
                                unit.uid = readings.UnitUId;
                                unitUidChanged(this, unit.uid);
                            }

                            await Task.Delay(500);
                            response = await mpcClient.GetReadingsAsync(unit.MPCUnit, unit.MPCUnitIndex, true);
                            readings = MpcHttpClient.ParseReadingsShort(response);
                            if(readings != null && readings.Unit == unit.MPCUnit)
                            {
                                // Readings that fail to parse or name another unit are skipped
                                // without changing the stored readings.
                                dataObject.readings = readings;
                                rawDataReceived(this, System.Text.Encoding.UTF8.GetBytes(response));
                                ParseData(null);
                            }
                        }
                    }
                    else
                    {
                        if(response != null)
                        {
                            rawDataReceived(this, System.Text.Encoding.UTF8.GetBytes(response));
                        }
                    }
                }, cancellationTokenSource.Token);
            }
            catch
            {
                DataPortInfo.Status = Statuses.Error;
                DataPortInfo.ConnectionState = dictionary.Translate("CannotConnect");
                logMessage(this, "CannotConnect");
            }
            finally
            {
                SetTimeout();
            }
        }

        #endregion

        #region ABPLC
        /// <summary>
        /// Reads PLC tags on a background task every 500 ms. It creates a session, adds one tag per
        /// input, waits until no tag is pending, then reads all tags each pass and parses the
        /// values.
        /// </summary>
        private void ABPLCConnect()
        {
            try
            {
                DataPortInfo.ConnectionName = unit.ethIP + ":" + unit.PlcPath + "/" + unit.CpuType;
                DataPortInfo.ConnectionState = dictionary.Translate("Connecting") + ": " + unit.ethIP;
                DataPortInfo.InfoChanged();
                logMessage(this, dictionary.Translate("Connecting") + ": " + unit.ethIP);

                LibplctagWrapper.PlcTagWrapper wrapper = null;
                var cts = new System.Threading.CancellationTokenSource();
                // Cancels after unit.timeout unless a successful read extends it. A cancelled
                // delay throws and ends the loop, so the watchdog restarts the link.
                cts.CancelAfter(unit.timeout);

                int generation = connectGeneration;
                System.Threading.Tasks.Task.Factory.StartNew(async () =>
                {
                    bool connected = false;
                    int wrapperReadLoops = 0;
                    int errors = 0;

                    while(dataPortState != DataPortStates.stopped && generation == connectGeneration)
                    {
                        //Create session
                        if(wrapper == null)
                        {
                            //Start wrapper
                            wrapper = new LibplctagWrapper.PlcTagWrapper(unit.ethIP, unit.PlcPath, unit.CpuType, 150);
                            // The stage counter: 0 adds the tags, 1 waits while any tag is
                            // pending, and 2 or more reads the tags.
                            wrapperReadLoops = 0;
                        }

                        if(wrapperReadLoops == 0)
                        {
                            //Adding tags
                            foreach(ChannelListType ch in dataReaderChannelList.channelListInputs)
                            {
                                // Tags are added in input order, so tag i lines up with input
                                // channel i in the data array.
                                wrapper.AddTag(ch.ABPLCTag, ch.ABPLCDataType);
                            }

                            wrapperReadLoops++;
                        }
                        else if(wrapperReadLoops == 1)
                        {
                            //Checking status
                            bool allOk = true;
                            libplctag.NativeImport.STATUS_CODES status;
                            foreach(var tag in wrapper.PlcTags)
                            {
                                status = wrapper.GetStatus(tag);
                                if(status == libplctag.NativeImport.STATUS_CODES.PLCTAG_STATUS_PENDING)
                                {
                                    allOk = false;
                                }
                            }

                            // The stage advances only when no tag is still pending; otherwise the
                            // check repeats on the next pass.
                            if(allOk)
                            {
                                wrapperReadLoops++;
                            }
                        }
                        else
                        {
                            //Reading tags
                            bool successful = false;
                            bool error = false;
                            float value = 0;
                            // A slot stays null when its tag did not read or parse, and
                            // TryParseABPLC marks that input invalid.
                            var data = new float?[dataReaderChannelList.channelListInputs.Count];

                            var sb = new System.Text.StringBuilder();

                            for(int i = 0; i < wrapper.PlcTags.Count; i++)
                            {
                                var tag = wrapper.PlcTags[i];
                                var status = wrapper.GetStatus(tag);

                                if(status == libplctag.NativeImport.STATUS_CODES.PLCTAG_STATUS_OK) 
                                    status = wrapper.ReadTag(tag);

                                if(status == libplctag.NativeImport.STATUS_CODES.PLCTAG_STATUS_OK)
                                {
                                    if(wrapper.TryParseTag(tag, ref value))
                                    {
                                        // The link counts as connected on the first tag that reads
                                        // and parses, not when the session is created.
                                        if(!connected) //First successful read tag from PLC
                                        {
                                            connected = true;
                                            Connected();
                                            DataPortInfo.ConnectionState = dictionary.Translate("Connected");
                                            DataPortInfo.InfoChanged();
                                        }
                                        successful = true;

                                        data[i] = value;
                                    }
                                }
                                else
                                {
                                    error = true;
                                    errors++;
                                }

                                // The raw text joins the tags with ';', and a failing tag shows
                                // its status name. Example: "12.5;PLCTAG_ERR_TIMEOUT;3".
                                if(data[i].HasValue) sb.Append(data[i]);
                                else sb.Append(status.ToString());

                                if(i < wrapper.PlcTags.Count - 1) sb.Append(";");
                            }

                            if(successful)
                            { 
                                cts.CancelAfter(unit.timeout);
                                
                                byte[] responseBody = System.Text.Encoding.UTF8.GetBytes(sb.ToString());
                                rawDataReceived(this, responseBody);
                                ParseData(data);
                            }

                            // errors counts failed tag reads and is cleared only by a pass with no
                            // failures. Example: with 5 tags all failing, the limit of 10 is
                            // reached on the second pass.
                            if(error == false)
                                errors = 0;

                            // Clearing the wrapper and breaking ends the loop and the task;
                            // reconnecting is left to the watchdog.
                            if(errors >= 10)
                            {
                                System.Diagnostics.Debug.WriteLine("Restart wrapper");
                                wrapper = null;
                                errors = 0;
                                break;
                            }
                        }

                        await Task.Delay(TimeSpan.FromMilliseconds(500), cts.Token);
                    }
                }, cts.Token);
            }
            catch
            {
                DataPortInfo.Status = Statuses.Error;
                DataPortInfo.ConnectionState = dictionary.Translate("CannotConnect");
                logMessage(this, "CannotConnect");
            }
            finally
            {
                SetTimeout();
            }
        }

        /// <summary>
        /// Starts the tag read and a delay and returns after the first of them finishes. The status
        /// is written by the read task, so it is PLCTAG_ERR_TIMEOUT unless the read finished first.
        /// </summary>
        public static async Task<libplctag.NativeImport.STATUS_CODES> ReadTagWithTimeout(LibplctagWrapper.PlcTagWrapper wrapper, LibplctagWrapper.PlcTag plcTag, System.Threading.CancellationToken cancellationToken, TimeSpan timeout)
        {
            libplctag.NativeImport.STATUS_CODES status = libplctag.NativeImport.STATUS_CODES.PLCTAG_ERR_TIMEOUT;
            var cts = new System.Threading.CancellationTokenSource();
            if(cancellationToken.IsCancellationRequested)
                return status;

            var readTagTask = System.Threading.Tasks.Task.Factory.StartNew(() =>
            {
                
                status = wrapper.GetStatus(plcTag);
                if(status == libplctag.NativeImport.STATUS_CODES.PLCTAG_STATUS_OK)
                    status = wrapper.ReadTag(plcTag);
            }, cancellationToken);

            var timeoutTask = TaskDelay(timeout, cancellationToken);
            cts.Cancel(); //Cancel shorter task

            var completedTask = await Task.WhenAny(readTagTask, timeoutTask);

            return status;
        }

        /// <summary>
        /// Cancellation ends the delay quietly instead of throwing, so a cancelled token makes this
        /// task complete normally.
        /// </summary>
        public static async Task TaskDelay(TimeSpan delay, System.Threading.CancellationToken cancellationToken)
        {
            //This task is used to solve use false cancelation. Do not remove
            try
            {
                await Task.Delay(delay, cancellationToken);
            }
            catch(System.OperationCanceledException)
            {
            }
        }
        #endregion

        #region ASCII and WITS protocol parsing
        /// <summary>
        /// Moves bytes from the FIFO into asciiData until a line end, or all buffered bytes when
        /// the data timeout is on. It strips the timestamp and splits the rest by the unit's
        /// separator into the input channels by position. It gives true only when every input got a
        /// field.
        /// </summary>
        bool TryParseAscii(out ReceivedDataType receivedData)
        {
            int rcvCount = dataObject.dataBuffer.Count();

            for(int i = 0; i < rcvCount; i++)
            {
                byte b = dataObject.dataBuffer.ReadByte();
                dataObject.asciiData += ((char)b).ToString();

                //asciiData encoding NewLine LF: 0x0A and CR: 0x0D

                if(dataObject.asciiData.Length > 2)
                {
                    // Line ends are looked for only after at least 3 characters, and bytes after
                    // the line end stay buffered for the next call.
                    if(unit.dataTimeout == -1) //Data timeout disabled - detect data end by line end chars
                    {
                        if(dataObject.asciiData[dataObject.asciiData.Length - 2] == '\r' && dataObject.asciiData[dataObject.asciiData.Length - 1] == '\n')
                        {
                            // Logged only when more bytes follow the line end in the same buffer.
                            if(i < rcvCount - 1) logMessage(this, "Detected CRLF at " + (dataObject.asciiData.Length - 1) + "/" + rcvCount);
                            break;
                        }
                        else if(dataObject.asciiData[dataObject.asciiData.Length - 2] == '\n' && dataObject.asciiData[dataObject.asciiData.Length - 1] == '\r')
                        {
                            if(i < rcvCount - 1) logMessage(this, "Detected LFCR at " + (dataObject.asciiData.Length - 1) + "/" + rcvCount); //works for GPR
                            break;
                        }
                    }
                }
            }

            string ascii = dataObject.asciiData;
            bool analiseError = true;

            string receivedMsg = "";
            DateTime receevedDatetime;
            // The timestamp is cut off using unit.timeFormat. When that fails, no values are read
            // and the text is dropped.
            if(DateTimeFunction.ExcludeDatetime(dataObject.asciiData, unit.timeFormat, out receevedDatetime, out receivedMsg, false))
            {
                char[] separator = ComConvert.GetSeparator(unit.separatorString).ToArray();
                string[] receivedValues = receivedMsg.Split(separator);
                // A trailing empty field is not counted. Example: "1.5;2;3;" with a line end
                // splits into 4 parts, and the last is blank, so 3 values are counted.
                int rcvCountUpdated = receivedValues.Length;
                if(rcvCountUpdated > 1)
                {
                    if(string.IsNullOrWhiteSpace(receivedValues[receivedValues.Length - 1]))
                        rcvCountUpdated = receivedValues.Length - 1;
                }

                receivedData = new ReceivedDataType(rcvCountUpdated);
                
                bool standard = false;
                // Fields are read only when at least one input is Standard; otherwise the packet
                // is logged as failed.
                for(int i = 0; i < dataReaderChannelList.channelListInputs.Count; i++)
                {
                    if(dataReaderChannelList.channelListInputs[i].channelType == ChannelListType.TypeOfChannel.Standard)
                        standard = true;
                }

                if(standard)
                {
                    if(rcvCountUpdated >= dataReaderChannelList.channelListInputs.Count)
                    {
                        //Inputs
                        for(int i = 0; i < dataReaderChannelList.channelListInputs.Count; i++)
                        {
                            if(dataReaderChannelList.channelListInputs[i].channelType != ChannelListType.TypeOfChannel.ToSkip)
                            {
                                float val;
                                // A field that does not convert is stored as 0 and marked invalid;
                                // the rest of the packet is still used.
                                if(ConvertValue(receivedValues[i], out val))
                                {
                                    receivedData.value[i] = (float)val;
                                }
                                else
                                {
                                    receivedData.value[i] = 0;
                                    receivedData.isValid[i] = false;
                                    string msg = dictionary.ExcludeTranslation(dataReaderChannelList.channelListInputs[i].nameUser, dataReaderChannelList.channelListInputs[i].name) + ". " + dictionary.Translate("Invalid data") + ": " + "'" + receivedValues[i] + "'";
                                    logMessage(this, msg);
                                    DataPortInfo.ConnectionState = msg;
                                }
                            }
                            else
                            {
                                // A skipped channel still uses up its field, so the positions of
                                // later channels do not move.
                                receivedData.value[i] = 0; //Channel is skipped by user
                            }
                        }
                    }
                    else
                    {
                        // Fewer fields than inputs makes the whole packet fail; no channel is
                        // updated.
                        analiseError = false;
                        logMessage(this, dictionary.Translate("DataTooShort!") + " " + receivedData.Length + "/" + dataReaderChannelList.channelListInputs.Count);
                    }
                }
                else analiseError = false;

                DataPortInfo.IncomingData = rcvCountUpdated.ToString();

                if(!analiseError) // Data analysis failed
                {
                    ascii = dataObject.asciiData;
                    ascii = ascii.Replace("\r\n", "<CR LF>");
                    ascii = ascii.Replace("\n\r", "<LF CR>");
                    ascii = ascii.Replace("\r", "<CR>");
                    logMessage(this, ascii);
                }

                // asciiData is cleared after every attempt, good or bad, so the next packet starts
                // empty.
                dataObject.asciiData = "";

                if(analiseError)
                {
                    if(receivedData.Length >= dataReaderChannelList.channelListInputs.Count)
                        return true;
                }
            }

            dataObject.asciiData = "";
            receivedData = null;

            return false;
        }

        /// <summary>
        /// Moves bytes into asciiData until a "&amp;&amp;" start and a later "!!" end are seen.
        /// Each line in between is split into a 4-digit code and a value, and the value goes to the
        /// WITS input with that code. It gives true when at least one line was found.
        /// </summary>
        bool TryParseWITS(out ReceivedDataType receivedData)
        {
            int rcvCount = dataObject.dataBuffer.Count();
            bool startValid = false;
            bool endValid = false;

            for(int i = 0; i < rcvCount; i++)
            {
                byte b = dataObject.dataBuffer.ReadByte();
                dataObject.asciiData += ((char)b).ToString();

                if(!startValid)
                {
                    if(dataObject.asciiData.Length >= 2)
                    {
                        // Text before "&&" stays in asciiData and is ignored by the line split
                        // below.
                        if(dataObject.asciiData[dataObject.asciiData.Length - 2] == '&' && dataObject.asciiData[dataObject.asciiData.Length - 1] == '&')
                        {
                            startValid = true;
                        }
                    }
                }
                else
                {
                    if(dataObject.asciiData.EndsWith("!!"))
                        endValid = true;
                }

                if(startValid & endValid)
                {
                    // The shortest packet accepted is 11 characters; a shorter one is logged and
                    // not parsed.
                    if(dataObject.asciiData.Length < 11)
                        logMessage(this, "Packet too short!");
                    break;
                }
            }

            string ascii = "&&" + dataObject.asciiData;
            bool analiseError = true;

            if(dataObject.asciiData.Length >= 11 && startValid && endValid) //"&&ID0001!!\r\n" << minimum packet
            {
                List<string> messageList = new List<string>();

                char b = ' ';
                char currentChar = ' ';
                string thisMsg = "";
                bool startExists = false;
                bool endExists = false;

                for(int i = 0; i < dataObject.asciiData.Length; i++)
                {
                    currentChar = dataObject.asciiData[i];

                    if(currentChar == '&' && b == '&') startExists = true;
                    if(currentChar == '!' && b == '!') endExists = true;

                    if(startExists && !endExists)
                    {
                        if(currentChar != '&' && currentChar != '!' && currentChar != '\r' && currentChar != '\n') thisMsg += currentChar.ToString();

                        //Check if have TAIL
                        if(currentChar == '\r' && b != '\n' || (currentChar == '\n' && b != '\r'))
                        {
                            // A CR not after an LF, or an LF not after a CR, ends one line.
                            // Example: "&&\r\n0108123.4\r\n01095.5\r\n!!" gives the lines
                            // "0108123.4" and "01095.5".
                            if(!string.IsNullOrWhiteSpace(thisMsg)) messageList.Add(thisMsg);
                            thisMsg = "";
                        }
                    }

                    b = currentChar;
                }

                // Every input starts invalid, so inputs without a line in this packet are not
                // updated.
                receivedData = new ReceivedDataType(dataReaderChannelList.channelListInputs.Count);
                for(int i = 0; i < receivedData.isValid.Length; i++) receivedData.isValid[i] = false;

                int rcvCountUpdated = 0;
                //Parse data values
                if(messageList.Count > 0)
                {
                    for(int i = 0; i < messageList.Count; i++)
                    {
                        bool error = true;
                        
                        //Parse data here
                        if(messageList[i].Length > 4)
                        {
                            // The first 4 characters are the code and the rest is the value.
                            // Example: "0108123.4" is code 108 with value "123.4". Lines of 4
                            // characters or fewer are skipped.
                            string witsCode = messageList[i].Remove(4);
                            string dataValue = messageList[i].Remove(0, 4);

                            int code = -1;
                            double val = 0;
                            string errMsg = "";
                            if(int.TryParse(witsCode, out code))
                            {
                                int index = dataReaderChannelList.channelListInputs.FindIndex(x => x.channelType == ChannelListType.TypeOfChannel.WITS && x.WITSCode == code);
                                if(index != -1)
                                {
                                    //Add Optional «Decimal point»
                                    if(dataValue.Length > 0)
                                    {
                                        // A single trailing decimal point is removed, so "123." is
                                        // read as 123.
                                        if(dataValue.EndsWith("."))
                                        {
                                            dataValue = dataValue.Remove(dataValue.Length - 1);
                                        }
                                    }

                                    if(ConvertDouble.TryConvertToDouble(dataValue, out val))
                                    {
                                        receivedData.value[index] = (float)val;
                                        receivedData.isValid[index] = true;
                                        error = false;
                                        rcvCountUpdated++;
                                    }
                                    else
                                    {
                                        receivedData.isValid[index] = false;
                                        errMsg = dictionary.ExcludeTranslation(dataReaderChannelList.channelListInputs[index].nameUser, dataReaderChannelList.channelListInputs[index].name) + ". " + dictionary.Translate("Invalid data") + ": " + "'" + messageList[i] + "'";
                                    }
                                }
                                else
                                    error = false; //Does not exists in SU logger
                            }

                            // A line whose code is not numeric or whose value does not convert is
                            // logged and shown. A numeric code with no matching channel is
                            // ignored.
                            if(error)
                            {
                                errMsg = dictionary.Translate("Invalid data") + ": " + "'" + messageList[i] + "'";
                                logMessage(this, errMsg);
                                DataPortInfo.ConnectionState = errMsg;
                            }
                        }
                    }
                }
                else analiseError = false;

                DataPortInfo.IncomingData = rcvCountUpdated.ToString();
                
                if(!analiseError) // Data analysis failed
                {
                    ascii = dataObject.asciiData.Replace("\r\n", "<CR LF>");
                    ascii = ascii.Replace("\n\r", "<LF CR>");
                    logMessage(this, ascii);
                }

                dataObject.asciiData = "";

                if(analiseError) return true;
            }

            dataObject.asciiData = "";
            receivedData = null;

            return false;
        }
        #endregion

        //Parse mCTU importer data
        bool TryParseMCTU(mCTUParser.Data data, out ReceivedDataType receivedData)
        {
            // Every input starts invalid, and each is filled from the sensor whose identifier
            // equals the channel's MCTUChannel. The result is true when at least one sensor
            // matched.
            receivedData = new ReceivedDataType(dataReaderChannelList.channelListInputs.Count);
            for(int i = 0; i < receivedData.isValid.Length; i++)
                receivedData.isValid[i] = false;

            bool error = false;
            int rcvCountUpdated = 0;
            //Parse data values
            for(int i = 0; i < dataReaderChannelList.channelListInputs.Count; i++)
            {
                int index = data.sensors.FindIndex(x => x.sensorIdentifier == dataReaderChannelList.channelListInputs[i].MCTUChannel);

                if(index != -1)
                {
                    receivedData.value[i] = (float)data.sensors[index].value;
                    receivedData.isValid[i] = true;
                    error = true;
                    rcvCountUpdated++;
                }
            }
            DataPortInfo.IncomingData = rcvCountUpdated.ToString();
            return error;
        }

        /// <summary>
        /// Same as the mCTU parse, but samples are matched by Id against the channel name.
        /// </summary>
        bool TryParseMpc(MpcHttpClient.ReadingsShort data, out ReceivedDataType receivedData)
        {
            receivedData = new ReceivedDataType(dataReaderChannelList.channelListInputs.Count);
            for(int i = 0; i < receivedData.isValid.Length; i++)
                receivedData.isValid[i] = false;

            bool error = false;
            int rcvCountUpdated = 0;
            //Parse data values
            for(int i = 0; i < dataReaderChannelList.channelListInputs.Count; i++)
            {
                int index = data.Samples.FindIndex(x => x.Id == dataReaderChannelList.channelListInputs[i].name);

                if(index != -1)
                {
                    receivedData.value[i] = (float)data.Samples[index].Value;
                    receivedData.isValid[i] = true;
                    error = true;
                    rcvCountUpdated++;
                }
            }
            DataPortInfo.IncomingData = rcvCountUpdated.ToString();
            return error;
        }

        /// <summary>
        /// The array comes from the PLC loop in input order; a null entry leaves that channel
        /// invalid. The result is true when any value is present.
        /// </summary>
        bool TryParseABPLC(float?[] data, out ReceivedDataType receivedData)
        {
            receivedData = new ReceivedDataType(data.Length);
            for(int i = 0; i < receivedData.isValid.Length; i++)
                receivedData.isValid[i] = false;

            bool error = false;
            int rcvCountUpdated = 0;
            //Parse data values
            for(int i = 0; i < data.Length; i++)
            {
                if(data[i] != null)
                {

                    receivedData.isValid[i] = true;
                    receivedData.value[i] = (float)data[i];
                    error = true;
                    rcvCountUpdated++;

                }
            }
            DataPortInfo.IncomingData = rcvCountUpdated.ToString();
            return error;
        }



        /// <summary>
        /// Accepts inf, +inf and -inf in any case, and reads the rest with en-GB number rules. When
        /// the whole text fails, the part before the first space is tried. Example: "12.5 kg" gives
        /// 12.5.
        /// </summary>
        public bool ConvertValue(string value, out float val)
        {
            if(value.ToLower() == "inf" || value.ToLower() == "+inf")
            {
                val = float.PositiveInfinity;
                return true;
            }

            if(value.ToLower() == "-inf")
            {
                val = float.NegativeInfinity;
                return true;
            }

            // A comma is taken as the decimal mark and all spaces are removed. Example: "1,5"
            // becomes "1.5" and gives 1.5.
            if(value.Contains(",")) value = value.Replace(",", ".").Replace(" ", "");
            System.Globalization.NumberStyles style =
               System.Globalization.NumberStyles.AllowLeadingWhite |
               System.Globalization.NumberStyles.AllowTrailingWhite |
               System.Globalization.NumberStyles.AllowLeadingSign |
               System.Globalization.NumberStyles.AllowTrailingSign |
               System.Globalization.NumberStyles.AllowDecimalPoint |
               System.Globalization.NumberStyles.AllowThousands |
               System.Globalization.NumberStyles.AllowExponent;

            System.Globalization.CultureInfo culture = System.Globalization.CultureInfo.CreateSpecificCulture("en-GB");
            float temp = 0;
            if(float.TryParse(value, style, culture, out temp))
            {
                val = temp;
                return true;
            }
            else
            {
                //Remove ' ' and other symbols after number
                value = value.TrimStart(); //Remove heding spaces
                int index = value.IndexOf(" ");
                if(index != -1)
                {
                    value = value.Substring(0, index);
                    if(float.TryParse(value, style, culture, out temp))
                    {
                        val = temp;
                        return true;
                    }
                }

                val = 0;
                return false;
            }
        }

        #region Outputs
        /// <summary>
        /// Maps the active state to the wire value: a NormalOpen output is 1 when on, and the other
        /// state is 0 when on.
        /// </summary>
        static int GetOutputValue(bool isOn, ChannelListType outputChannel)
        {
            if(outputChannel.OutputState == ChannelListType.OutputStates.NormalOpen)
                return isOn ? 1 : 0;
            else
                return isOn ? 0 : 1;
        }

        /// <summary>
        /// Only outputs whose source unit is this unit are evaluated, against this port's full
        /// channel list.
        /// </summary>
        void SetOutputs()
        {
            for(int i = 0; i < dataReaderChannelList.channelListOutputs.Count; i++)
            {
                ChannelListType outputChannel = dataReaderChannelList.channelListOutputs[i];
                if(outputChannel.OutputSrcUnit == unit.id)
                {
                    if(!string.IsNullOrEmpty(outputChannel.OutputSrcUnit) && !string.IsNullOrEmpty(outputChannel.OutputSrcChannel))
                    {
                        SetOutput(outputChannel, this.dataReaderChannelList.channelListAll);
                    }
                }
            }
        }

        /// <summary>
        /// Static so the same rule can run against any channel list. An active latch freezes the
        /// output. A missing source channel leaves CurrentValue unchanged. The result is written to
        /// CurrentValue, which the Modbus timer then sends when it differs from the previous value.
        /// </summary>
        public static void SetOutput(ChannelListType outputChannel, List<ChannelListType> channels)
        {
            if(outputChannel.LatchEnabled && outputChannel.LatchActive) return;

            int indexSrc1 = channels.FindIndex(x => x.name == outputChannel.OutputSrcChannel);
            if(indexSrc1 == -1) return;

            int indexSrc2 = -1;
            int indexSrc3 = -1;

            bool isActive = IsActive(channels[indexSrc1].OutValue, outputChannel.WorkMode, outputChannel.OutputMinThreshold, outputChannel.OutputMaxThreshold);
            bool isActive2 = false;
            bool isActive3 = false;
            bool finalActive = false;

            // With both operators set, sources 2 and 3 are combined first with Operator2, and that
            // result is combined with source 1 using Operator. Example: 1 AND (2 OR 3).
            if(outputChannel.Operator > 0 && outputChannel.Operator2 > 0)
            {
                indexSrc2 = channels.FindIndex(x => x.name == outputChannel.OutputSrcChannel2);
                indexSrc3 = channels.FindIndex(x => x.name == outputChannel.OutputSrcChannel3);
                if(indexSrc2 == -1 || indexSrc3 == -1) return;

                isActive2 = IsActive(channels[indexSrc2].OutValue, outputChannel.WorkMode2, outputChannel.OutputMinThreshold2, outputChannel.OutputMaxThreshold2);
                isActive3 = IsActive(channels[indexSrc3].OutValue, outputChannel.WorkMode3, outputChannel.OutputMinThreshold3, outputChannel.OutputMaxThreshold3);

                bool isBetweenCh2And3 = Result(outputChannel.Operator2, isActive2, isActive3);
                finalActive = Result(outputChannel.Operator, isActive, isBetweenCh2And3);
            }
            else if(outputChannel.Operator > 0)
            {
                indexSrc2 = channels.FindIndex(x => x.name == outputChannel.OutputSrcChannel2);
                if(indexSrc2 == -1) return;

                isActive2 = IsActive(channels[indexSrc2].OutValue, outputChannel.WorkMode2, outputChannel.OutputMinThreshold2, outputChannel.OutputMaxThreshold2);

                finalActive = Result(outputChannel.Operator, isActive, isActive2);
            }
            else
            {
                finalActive = isActive;
            }

            // The latch is set only on an active result, so once triggered the output stays active
            // until ResetLatch.
            if(outputChannel.LatchEnabled & finalActive)
                outputChannel.LatchActive = true;

            outputChannel.CurrentValue = GetOutputValue(finalActive, outputChannel);
        }

        /// <summary>
        /// Operator 1 is AND and 2 is OR; any other value gives false.
        /// </summary>
        static bool Result(int conditionOperator, bool isActive1, bool isActive2)
        {
            if(conditionOperator == 1) //AND
            {
                if((isActive1) && (isActive2))
                    return true;
            }
            else if(conditionOperator == 2) //OR
            {
                if((isActive1) || (isActive2))
                    return true;
            }

            return false;
        }

        /// <summary>
        /// GreaterThan uses only min, SmallerThan only max, and Window both, with strict limits.
        /// Example: min 10 and max 20 make 15 active, while 10 and 20 are not. Any other mode is
        /// inactive.
        /// </summary>
        public static bool IsActive(double value, ChannelListType.OutputWorkModes workMode, double min, double max)
        {
            if(workMode == ChannelListType.OutputWorkModes.GreaterThan) //GreaterThan
            {
                if(value > min) return true;
            }
            else if(workMode == ChannelListType.OutputWorkModes.SmallerThan) //SmallerThan
            {
                if(value < max) return true;
            }
            else if(workMode == ChannelListType.OutputWorkModes.Window) //Window
            {
                if((value > min) && (value < max))
                    return true;
            }

            return false;
        }
        #endregion

        /// <summary>
        /// Runs the protocol parser on the buffered bytes or on dataToParse and stores the result
        /// into the channels. A channel that fails for longer than unit.timeout is set to zero. The
        /// return is true when the parse succeeded; it is false for a short non-Modbus result.
        /// Modbus values are calculated later at cycle end; other protocols are calculated here.
        /// </summary>
        private bool ParseData(object dataToParse)
        {
            bool ds = false;
            int rcvCount = dataObject.dataBuffer.Count();

            // For protocols that read the byte FIFO, an empty buffer returns at once.
            if(protocol != UnitList.Protocols.Goes && protocol != UnitList.Protocols.HTTP_mCTU && protocol != UnitList.Protocols.ABPLC && protocol != UnitList.Protocols.MPC)
            {
                if(rcvCount == 0) return false;
                if(connection == UnitList.Connections.ETH)
                {
                    byte[] rcvd = new byte[rcvCount];
                    // On ETH the buffered bytes are peeked, not taken, so rawDataReceived gets a
                    // copy while the parser still sees them.
                    for(int i = 0; i < rcvCount; i++) rcvd[i] = dataObject.dataBuffer.showByte(i);
                    rawDataReceived(this, rcvd);
                }
            }

            bool error = false;
            ReceivedDataType receivedData = null;

            // Holding the dataObject lock keeps the socket and serial readers from adding bytes to
            // the buffer during parsing.
            lock(dataObject)
            {
                if(IsModbusProtocol)
                {
                    error = TryParseModbus(out receivedData);
                }
                else
                {
                    if(protocol == UnitList.Protocols.Goes)
                    {
                        error = TryParseGoesData(dataToParse, out receivedData);
                    }
                    else if(protocol == UnitList.Protocols.Ascii)
                    {
                        //Check if have Line End
                        byte b = 0;
                        int buffCount = dataObject.dataBuffer.Count();
                        if(buffCount >= 2)
                        {
                            bool lineEndFound = false;

                            if(unit.dataTimeout == -1) //Data timeout disabled - detect data end by line end chars
                            {
                                for(int i = 0; i < buffCount; i++)
                                {
                                    byte receivedByte = dataObject.dataBuffer.showByte(i);
                                    // A CR alone, or a CR followed by LF, counts as a line end
                                    // here; with the data timeout on, only the countdown decides.
                                    if(receivedByte == '\r')
                                    {
                                        lineEndFound = true;
                                        break;
                                    } 
                                    else if(receivedByte == '\n' && b == '\r')
                                    {
                                        lineEndFound = true;
                                        break;
                                    }

                                    b = receivedByte;
                                }
                            }
                            else
                            {
                                // With the data timeout on, parsing waits until the gap since the
                                // last bytes has passed.
                                if(dataTimeout <= 0) lineEndFound = true; //Timeout passed. Data end detected
                            }

                            if(lineEndFound)
                            {
                                // The first packet on a COM link is dropped along with the whole
                                // buffer.
                                if(isFirstPacket && connection == UnitList.Connections.COM)
                                {
                                    isFirstPacket = false;
                                    dataObject.dataBuffer.Clear();
                                }
                                else
                                {
                                    error = TryParseAscii(out receivedData);
                                    if(error)
                                    {
                                        // Bytes left after one packet cause one more ParseData
                                        // call after the calculation, so a burst of packets is
                                        // worked through in a single call chain.
                                        if(dataObject.dataBuffer.Count() > 0) ds = true;
                                    }
                                }
                            }
                        }
                    }
                    else if(protocol == UnitList.Protocols.WITS)
                    {
                        byte b = 0;
                        int buffCount = dataObject.dataBuffer.Count();
                        if(buffCount >= 4)
                        {
                            bool lineEndFound = false;
                            for(int i = 0; i < buffCount; i++)
                            {
                                byte receivedByte = dataObject.dataBuffer.showByte(i);
                                // A WITS packet is complete only once "!!" is in the buffer, and
                                // at least 4 bytes are needed before looking.
                                if(receivedByte == '!' && b == '!') //Wait for two '!' bytes to receive full packet
                                {
                                    lineEndFound = true;
                                    break;
                                }
                                b = receivedByte;
                            }

                            if(lineEndFound)
                            {
                                if(isFirstPacket && connection == UnitList.Connections.COM)
                                {
                                    isFirstPacket = false;
                                    dataObject.dataBuffer.Clear();
                                }
                                else
                                {
                                    error = TryParseWITS(out receivedData);
                                    if(error)
                                    {
                                        if(dataObject.dataBuffer.Count() > 0) ds = true;
                                    }
                                }
                            }
                        }
                    }
                    else if(protocol == UnitList.Protocols.HTTP_mCTU)
                    {
                        mCTUParser.Data mctuData = mCTUParser.ParseJson(dataObject.httpResponseContent);

                        if(mctuData != null)
                        {
                            error = TryParseMCTU(mctuData, out receivedData);
                        }
                    }
                    else if(protocol == UnitList.Protocols.ABPLC)
                    {
                        // The PLC loop passes its values array here as dataToParse; null means
                        // nothing to parse.
                        if(dataToParse != null)
                        {
                            float?[] data = (float?[])dataToParse;
                            error = TryParseABPLC(data, out receivedData);
                        }
                    }
                    else if(protocol == UnitList.Protocols.MPC)
                    {
                        error = TryParseMpc(dataObject.readings, out receivedData);
                    }
                }
            }

            if(error)
            {
                DateTime dateTime = DateTime.Now;

                #region Modbus
                if(IsModbusProtocol)
                {
                    // Values match the current group by index, because the reply was decoded
                    // against that same group.
                    for(int i = 0; i < receivedData.Length; i++)
                    {
                        bool wasNaNorInfinity;
                        float val;
                        wasNaNorInfinity = ReplaceNaNAndInfinity(modbusObject.channelLists[modbusObject.currentGroupIndex][i], receivedData.value[i], out val);

                        if(receivedData.isValid[i] == false || wasNaNorInfinity)
                        {
                            modbusObject.channelLists[modbusObject.currentGroupIndex][i].IsValidValue = false;

                            // A failing channel keeps its last value until unit.timeout has passed
                            // since its previous timestamp, then drops to 0. Example: with a
                            // timeout of 3000 a channel that fails for 2 s still shows its last
                            // value.
                            if((dateTime - modbusObject.channelLists[modbusObject.currentGroupIndex][i].PreviousValueDateTime).TotalMilliseconds > unit.timeout)
                            {
                                modbusObject.channelLists[modbusObject.currentGroupIndex][i].PreviusValue = 0;
                                modbusObject.channelLists[modbusObject.currentGroupIndex][i].PreviousValueDateTime = dateTime;
                                modbusObject.channelLists[modbusObject.currentGroupIndex][i].CurrentValue = 0;
                                modbusObject.channelLists[modbusObject.currentGroupIndex][i].CurrentValueDateTime = dateTime;
                                modbusObject.channelLists[modbusObject.currentGroupIndex][i].NewDataReceived = false;
                                modbusObject.channelLists[modbusObject.currentGroupIndex][i].OutValueNotFiltered = 0;                               
                                modbusObject.channelLists[modbusObject.currentGroupIndex][i].OutValue = 0;

                                string msg = dictionary.ExcludeTranslation(modbusObject.channelLists[modbusObject.currentGroupIndex][i].nameUser, modbusObject.channelLists[modbusObject.currentGroupIndex][i].name) + ". " + dictionary.Translate("Timeout");
                                logMessage(this, msg);
                                DataPortInfo.ConnectionState = msg;
                            }
                        }
                        else
                        {
                            // The current value becomes the previous value before the new one is
                            // stored, so a counter sees the change between the last two replies.
                            modbusObject.channelLists[modbusObject.currentGroupIndex][i].PreviusValue = modbusObject.channelLists[modbusObject.currentGroupIndex][i].CurrentValue;
                            modbusObject.channelLists[modbusObject.currentGroupIndex][i].PreviousValueDateTime = modbusObject.channelLists[modbusObject.currentGroupIndex][i].CurrentValueDateTime;
                            modbusObject.channelLists[modbusObject.currentGroupIndex][i].CurrentValue = val;
                            modbusObject.channelLists[modbusObject.currentGroupIndex][i].CurrentValueDateTime = dateTime;
                            modbusObject.channelLists[modbusObject.currentGroupIndex][i].NewDataReceived = true;

                            // An output's OutValue is set to the confirmed value, and
                            // CalculateChannelValue checks later that they match.
                            if(modbusObject.channelLists[modbusObject.currentGroupIndex][i].channelType == ChannelListType.TypeOfChannel.ModbusOutput)
                                modbusObject.channelLists[modbusObject.currentGroupIndex][i].OutValue = modbusObject.channelLists[modbusObject.currentGroupIndex][i].CurrentValue;
                            modbusObject.channelLists[modbusObject.currentGroupIndex][i].IsValidValue = true;
                        }
                    }

                    //Updating only needed virtual channels
                    if(modbusObject.currentGroupIndex == 0)
                    {
                        // Virtual channel timestamps move once per Modbus cycle, when the first
                        // group answers.
                        for(int i = 0; i < dataReaderChannelList.channelListVirtualChannels.Count; i++)
                        {
                            dataReaderChannelList.channelListVirtualChannels[i].PreviousValueDateTime = dataReaderChannelList.channelListVirtualChannels[i].CurrentValueDateTime;
                            dataReaderChannelList.channelListVirtualChannels[i].CurrentValueDateTime = dateTime;
                        }
                    }
                }
                #endregion
                #region Common
                else
                {
                    // Values go to the inputs by position. A result shorter than the inputs
                    // updates nothing and turns the return into false.
                    if(receivedData.Length >= dataReaderChannelList.channelListInputs.Count)
                    {
                        for(int i = 0; i < dataReaderChannelList.channelListInputs.Count; i++)
                        {
                            bool wasNaNorInfinity;
                            float val;
                            wasNaNorInfinity = ReplaceNaNAndInfinity(dataReaderChannelList.channelListInputs[i], receivedData.value[i], out val);

                            if(receivedData.isValid[i] == false || wasNaNorInfinity)
                            {
                                dataReaderChannelList.channelListInputs[i].IsValidValue = false;

                                if((dateTime - dataReaderChannelList.channelListInputs[i].PreviousValueDateTime).TotalMilliseconds > unit.timeout)
                                {
                                    dataReaderChannelList.channelListInputs[i].PreviusValue = 0;
                                    dataReaderChannelList.channelListInputs[i].PreviousValueDateTime = dateTime;
                                    dataReaderChannelList.channelListInputs[i].CurrentValue = 0;
                                    dataReaderChannelList.channelListInputs[i].CurrentValueDateTime = dateTime;
                                    dataReaderChannelList.channelListInputs[i].NewDataReceived = false;
                                    dataReaderChannelList.channelListInputs[i].OutValueNotFiltered = 0;
                                    dataReaderChannelList.channelListInputs[i].OutValue = 0;

                                    string msg = dictionary.ExcludeTranslation(dataReaderChannelList.channelListInputs[i].nameUser, dataReaderChannelList.channelListInputs[i].name) + ". " + dictionary.Translate("Timeout");
                                    logMessage(this, msg);
                                    DataPortInfo.ConnectionState = msg;
                                }
                            }
                            else
                            {
                                dataReaderChannelList.channelListInputs[i].PreviusValue = dataReaderChannelList.channelListInputs[i].CurrentValue;
                                dataReaderChannelList.channelListInputs[i].PreviousValueDateTime = dataReaderChannelList.channelListInputs[i].CurrentValueDateTime;
                                dataReaderChannelList.channelListInputs[i].CurrentValue = val;
                                dataReaderChannelList.channelListInputs[i].CurrentValueDateTime = dateTime;
                                dataReaderChannelList.channelListInputs[i].NewDataReceived = true;
                                dataReaderChannelList.channelListInputs[i].IsValidValue = true;
                            }                          
                        }
                    }
                    else
                    {
                        error = false;
                    }

                    // Virtual channels get a new timestamp on each packet, even one too short to
                    // update the inputs.
                    for(int i = 0; i < dataReaderChannelList.channelListVirtualChannels.Count; i++)
                    {
                        dataReaderChannelList.channelListVirtualChannels[i].PreviousValueDateTime = dataReaderChannelList.channelListVirtualChannels[i].CurrentValueDateTime;
                        dataReaderChannelList.channelListVirtualChannels[i].CurrentValueDateTime = dateTime;
                    }

                    // Also runs after a short packet, so outputs and the published array are still
                    // refreshed from the values already held.
                    CalculateAllChannels();

                    //Parse again untill all packets will parsed
                    if(ds) ParseData(null);
                }
                #endregion
            }

            // The display is refreshed after every call, whether the parse worked or not.
            DataPortInfo.InfoChanged();
            return error;
        }

        /// <summary>
        /// NaN and infinity are logged, shown and replaced with 0. The true result makes the caller
        /// treat the channel as failed for this packet.
        /// </summary>
        bool ReplaceNaNAndInfinity(ChannelListType channel, float inValue, out float outValue)
        {
            if(double.IsNaN(inValue) || double.IsInfinity(inValue))
            {
                string msg = "";
                if(double.IsNaN(inValue)) msg = dictionary.ExcludeTranslation(channel.nameUser, channel.name) + ". Received NaN'" + inValue + " skipping value";
                else if(double.IsInfinity(inValue)) msg = dictionary.ExcludeTranslation(channel.nameUser, channel.name) + ". Received Infinity'" + inValue + " skipping value";

                logMessage(this, msg);
                DataPortInfo.ConnectionState = msg;
                outValue = 0;
                return true;
            }
            else
            {
                outValue = inValue;
                return false;
            }
        }

        /// <summary>
        /// Computes every channel, copies the DAS values into outputData, sets the status from the
        /// number of valid channels and drives the outputs. When channelListAll is null, after
        /// Stop, it does nothing.
        /// </summary>
        void CalculateAllChannels()
        {
            if(dataReaderChannelList == null) return;
            if(dataReaderChannelList.channelListAll == null) return;

            string errorMsgAll = "";
            string errorMsg = "";

            //1 - Calculate all non-total channels
            for(int i = 0; i < dataReaderChannelList.channelListAll.Count; i++)
            {
                // Non-total channels come first so the totals in the second pass use this round's
                // source values.
                if(dataReaderChannelList.channelListAll[i].channelType != ChannelListType.TypeOfChannel.Total)
                {
                    CalculateChannelValue(dataReaderChannelList.channelListAll[i], out errorMsg);
                }

                if(!string.IsNullOrWhiteSpace(errorMsg)) errorMsgAll = errorMsg;
            }

            //2 - Total channels
            for(int i = 0; i < dataReaderChannelList.channelListAll.Count; i++)
            {
                if(dataReaderChannelList.channelListAll[i].channelType == ChannelListType.TypeOfChannel.Total)
                {
                    CalculateChannelValue(dataReaderChannelList.channelListAll[i], out errorMsg);
                }

                if(!string.IsNullOrWhiteSpace(errorMsg)) errorMsgAll = errorMsg;
            }

            //Report if errors
            if(!string.IsNullOrWhiteSpace(errorMsgAll)) logMessage(this, errorMsgAll);

            int validOutCh = 0;
            // The lock matches GetData's callers, who hold the same array while it is filled.
            lock(outputData)
            {
                for(int i = 0; i < dataReaderChannelList.channelListDAS.Count; i++)
                {
                    outputData[i] = dataReaderChannelList.channelListDAS[i].OutValue;                  
                    if(dataReaderChannelList.channelListDAS[i].IsValidValue)
                    {
                        validOutCh++;
                    }
                }
            }

            // All DAS channels valid gives OK; some valid gives Warning; none gives Error. Only
            // the first two reload the watchdog, so a port with no valid data gets restarted.
            if(validOutCh == dataReaderChannelList.channelListDAS.Count)
            {
                outputDataIsValid = true;
                DataPortInfo.Status = Statuses.OK;
                DataPortInfo.ConnectionState = dictionary.Translate("OK");
                SetTimeout();
            }
            else if(validOutCh > 0)
            {
                outputDataIsValid = true;
                DataPortInfo.Status = Statuses.Warning;
                SetTimeout();
            }
            else
            {
                outputDataIsValid = false;
                DataPortInfo.Status = Statuses.Error;
            }

            // dataReceived is skipped when nothing is valid, and GetData raises dataRepeated
            // instead.
            if(validOutCh > 0)
                dataReceived(this, outputData);//Only valid data

            SetOutputs();
            return;
        }

        /// <summary>
        /// Turns the stored current and previous values into OutValue by channel type: a rate or a
        /// scaled value for measured inputs, a timestamp step for virtual channels, an accumulated
        /// sum for totals, and a confirmation check for Modbus outputs. It sets IsValidValue on
        /// every path and returns a message when the time step is not positive.
        /// </summary>
        void CalculateChannelValue(ChannelListType channel, out string errorMsg)
        {
            errorMsg = "";

            if(channel.channelType == ChannelListType.TypeOfChannel.Standard || channel.channelType == ChannelListType.TypeOfChannel.Modbus || channel.channelType == ChannelListType.TypeOfChannel.WITS || channel.channelType == ChannelListType.TypeOfChannel.mCTU || channel.channelType == ChannelListType.TypeOfChannel.ABPLC)
            {
                // Each value is processed once; the flag is cleared so a repeated calculation
                // without a new packet marks the channel invalid.
                if(channel.NewDataReceived)
                {
                    channel.NewDataReceived = false;

                    // Both timestamps must be set, so the first packet after a reset gives no
                    // value.
                    if(channel.PreviousValueDateTime != new System.DateTime() && channel.CurrentValueDateTime != new System.DateTime())
                    {
                        channel.CurrentTimeDifference = (channel.CurrentValueDateTime - channel.PreviousValueDateTime).TotalMilliseconds;
                        if(channel.CurrentTimeDifference > 0)
                        {
                            double value = 0;

                            // A counter becomes a rate from the count change over the time step. A
                            // one-way counter that went down is treated as having wrapped at its
                            // type's maximum, except for WITS, where the change counts as 0.
                            if(channel.IsCounter)
                            {
                                if(channel.Bidirectional == false) //One direction counter
                                {
                                    if(channel.CurrentValue >= channel.PreviusValue)
                                        channel.CurrentValueDifference = (channel.CurrentValue - channel.PreviusValue);
                                    else
                                    {
                                        if(channel.channelType == ChannelListType.TypeOfChannel.WITS)
                                        {
                                            channel.CurrentValueDifference = 0;
                                        }
                                        else if(channel.channelType == ChannelListType.TypeOfChannel.ABPLC)
                                        {
                                            if(channel.ABPLCDataType == LibplctagWrapper.DataType.Types.BOOL) channel.CurrentValueDifference = (byte.MaxValue - channel.PreviusValue) + channel.CurrentValue;
                                            else  if(channel.ABPLCDataType == LibplctagWrapper.DataType.Types.INT_16) channel.CurrentValueDifference = (short.MaxValue - channel.PreviusValue) + channel.CurrentValue;
                                            else  if(channel.ABPLCDataType == LibplctagWrapper.DataType.Types.UINT_16) channel.CurrentValueDifference = (ushort.MaxValue - channel.PreviusValue) + channel.CurrentValue;
                                            else  if(channel.ABPLCDataType == LibplctagWrapper.DataType.Types.INT_32) channel.CurrentValueDifference = (int.MaxValue - channel.PreviusValue) + channel.CurrentValue;
                                            else  if(channel.ABPLCDataType == LibplctagWrapper.DataType.Types.UINT_32) channel.CurrentValueDifference = (uint.MaxValue - channel.PreviusValue) + channel.CurrentValue;
                                            else  if(channel.ABPLCDataType == LibplctagWrapper.DataType.Types.INT_64) channel.CurrentValueDifference = (long.MaxValue - channel.PreviusValue) + channel.CurrentValue;
                                            else  if(channel.ABPLCDataType == LibplctagWrapper.DataType.Types.UINT_64) channel.CurrentValueDifference = (ulong.MaxValue - channel.PreviusValue) + channel.CurrentValue;
                                        }
                                        else
                                        {
                                            // Example: a uint16 counter going from 65500 to 30
                                            // gives a change of (65535 - 65500) + 30 = 65. Types
                                            // not listed here keep the change from the last
                                            // calculation.
                                            if(channel.DataType == ChannelListType.DataTypes.uint8) channel.CurrentValueDifference = (byte.MaxValue - channel.PreviusValue) + channel.CurrentValue;
                                            else if(channel.DataType == ChannelListType.DataTypes.int16) channel.CurrentValueDifference = (short.MaxValue - channel.PreviusValue) + channel.CurrentValue;
                                            else if(channel.DataType == ChannelListType.DataTypes.uint16) channel.CurrentValueDifference = (ushort.MaxValue - channel.PreviusValue) + channel.CurrentValue;
                                            else if(channel.DataType == ChannelListType.DataTypes.int32) channel.CurrentValueDifference = (int.MaxValue - channel.PreviusValue) + channel.CurrentValue;
                                            else if(channel.DataType == ChannelListType.DataTypes.uint32) channel.CurrentValueDifference = (uint.MaxValue - channel.PreviusValue) + channel.CurrentValue;
                                        }                                       
                                    }
                                }
                                else //Two direction counter
                                {
                                    channel.CurrentValueDifference = (channel.CurrentValue - channel.PreviusValue); //Bidirectional. New value can be also smaller than previus if rotation in oposite direction
                                }

                                // Example: a change of 50 over 500 ms is 100 per second, and a
                                // Factor of 0.1 makes the output 10.
                                double chValDiffInSeconds = 1000 / channel.CurrentTimeDifference;
                                value = channel.CurrentValueDifference * chValDiffInSeconds; //pulses per second. This will be in tons, mq3, kg

                                //Add factor
                                channel.OutValueNotFiltered = value * channel.Factor; //Bidirectional. New value can be also smaller than previus if rotation in oposite direction
                            }
                            else
                            {
                                value = channel.CurrentValue; //Received value

                                double newValue;
                                // A scaling table with 2 or more points is used instead of Factor,
                                // with Offset added afterwards.
                                if(RescaleNonlinear(value, channel.ScalingPoints, out newValue))
                                     channel.OutValueNotFiltered = newValue + channel.Offset;
                                else
                                    channel.OutValueNotFiltered = value * channel.Factor + channel.Offset;
                            }

                            //Add filter in channel parameters 
                            double filteredValue = (channel.OutValue * channel.Filter + channel.OutValueNotFiltered) / (channel.Filter + 1);
                            // Example: with Filter 3, a previous output of 10 and a new value of
                            // 20, the output becomes (30 + 20) / 4 = 12.5. Filter 0 passes the new
                            // value straight through.
                            channel.OutValue = filteredValue;
                        }
                        else
                        {
                            //Filter functions return NaN if previous and current time is the same or in other words error
                            errorMsg = "current time difference:" + channel.CurrentTimeDifference;
                        }

                        // The channel counts as valid even when the time step was not positive;
                        // its output then keeps its last value.
                        channel.IsValidValue = true;
                        return;
                    }
                }

                channel.IsValidValue = false;
            }
            else if(channel.channelType == ChannelListType.TypeOfChannel.Virtual)
            {
                // A virtual channel is always valid. Only its time step is computed here, and its
                // value is set through SetTotal.
                channel.CurrentTimeDifference = (channel.CurrentValueDateTime - channel.PreviousValueDateTime).TotalMilliseconds;
                channel.IsValidValue = true;
            }
            else if(channel.channelType == ChannelListType.TypeOfChannel.Total)
            {
                //Find source channel
                if(channel.TotalSrcChannelIndex == -1)
                    channel.TotalSrcChannelIndex = dataReaderChannelList.channelListAll.FindIndex(x => x.name == channel.TotalSrcChannel);
                
                // The source index is looked up once and kept on the channel. A missing source
                // makes the total invalid on every call.
                if(channel.TotalSrcChannelIndex != -1)
                {
                    //Calculate total
                    ChannelListType ch = dataReaderChannelList.channelListAll[channel.TotalSrcChannelIndex];
                    if(ch.IsValidValue)
                    {
                        // A new converter with the database connection is created on every total
                        // calculation that has a valid source.
                        UnitConverter unitConverter = new UnitConverter(DB.GetConnectionString(mainData), mainData.SQLDatabaseName, "UnitConverter");

                        //Seconf of Minute
                        string[] src = channel.TotalSrcUnit.Split("/".ToCharArray());
                        double val = 0;

                        if(ch.IsCounter)
                        {
                            // For a counter source the increment is the count change times the
                            // source factor, and with IgnoreNegative a change that is not positive
                            // adds nothing.
                            if(!channel.IgnoreNegative || ch.CurrentValueDifference > 0) //IgnoreNegative
                                val = ch.CurrentValueDifference * ch.Factor; //Dispose differenc must be also multiplied by factor
                            else
                                val = 0;
                        }
                        else
                        {                            
                            //Calculate total for non counter signals as m3/m3/s/min
                            double timeDiffInSec = ch.CurrentTimeDifference;
                            // For a rate source the increment is the rate times the step in
                            // seconds. Example: a rate of 2 over 1500 ms adds 3 before unit
                            // conversion.
                            if(!channel.IgnoreNegative || ch.OutValueNotFiltered > 0) //IgnoreNegative
                                val = ch.OutValueNotFiltered * (timeDiffInSec / 1000.0);
                            else
                                val = 0;
                        }

                        double valueSecond = 0;
                        double valueSrc = 0;
                        // TotalSrcUnit needs a '/' between the amount and the time unit. The
                        // increment is converted from seconds to the time unit, then from the
                        // amount unit to the total's unit. If either conversion fails, the total
                        // is invalid and does not grow.
                        if(unitConverter.TryCalculateValue(val, "s", src[1], out valueSecond))
                        {
                            if(unitConverter.TryCalculateValue(valueSecond, src[0], channel.unit, out valueSrc))
                            {
                                // The total only grows by adding increments; it is not filtered,
                                // and both the raw and the filtered value hold the sum.
                                channel.OutValueNotFiltered = channel.OutValue + valueSrc;
                                channel.OutValue = channel.OutValueNotFiltered;
                                channel.IsValidValue = true;
                                return;
                            }
                        }
                    }  
                }

                channel.IsValidValue = false;
                return;
            }
            else if(channel.channelType == ChannelListType.TypeOfChannel.ModbusOutput)
            {
                // An output is valid only right after a confirmed echo whose value equals
                // OutValue; it is invalid on every other calculation.
                if(channel.NewDataReceived)
                {
                    channel.NewDataReceived = false;
                    if(channel.PreviousValueDateTime != new System.DateTime() && channel.CurrentValueDateTime != new System.DateTime())
                    {
                        if(channel.CurrentValue == channel.OutValue)
                        {
                            channel.IsValidValue = true; //Out value is confirmend
                            return;
                        }
                    }
                }

                channel.IsValidValue = false;
            }
        }

        /// <summary>
        /// Linear interpolation between the two points around the input; outside the table, the
        /// first or last segment is extended. It needs at least two points, ordered by rising X,
        /// and returns false with the input unchanged otherwise.
        /// </summary>
        bool RescaleNonlinear(double inValue, List<ChannelListType.ScalingPoint> points, out double outValue)
        {
            outValue = inValue;
            if(points.Count < 2) return false;

            ChannelListType.ScalingPoint p1 = new ChannelListType.ScalingPoint();
            ChannelListType.ScalingPoint p2 = new ChannelListType.ScalingPoint();

            if(inValue <= points[0].X) //To low
            {
                p1 = points[0];
                p2 = points[1];
            }
            else if(inValue >= points[points.Count - 1].X) //To high
            {
                p1 = points[points.Count - 2];
                p2 = points[points.Count - 1];
            }
            else
            {
                //Interpolate
                for(int i = 0; i < points.Count - 1; i++)
                {
                    if(inValue >= points[i].X && inValue <= points[i + 1].X)
                    {
                        p1 = points[i];
                        p2 = points[i + 1];
                        break;
                    }
                }
            }

            // Two points with the same X would divide by zero, so the first point's Y is used.
            if(p1.X == p2.X)
            {
                outValue = p1.Y;
                return true;
            }

            double slope = (p2.Y - p1.Y) / (p2.X - p1.X);
            double intercept = p1.Y - slope * p1.X;

            // Example: points (0,0), (10,100), (20,150) turn 15 into 125, using slope 5 and
            // intercept 50, and turn -2 into -20 by extending the first segment.
            outValue = slope * inValue + intercept;
            return true;
        }

        #region Helpers
        /// <summary>
        /// Writes the DAS values rounded to one decimal to the debug output, only when the first
        /// DAS channel is valid; it expects at least one DAS channel.
        /// </summary>
        void ShowData()
        {
            if(!dataReaderChannelList.channelListDAS[0].IsValidValue)
                return;
            System.Diagnostics.Debug.WriteLine("");
            System.Diagnostics.Debug.Write(unit.name + ". " + DateTime.Now.Millisecond.ToString() + ": ");

            foreach(ChannelListType cl in dataReaderChannelList.channelListDAS)
            {
                System.Diagnostics.Debug.Write(Math.Round(cl.OutValue, 1) + "; ");
            }
        }
        #endregion
    }
}
