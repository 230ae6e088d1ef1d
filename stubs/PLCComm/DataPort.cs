// Stand-in for PLCComm, the DMH/GOES device library (not available here): DataPort with the members
// dravevo's DataReaderPort calls. No device is ever reached: Connect returns false, every read
// reports that no device answered, and no event is raised.
using System;

namespace PLCComm
{
    public class DataPort
    {
        public delegate void IncomingDataSendData(SendData data);
        public delegate void SendMessageEvent(SendMessage message);
        public delegate void IncomingData(object data);
        public delegate void RawDataReceived(byte[] data);
        public delegate void LogMsg(string message);

        public event IncomingDataSendData ReceivedData_CommandSendData;
        public event SendMessageEvent ReceivedMessage;
        public event IncomingData ReceivedData;
        public event RawDataReceived rawDataReceived;
        public event LogMsg LogMessage;

        public class SendData
        {
            public int protocolNumber;
            public object packet;

            public class DataProtocol_1 { public float[] data; }
            public class DataProtocol_2 { public float[] data; }
            public class DataProtocol_3 { public byte[] data; }
        }

        public class ChannelConfig
        {
            public int InputType;
            public bool TotalizerEnable;
            public bool F1;
            public float CalFactorRefValueInPercent;
        }

        public class OutputChannelConfig
        {
            public int Mode;
            public double MinValue;
            public double MaxValue;
        }

        public class SendMessage
        {
            public int type;
            public string text;
        }

        public class OutputsState
        {
            public byte[] data;
        }

        public class EventOrDiagnosticMessage { }

        public class ChannelNameUnitAndParameters { }

        public DataPort(string ip, int port, int timeout1, int timeout2)
        {
        }

        public void ChangePort(string ip, int port, int timeout1, int timeout2)
        {
        }

        public bool Connect()
        {
            return false;
        }

        public void Close()
        {
        }

        public bool Read_DeviceConfig_NrOfChannels(int timeout, out int nr)
        {
            nr = 0;
            return false;
        }

        public bool Read_DeviceConfig_NrOfOutputChannels(int timeout, out int nr)
        {
            nr = 0;
            return false;
        }

        public bool Read_ChannelConfig_WithoutNameAndUnit(int channel, int timeout, out ChannelConfig config)
        {
            config = null;
            return false;
        }

        public bool Read_OutputChannelConfig(int channel, int timeout, out OutputChannelConfig config)
        {
            config = null;
            return false;
        }

        public bool Read_ChanneNameUnitAndParametrs(int channel, int count, int timeout, out ChannelNameUnitAndParameters parameters)
        {
            parameters = null;
            return false;
        }

        public void Send_ChannelConfig(ChannelConfig config, int timeout)
        {
        }

        // no device is ever connected
        public bool IsConnected { get { return false; } }

        public bool Read_OutputsState(int first, int timeout, out OutputsState state)
        {
            state = null;
            return false;
        }

        public void Send_OutputChannelConfig(OutputChannelConfig config, int timeout)
        {
        }
    }
}
