using System;
using System.Collections.Generic;
using System.IO.Ports;

namespace dravevo
{
    /// <summary>
    /// One measuring unit of the units file (UnitList.ReadFromFile / WriteToFile):
    /// connection;id;protocol,settings...;manufacturer;name;channelListFile;userName;timeouts.
    /// Saved inside LDData.dataReaderSettings with BinaryFormatter.
    /// </summary>
    [Serializable]
    public class UnitListType
    {
        public string connectionType = ""; // "COM" or "ETH"
        public string id = "";
        public string protocol = "";
        public string manufacturer = "";
        public string name = "";
        public string channelListFilename = "";
        public string nameUser = "";
        public string nameTranslation = "";
        public string uid = ""; // MAC address or the unit's own id

        // ms; dataTimeout -1 = none (ASCII data timeout)
        public int timeout = 3000;
        public int dataTimeout = -1;

        // COM
        public string comPortName = "";
        public int comPortBaudRate;
        public int comPortDataBits;
        public Parity comPortParity = Parity.None;
        public StopBits comPortStopBits = StopBits.One;

        // ASCII
        public string timeFormat = "";
        public string separatorString = "";

        // ETH
        public string ethIP = "";
        public List<int> ethPorts = new List<int>();

        // ABPLC
        public string PlcPath = "";
        public LibplctagWrapper.CpuType CpuType;

        // MPC
        public string MPCUnit = "";
        public int MPCUnitIndex;
        public int MPCUnitSystem;

        public bool isOnline;
        public bool isSelected;
    }
}
