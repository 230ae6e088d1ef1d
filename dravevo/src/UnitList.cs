/*
 * Reads and writes two semicolon-separated text formats: a unit list, where each line describes
 * one device connection (COM or ETH, protocol, port or address settings, timeouts), and per-unit
 * channel lists, where each line is name;unit;user name;comma-separated parameters. ReadFromFile
 * and WriteToFile turn unit lines into UnitListType objects and back, and the writer emits the
 * same field order the reader expects. ReadChannelList builds ChannelListType objects by picking a
 * channel type from the first parameter entry and then calling static Check/Get helpers, most of
 * which look up "Keyword:value" entries through GetFromParameters. ReadFromFile, ReadChannelList
 * and both channel list checks skip lines starting with "//" and blank lines. The dictionary given
 * to the constructor is used only by ReadChannelList for translated channel names.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Media;
using dct;
using LibplctagWrapper;

namespace dravevo
{
    /// <summary>
    /// Instances only hold the translation dictionary used by ReadChannelList; most members are
    /// static and can be called without an instance.
    /// </summary>
    public class UnitList
    {
        /// <summary>
        /// Value of the first unit-list field; GetConnection maps "com" to COM and every other text
        /// to ETH.
        /// </summary>
        public enum Connections
        {
            COM,
            ETH
        }

        /// <summary>
        /// Parsed from the first comma entry of the connection field by GetProtocol; Unknown is the
        /// fallback for unrecognized text, and an ETH unit with Unknown gets only its IP read.
        /// </summary>
        public enum Protocols
        {
            Ascii,
            Goes,
            ModbusRtu,
            ModbusAscii,
            ModbusTCP,
            WITS,
            HTTP_mCTU,
            ABPLC,
            MPC,
            Unknown
        }

        /// <summary>
        /// Tells GetFromParameters how to match and convert: t_empty only tests whether any entry
        /// contains the keyword, while the other three strip a leading keyword and parse the
        /// remainder as string, double or int.
        /// </summary>
        public enum OutputValueTypes
        {
            t_empty,
            t_string,
            t_double,
            t_int
        }

        /// <summary>
        /// One numbered text entry built by GetTextList: value is the integer from the first field
        /// and text is the translated second field.
        /// </summary>
        public class ValueTextType
        {
            public int value { get; set; }
            public string text { get; set; }
        }
        /// <summary>
        /// Case-insensitive; anything other than "com", including "eth", an empty string or a typo,
        /// becomes ETH. A null argument throws at ToLower.
        /// </summary>
        public static Connections GetConnection(string connection)
        {
            string conn = connection.ToLower();
            if (conn == "com")
                return Connections.COM;
            else // (connection == "eth")
                return Connections.ETH;
        }

        /// <summary>
        /// Case-insensitive lookup of a protocol name from the unit file; the file text "mctu" maps
        /// to HTTP_mCTU. Unrecognized names give Unknown rather than an error, so ReadFromFile then
        /// reads only the protocol-independent connection entries.
        /// </summary>
        public static Protocols GetProtocol(string protocol)
        {
            string prot = protocol.ToLower();
            if (prot == "ascii")
                return Protocols.Ascii;
            else if (prot == "goes")
                return Protocols.Goes;
            else if (prot == "modbusascii")
                return Protocols.ModbusAscii;
            else if (prot == "modbusrtu")
                return Protocols.ModbusRtu;
            else if (prot == "modbustcp")
                return Protocols.ModbusTCP;
            else if (prot == "wits")
                return Protocols.WITS;
            else if (prot == "mctu")
                return Protocols.HTTP_mCTU;
            else if (prot == "abplc")
                return Protocols.ABPLC;
            else if (prot == "mpc")
                return Protocols.MPC;
            else
                return Protocols.Unknown;
        }

        /// <summary>
        /// Prefixes of the entries in the optional eighth unit field; ReadFromFile strips them to
        /// get the number and WriteToFile writes them back, so changing either string changes the
        /// file format in both directions.
        /// </summary>
        public static string TIMEOUT = "Timeout:";
        public static string ASCII_TIMEOUT = "AsciiTimeout:";
        /// <summary>
        /// Fills list, after clearing it, with one UnitListType per non-comment line and returns
        /// the string "true" on success or the exception message on failure. Parsing stops at the
        /// first bad line but units read before it stay in list. Each line needs at least seven ';'
        /// fields: connection type, id, comma-separated connection settings, manufacturer, name,
        /// channel list file name and user name; an optional eighth field holds timeouts. Too few
        /// fields, a missing connection entry or a non-numeric number throws and ends the read.
        /// </summary>
        public string ReadFromFile(string filePath, List<UnitListType> list, LngDictionary dictionary)
        {
            char[] separators = ";".ToArray();
            // Lower-cased ids already taken in this call, so uniqueness is checked without regard
            // to case.
            List<string> ids = new List<string>();
            int language = dictionary.GetLanguage();
            list.Clear();
            try
            {
                using (StreamReader reader = new StreamReader(filePath))
                {
                    string line;
                    while ((line = reader.ReadLine()) != null)
                    {
                        // Comment lines start with "//"; blank and whitespace-only lines are
                        // skipped too.
                        if (!line.StartsWith("//") && !string.IsNullOrWhiteSpace(line) && line != "")
                        {
                            string[] split = line.Split(separators);
                            int suffix = 0;
                            string test = split[1].ToLowerInvariant();
                            // Makes the id unique. For a second "Pump": "pump" is taken, so test
                            // becomes "pump_0" and suffix 1; "pump_0" is free, so "pump_0" is
                            // recorded and the unit id becomes "Pump_1". A third "Pump" walks on
                            // to "pump_1" with suffix 2 and gets "Pump_2".
                            while (ids.FindIndex(x => x == test) != -1)
                            {
                                test = split[1].ToLowerInvariant() + "_" + suffix.ToString();
                                suffix++;
                            }
                            ids.Add(test);
                            string id;
                            // The casing from the file is kept in the id; only the key recorded in
                            // ids is lower-cased.
                            if (suffix > 0)
                            {
                                // There is already a unit with this ID
                                id = split[1] + "_" + suffix.ToString();
                            }
                            else
                                id = split[1];

                            UnitListType unit = new UnitListType();
                            char[] sep = ",".ToArray();
                            // The third field holds comma-separated connection entries; entry 0 is
                            // always the protocol name and the meaning of the rest depends on
                            // connection type and protocol.
                            string[] connection = split[2].Split(sep);
                            unit.connectionType = split[0];
                            unit.id = id;
                            unit.protocol = connection[0];
                            unit.manufacturer = split[3];
                            unit.name = split[4];
                            unit.channelListFilename = split[5];
                            unit.nameUser = split[6];
                            // nameTranslation is computed by the dictionary from the user name in
                            // field 6 and the device name in field 4.
                            unit.nameTranslation = dictionary.ExcludeTranslation(split[6], split[4]);
                            // -1 marks that no AsciiTimeout was given; WriteToFile writes
                            // AsciiTimeout back only when it is above 0.
                            unit.dataTimeout = -1;
                            // The eighth field holds comma entries such as
                            // "Timeout:5000,AsciiTimeout:200". Timeout defaults to 3000 and only
                            // values of 100 or more replace it, so "Timeout:50" leaves 3000;
                            // AsciiTimeout is taken as written. Entries with other prefixes are
                            // ignored, while a non-numeric value after a known prefix throws.
                            if (split.Length >= 8) // default timeout
                            {
                                string[] comunicationTimeouts = split[7].Split(sep);
                                unit.timeout = 3000;
                                foreach (string tms in comunicationTimeouts)
                                {
                                    if (string.IsNullOrWhiteSpace(tms))
                                        continue;
                                    if (tms.StartsWith(TIMEOUT))
                                    {
                                        int to = Convert.ToInt32(tms.Remove(0, TIMEOUT.Length));
                                        if (to >= 100)
                                            unit.timeout = to;
                                    }
                                    else if (tms.StartsWith(ASCII_TIMEOUT))
                                    {
                                        unit.dataTimeout = Convert.ToInt32(tms.Remove(0, ASCII_TIMEOUT.Length));
                                    }

                                }
                            }
                            else
                                unit.timeout = 3000;

                            // Connection type and protocol together decide how the remaining
                            // connection entries are read.
                            Connections conn = GetConnection(split[0]);
                            Protocols prot = GetProtocol(connection[0]);

                            // COM entries: 1 port name, 2 baud rate, 3 data bits, 4 parity, 5 stop
                            // bits; Ascii adds 6 time format and 7 separator. Entries 1 to 5 are
                            // read for every protocol on COM, so a COM line needs at least six
                            // entries.
                            if (conn == Connections.COM)
                            {
                                unit.comPortName = connection[1];
                                unit.comPortBaudRate = Convert.ToInt32(connection[2]);
                                unit.comPortDataBits = Convert.ToInt32(connection[3]);
                                unit.comPortParity = ComConvert.StringToParity(connection[4]);
                                unit.comPortStopBits = ComConvert.StringToStopBits(connection[5]);
                                if (prot == Protocols.Ascii)
                                {
                                    // The time format comes back with "semicolon" or "comma"
                                    // turned into the real character, since those characters would
                                    // otherwise split the line.
                                    unit.timeFormat = ConvertFormatFromFile(connection[6]);
                                    unit.separatorString = connection[7];
                                }
                                else if (prot == Protocols.ModbusRtu || prot == Protocols.ModbusAscii)
                                {
                                    // Nothing
                                }
                            }
                            else if (conn == Connections.ETH)
                            {
                                // ETH entry 1 is the IP address; the rest differ by protocol.
                                // ethPorts is created fresh for every ETH unit, even when no port
                                // is read.
                                unit.ethIP = connection[1];
                                unit.ethPorts = new List<int>();
                                if (prot == Protocols.Goes || prot == Protocols.ModbusTCP || prot == Protocols.WITS || prot == Protocols.HTTP_mCTU)
                                {
                                    // Every entry after the IP is a port; blank entries, such as
                                    // the trailing one WriteToFile leaves, are skipped, ports of 0
                                    // or below are dropped, and non-numeric text throws.
                                    for (int j = 2; j < connection.Length; j++)
                                    {
                                        if (!string.IsNullOrWhiteSpace(connection[j]))
                                        {
                                            int port = Convert.ToInt32(connection[j]);
                                            if (port > 0)
                                                unit.ethPorts.Add(port);
                                        }
                                    }
                                }
                                else if (prot == Protocols.Ascii)
                                {
                                    // For Ascii the last two entries are the time format and
                                    // separator, so ports run from index 2 up to Length-3. With
                                    // six entries "ascii,IP,5000,4001,FMT,SEP", indices 2 and 3
                                    // are ports, 4 is the format and 5 the separator.
                                    for (int j = 2; j < connection.Length - 2; j++)
                                    {
                                        if (!string.IsNullOrWhiteSpace(connection[j]))
                                        {
                                            int port = Convert.ToInt32(connection[j]);
                                            if (port > 0)
                                                unit.ethPorts.Add(port);
                                        }

                                    }
                                    unit.timeFormat = ConvertFormatFromFile(connection[connection.Length - 2]);
                                    unit.separatorString = connection[connection.Length - 1];
                                }
                                else if (prot == Protocols.ABPLC)
                                {
                                    // The PLC path is stored with '_' in place of ',' because
                                    // commas separate the connection entries; this restores the
                                    // commas, and WriteToFile does the reverse.
                                    string path = connection[2].Replace("_", ",");
                                    unit.PlcPath = path;
                                    // The CPU type is chosen by exact, case-sensitive enum name
                                    // match on entry 3; with no match unit.CpuType keeps the value
                                    // it already had.
                                    CpuType[] cpuTypes = (CpuType[])Enum.GetValues(typeof(CpuType));
                                    foreach (CpuType t in cpuTypes)
                                    {
                                        if (t.ToString() == connection[3])
                                            unit.CpuType = t;

                                    }
                                }
                                else if (prot == Protocols.MPC)
                                {
                                    // MPC entries: 2 port, 3 unit type text, 4 unit index, 5 unit
                                    // system; index and system must be integers or the whole read
                                    // fails, and a port of 0 or below is not added.
                                    int port = Convert.ToInt32(connection[2]);
                                    if (port > 0)
                                        unit.ethPorts.Add(port);
                                    unit.MPCUnit = connection[3];
                                    unit.MPCUnitIndex = Convert.ToInt32(connection[4]);
                                    unit.MPCUnitSystem = Convert.ToInt32(connection[5]);
                                }
                            }

                            // Units are added in file order; duplicate ids were renamed above
                            // rather than dropped.
                            list.Add(unit);
                        }
                    }
                }
            }
            catch (Exception error)
            {
                // Any exception, from opening the file to a bad number, ends the read and is
                // reported only as its message; callers must compare the result with "true" rather
                // than treat it as a flag.
                return error.Message;
            }
            return "true";
        }

        /// <summary>
        /// Hides separator characters in a time format before it is written into a comma-separated
        /// entry. Only one kind is replaced: a format holding ';' gets every ';' spelled
        /// "semicolon" and any ',' left as is, so "HH:mm;ss" becomes "HH:mmsemicolonss"; a format
        /// with only ',' gets "comma".
        /// </summary>
        private static string ConvertFormatToFile(string format)
        {
            string sep = "";
            if (format.Contains(";"))
                sep = format.Replace(";", "semicolon");
            else if (format.Contains(","))
                sep = format.Replace(",", "comma");
            else sep = format;
            return sep;
        }

        /// <summary>
        /// Inverse of ConvertFormatToFile with the same one-kind rule: "semicolon" takes priority,
        /// and "comma" is restored only when no "semicolon" is present. A format whose own text
        /// contains either word is altered as well.
        /// </summary>
        private static string ConvertFormatFromFile(string format)
        {
            string sep = "";
            if (format.Contains("semicolon"))
                sep = format.Replace("semicolon", ";");
            else if (format.Contains("comma"))
                sep = format.Replace("comma", ",");
            else sep = format;
            return sep;
        }
        /// <summary>
        /// Without a dictionary ReadChannelList leaves nameTranslated unset.
        /// </summary>
        public UnitList()
        {
            dictionary = null;
        }
        /// <summary>
        /// The dictionary is kept only for ReadChannelList; the other methods that translate take a
        /// dictionary argument instead.
        /// </summary>
        public UnitList(LngDictionary dictionary)
        {
            this.dictionary = dictionary;
        }

        LngDictionary dictionary = null;
        /// <summary>
        /// Parses a channel list file: each non-comment line is name;unit;user name;parameters,
        /// where parameters is a comma list whose first entry selects the channel type. Missing
        /// fields get defaults (unit "-", user name "", parameters "Visible:True") and fields after
        /// the fourth are ignored. Any exception shows a message box and returns an empty list, and
        /// a ModbusOutput, Total, WITS, MCTU or ABPLC line whose required parameters are missing
        /// also empties and returns the whole list, so callers see an empty result for any rejected
        /// file.
        /// </summary>
        public List<ChannelListType> ReadChannelList(string filePath)
        {
            List<ChannelListType> channelList = new List<ChannelListType>();

            char[] separators = ";".ToArray();
            try
            {
                using (StreamReader reader = new StreamReader(filePath))
                {
                    string line;
                    while ((line = reader.ReadLine()) != null)
                    {
                        // Skip comments
                        if (!line.StartsWith("//") && !string.IsNullOrWhiteSpace(line))
                        {
                            // Values are split on ';' only, so the parameters text can never
                            // contain a ';'.
                            string[] values = line.Split(separators);
                            ChannelListType channel = new ChannelListType();
                            channel.name = values[0];

                            if (values.Length <= 1)
                                channel.unit = "-";
                            else
                                channel.unit = values[1];

                            if (values.Length <= 2)
                                channel.nameUser = "";
                            else
                                channel.nameUser = values[2];
                            if (dictionary != null)
                                channel.nameTranslated = dictionary.ExcludeTranslation(channel.nameUser, channel.name);
                            // With no fourth field the default "Visible:True" is used, which also
                            // makes parameters[0] "Visible:True" and the channel type Standard.
                            if (values.Length <= 3)
                                channel.parameters = GetDefaultChannelParameters();
                            else
                                channel.parameters = values[3];
                            // Visibility is false only when a "Visible:" entry starts with "False"
                            // or "false".
                            channel.IsVisible = GetVisibilityFromParameters(channel.parameters);

                            // parameters[0] is the channel type keyword; every later Get or Check
                            // call searches the whole array, so the order of the entries after the
                            // first does not matter.
                            string[] parameters = channel.parameters.Split(",".ToArray());
                            channel.channelType = GetChannelType(parameters[0]);
                            // ToSkip channels keep only the data type, real by default; no
                            // scaling, filter or counter settings are read.
                            if (channel.channelType == ChannelListType.TypeOfChannel.ToSkip)
                            {
                                channel.DataType = GetDataType(parameters);
                            }
                            else if (channel.channelType == ChannelListType.TypeOfChannel.Standard)
                            {
                                channel.DataType = GetDataType(parameters);

                                // Counter flags, then offset and scaling, then filter: the same
                                // sequence appears in the Modbus, WITS, MCTU and ABPLC branches,
                                // so a change to one usually belongs in all of them.
                                if (CheckIfIsCounter(parameters, out bool bidirectional))
                                {
                                    channel.IsCounter = true;
                                    channel.Bidirectional = bidirectional;
                                }
                                // GetFactorAndScalingFromParameters returns the offset in its
                                // first out value; it is stored as Offset, while scaling stays
                                // text such as "1" or "2.5".
                                double factor = 0;
                                string scaling = "1";
                                GetFactorAndScalingFromParameters(parameters, out factor, out scaling);
                                channel.Offset = factor;
                                channel.Scaling = scaling;
                                channel.Filter = GetFilterValue(channel.parameters);
                                // FilterChannelList is given the same value as Filter at load
                                // time.
                                channel.FilterChannelList = channel.Filter;
                                object obj;
                                // BitPosition defaults to 0 and Position to -1 when the entry is
                                // missing or not an integer.
                                if (GetFromParameters(channel.parameters, "Bit:", OutputValueTypes.t_int, out obj))
                                    channel.BitPosition = (int)obj;
                                else channel.BitPosition = 0;

                                if (GetFromParameters(channel.parameters, "Position:", OutputValueTypes.t_int, out obj))
                                    channel.Position = (int)obj;
                                else
                                    channel.Position = -1;
                            }
                            else if (channel.channelType == ChannelListType.TypeOfChannel.Modbus)
                            {

                                int modbusUnitId = -1;
                                ChannelListType.ModbusFunctions modbusFunction = ChannelListType.ModbusFunctions.ReadInputRegister;
                                int modbusRegNr = -1;
                                ChannelListType.DataTypes modbusDatatype;
                                // For Modbus channels a failed parameter check does not reject the
                                // file: IsModbus is simply not set here and ModbusUnitId and the
                                // other Modbus fields keep the values they already had.
                                if (CheckAndGetModbusParameters(parameters, out modbusUnitId, out modbusFunction, out modbusRegNr, out modbusDatatype))
                                {
                                    channel.IsModbus = true;
                                    channel.ModbusUnitId = modbusUnitId;
                                    channel.ModbusFunction = modbusFunction;
                                    channel.ModbusRegNr = modbusRegNr;
                                    channel.DataType = modbusDatatype;
                                }

                                if (CheckIfIsCounter(parameters, out bool bidirectional))
                                {
                                    channel.IsCounter = true;
                                    channel.Bidirectional = bidirectional;
                                }

                                double factor = 0;
                                string scaling = "1";
                                GetFactorAndScalingFromParameters(parameters, out factor, out scaling);
                                channel.Offset = factor;
                                channel.Scaling = scaling;
                                channel.Filter = GetFilterValue(channel.parameters);
                                channel.FilterChannelList = channel.Filter;
                                object obj;
                                // Both flags are presence tests: any entry containing
                                // "SwapBytesOn" or "SwapRegistersOff" sets them.
                                channel.SwapBytesOn = GetFromParameters(channel.parameters, "SwapBytesOn", OutputValueTypes.t_empty, out obj);
                                channel.SwapRegistersOff = GetFromParameters(channel.parameters, "SwapRegistersOff", OutputValueTypes.t_empty, out obj);
                            }
                            else if (channel.channelType == ChannelListType.TypeOfChannel.ModbusOutput)
                            {
                                string sourceUnit = "";
                                string sourceChannel = "";
                                ChannelListType.OutputWorkModes workMode;
                                ChannelListType.OutputStates outputState;
                                double minThreshold;
                                double maxThreshold;
                                ChannelListType.DataTypes dataType;
                                int modbusUnitId = -1;
                                ChannelListType.ModbusFunctions modbusFunction;
                                int modbusRegNr = -1;
                                // Modbus addressing is read first; its data type is then replaced
                                // by the one from the output check whenever that check succeeds.
                                if (CheckAndGetModbusParameters(parameters, out modbusUnitId, out modbusFunction, out modbusRegNr, out dataType))
                                {
                                    channel.ModbusUnitId = modbusUnitId;
                                    channel.ModbusFunction = modbusFunction;
                                    channel.ModbusRegNr = modbusRegNr;
                                    channel.DataType = dataType;
                                }

                                bool latching;
                                // If the main output settings are incomplete the whole list is
                                // rejected in the else branch. A nonzero "Operator:" enables a
                                // second condition and a nonzero "Operator2:" a third; Operator2
                                // is read only when Operator is above 0, and a failed second or
                                // third condition check leaves those fields unset without
                                // rejecting the channel.
                                if (CheckIfIsOutputAndGetParameters(parameters, out sourceUnit, out sourceChannel, out workMode, out outputState, out minThreshold, out maxThreshold, out dataType, out latching))
                                {
                                    channel.DataType = dataType;
                                    channel.OutputSrcUnit = sourceUnit;
                                    channel.OutputSrcChannel = sourceChannel;
                                    channel.OutputMinThreshold = minThreshold;
                                    channel.OutputMaxThreshold = maxThreshold;
                                    channel.WorkMode = workMode;
                                    channel.OutputState = outputState;
                                    channel.DataType = dataType;
                                    channel.LatchEnabled = latching;
                                    object obj;
                                    if (GetFromParameters(parameters, "Operator:", OutputValueTypes.t_int, out obj))
                                    {
                                        channel.Operator = (int)obj;
                                        if ((int)obj > 0)
                                        {
                                            if (CheckIfOutputCondition2(parameters, out sourceUnit, out sourceChannel, out workMode, out minThreshold, out maxThreshold))
                                            {
                                                channel.OutputSrcUnit2 = sourceUnit;
                                                channel.OutputSrcChannel2 = sourceChannel;
                                                channel.OutputMinThreshold2 = minThreshold;
                                                channel.OutputMaxThreshold2 = maxThreshold;
                                                channel.WorkMode2 = workMode;
                                            }
                                            if (GetFromParameters(parameters, "Operator2:", OutputValueTypes.t_int, out obj))
                                            {
                                                channel.Operator2 = (int)obj;
                                                if ((int)obj > 0)
                                                {
                                                    if (CheckIfOutputCondition3(parameters, out sourceUnit, out sourceChannel, out workMode, out minThreshold, out maxThreshold))
                                                    {
                                                        channel.OutputSrcUnit3 = sourceUnit;
                                                        channel.OutputSrcChannel3 = sourceChannel;
                                                        channel.OutputMinThreshold3 = minThreshold;
                                                        channel.OutputMaxThreshold3 = maxThreshold;
                                                        channel.WorkMode3 = workMode;
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                                else
                                {
                                    // Returning the cleared list rejects every channel, including
                                    // those already parsed from earlier lines.
                                    channelList.Clear();
                                    return channelList;
                                }
                            }
                            else if (channel.channelType == ChannelListType.TypeOfChannel.Total)
                            {
                                string totalSrcChannel;
                                string unitIn;
                                // Total channels need non-blank "SourceChannel:" and "SourceUnit:"
                                // entries; IgnoreNegative is a presence flag.
                                if (CheckAndGetTotalizerParameters(parameters, out totalSrcChannel, out unitIn))
                                {
                                    channel.TotalSrcChannel = totalSrcChannel;
                                    channel.TotalSrcUnit = unitIn;
                                    object obj;
                                    channel.IgnoreNegative = GetFromParameters(channel.parameters, "IgnoreNegative", OutputValueTypes.t_empty, out obj);
                                }
                                else
                                {
                                    channelList.Clear();
                                    return channelList;
                                }
                            }
                            else if (channel.channelType == ChannelListType.TypeOfChannel.WITS)
                            {
                                channel.IsWITS = true;
                                object obj;
                                // WITS channels need an integer "WITSCode:"; without it the whole
                                // file is rejected.
                                if (GetFromParameters(parameters, "WITSCode:", OutputValueTypes.t_int, out obj))
                                {
                                    channel.WITSCode = (int)obj;

                                    if (CheckIfIsCounter(parameters, out bool bidirectional))
                                    {
                                        channel.IsCounter = true;
                                        channel.Bidirectional = bidirectional;
                                    }
                                    double factor = 0;
                                    string scaling = "1";
                                    GetFactorAndScalingFromParameters(parameters, out factor, out scaling);
                                    channel.Offset = factor;
                                    channel.Scaling = scaling;
                                    channel.Filter = GetFilterValue(channel.parameters);
                                    channel.FilterChannelList = channel.Filter;
                                }
                                else
                                {
                                    channelList.Clear();
                                    return channelList;
                                }

                            }
                            else if (channel.channelType == ChannelListType.TypeOfChannel.mCTU)
                            {
                                channel.IsWITS = true; // Same protocol as WITS
                                object obj;
                                // MCTU channels need a non-blank "Channel:" text, stored as
                                // MCTUChannel; without it the whole file is rejected.
                                if (GetFromParameters(parameters, "Channel:", OutputValueTypes.t_string, out obj))
                                {
                                    channel.MCTUChannel = (string)obj;

                                    if (CheckIfIsCounter(parameters, out bool bidirectional))
                                    {
                                        channel.IsCounter = true;
                                        channel.Bidirectional = bidirectional;
                                    }
                                    double factor = 0;
                                    string scaling = "1";
                                    GetFactorAndScalingFromParameters(parameters, out factor, out scaling);
                                    channel.Offset = factor;
                                    channel.Scaling = scaling;
                                    channel.Filter = GetFilterValue(channel.parameters);
                                    channel.FilterChannelList = channel.Filter;
                                }
                                else
                                {
                                    channelList.Clear();
                                    return channelList;
                                }
                            }
                            else if (channel.channelType == ChannelListType.TypeOfChannel.ABPLC)
                            {
                                channel.IsABPLC = true;
                                object obj;
                                // ABPLC channels need a "Channel:" tag name; "DataType:" is
                                // optional and is converted by DataType.GetDataType, leaving
                                // ABPLCDataType unchanged when absent.
                                if (GetFromParameters(parameters, "Channel:", OutputValueTypes.t_string, out obj))
                                {
                                    channel.ABPLCTag = (string)obj;
                                    if (GetFromParameters(parameters, "DataType:", OutputValueTypes.t_string, out obj))
                                        channel.ABPLCDataType = DataType.GetDataType((string)obj);
                                    if (CheckIfIsCounter(parameters, out bool bidirectional))
                                    {
                                        channel.IsCounter = true;
                                        channel.Bidirectional = bidirectional;
                                    }
                                    double factor = 0;
                                    string scaling = "1";
                                    GetFactorAndScalingFromParameters(parameters, out factor, out scaling);
                                    channel.Offset = factor;
                                    channel.Scaling = scaling;
                                    channel.Filter = GetFilterValue(channel.parameters);
                                    channel.FilterChannelList = channel.Filter;
                                }
                                else
                                {
                                    channelList.Clear();
                                    return channelList;
                                }
                            }
                            else if (channel.channelType == ChannelListType.TypeOfChannel.Virtual)
                            {
                                // Virtual channels only get the flag; none of their parameters are
                                // parsed here.
                                channel.IsVirtual = true;
                            }
                            // OffsetFromFile records the loaded Offset for every channel type,
                            // including those whose Offset was not set above.
                            channel.OffsetFromFile = channel.Offset;
                            channelList.Add(channel);
                        }
                    }
                }
            }
            catch (Exception error)
            {
                MessageBox.Show("Read channel list error: " + filePath + Environment.NewLine + error.Message);
                channelList.Clear();
                return channelList;
            }
            return channelList; // Ok
        }

        /// <summary>
        /// Writes each channel as name;unit;nameUser;parameters, the four fields ReadChannelList
        /// reads. Only the raw parameters text is saved, so a property change that is not also
        /// written into channel.parameters is lost. The file is overwritten as UTF-16
        /// (Encoding.Unicode), and any exception gives false.
        /// </summary>
        public bool WriteChannelListToFile(string filepath, List<ChannelListType> channelList)
        {
            try
            {
                string lines = "";

                foreach (ChannelListType channel in channelList)
                {
                    lines += channel.name + ";" + channel.unit + ";";
                    lines += channel.nameUser + ";";
                    lines += channel.parameters;
                    lines += Environment.NewLine;
                }
                File.WriteAllText(filepath, lines, Encoding.Unicode);
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Case-sensitive exact match of the first parameter entry; the keyword here is "MCTU" in
        /// capitals. Any other text, including "Visible:True" or an empty string, means Standard.
        /// </summary>
        public static ChannelListType.TypeOfChannel GetChannelType(string parameter)
        {
            if (parameter == "Total")
                return ChannelListType.TypeOfChannel.Total;
            else if (parameter == "Modbus")
                return ChannelListType.TypeOfChannel.Modbus;
            else if (parameter == "ModbusOutput")
                return ChannelListType.TypeOfChannel.ModbusOutput;
            else if (parameter == "ToSkip")
                return ChannelListType.TypeOfChannel.ToSkip;
            else if (parameter == "WITS")
                return ChannelListType.TypeOfChannel.WITS;
            else if (parameter == "MCTU")
                return ChannelListType.TypeOfChannel.mCTU;
            else if (parameter == "ABPLC")
                return ChannelListType.TypeOfChannel.ABPLC;
            else if (parameter == "Virtual")
                return ChannelListType.TypeOfChannel.Virtual;
            else return ChannelListType.TypeOfChannel.Standard;
        }

        /// <summary>
        /// Looks for "DataType:" and matches its text exactly against the DataTypes enum names; a
        /// missing entry or an unknown name gives real.
        /// </summary>
        public static ChannelListType.DataTypes GetDataType(string[] parameters)
        {
            if (GetFromParameters(parameters, "DataType:", OutputValueTypes.t_string, out object obj))
            {
                ChannelListType.DataTypes[] dataTypes = (ChannelListType.DataTypes[])Enum.GetValues(typeof(ChannelListType.DataTypes));
                foreach (ChannelListType.DataTypes t in dataTypes)
                {
                    if (t.ToString() == (string)obj)
                    {
                        return t;
                    }
                }
            }
            return ChannelListType.DataTypes.real; // Default
        }

        /// <summary>
        /// Splits a raw parameters string on ',' and searches the pieces; blank input gives false
        /// with val null.
        /// </summary>
        public static bool GetFromParameters(string parameters, string keyword, OutputValueTypes type, out object val)
        {
            if (string.IsNullOrWhiteSpace(parameters))
            {
                val = null;
                return false;
            }
            string[] parms = parameters.Split(",".ToArray());
            if (parms.Length == 0)
            {
                val = null;
                return false;
            }
            return GetFromParameters(parms, keyword, type, out val);
        }
        /// <summary>
        /// Finds the first entry carrying keyword and converts its value as type asks. t_empty
        /// returns true if any entry contains the keyword anywhere, so "Counter" also matches
        /// "MyCounter2". The other types need the entry to start with the keyword and skip entries
        /// whose remainder does not parse, so "Bit:x,Bit:3" with t_int gives 3. On false, output is
        /// null.
        /// </summary>
        public static bool GetFromParameters(string[] parameters, string keyword, OutputValueTypes type, out object output) // Parameters in array
        {
            output = null;
            if (parameters.Length == 0)
            {
                return false;
            }

            if (type == OutputValueTypes.t_empty)
            {
                foreach (string s in parameters)
                {
                    if (s.Contains(keyword))
                        return true;
                }
            }
            else if (type == OutputValueTypes.t_int)
            {
                foreach (string s in parameters)
                {
                    if (s.StartsWith(keyword))
                    {
                        int val = -1;
                        // The value is whatever follows the keyword; int.TryParse accepts spaces
                        // around the number, but a space before the keyword makes StartsWith fail.
                        if (int.TryParse(s.Remove(0, keyword.Length), out val))
                        {
                            output = val;
                            return true;
                        }
                    }
                }
            }
            else if (type == OutputValueTypes.t_double)
            {
                foreach (string s in parameters)
                {
                    if (s.StartsWith(keyword))
                    {
                        double val = -1;
                        if (ConvertDouble.TryConvertToDouble(s.Remove(0, keyword.Length), out val))
                        {
                            output = val;
                            return true;
                        }
                    }
                }
            }
            else if (type == OutputValueTypes.t_string)
            {
                foreach (string s in parameters)
                {
                    if (s.StartsWith(keyword))
                    {
                        string val = "";
                        val = s.Remove(0, keyword.Length);
                        // A keyword with nothing or only spaces after it does not count, so the
                        // search moves on to later entries.
                        if (!string.IsNullOrWhiteSpace(val))
                        {
                            output = val;
                            return true;
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Gives "Visible:True", which GetVisibilityFromParameters reads as visible.
        /// </summary>
        public static string GetDefaultChannelParameters()
        {
            return "Visible:" + true.ToString();
        }

        public static bool GetVisibilityFromParameters(string parameters)
        {
            if (string.IsNullOrWhiteSpace(parameters))
                return true;
            string[] parms = parameters.Split(",".ToArray());
            foreach (string s in parms)
            {
                if (s.StartsWith("Visible:"))
                {
                    // Only "False" or "false" at the start of the value hides the channel;
                    // "FALSE", "0" or "no" leave it visible, and any single hiding entry wins over
                    // others.
                    if (s.Remove(0, "Visible:".Length).StartsWith("False") || s.Remove(0, "Visible:".Length).StartsWith("false"))
                        return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Reads "Color:" as 8 hex digits in AARRGGBB order, as GetStringFromBrush writes them, and
        /// passes them to FromArgb as (A,R,G,B). Shorter values give null, and non-hex text throws.
        /// </summary>
        public static Brush GetColorFromParameters(string parameters)
        {
            if (string.IsNullOrWhiteSpace(parameters))
                return null;
            string[] parms = parameters.Split(",".ToArray());
            foreach (string s in parms)
            {
                if (s.StartsWith("Color:"))
                {
                    string val = s.Remove(0, "Color:".Length);
                    // Only the first eight characters are read, so anything after them is ignored;
                    // a shorter entry is skipped and a later "Color:" entry may still match.
                    if (val.Length >= 8)
                    {
                        int alpha = (int)(Convert.ToInt64(val.Substring(0, 2), 16));
                        int red = (int)Convert.ToInt64(val.Substring(2, 2), 16);
                        int green = (int)Convert.ToInt64(val.Substring(4, 2), 16);
                        int blue = (int)Convert.ToInt64(val.Substring(6, 2), 16);
                        SolidColorBrush br4 = new SolidColorBrush(Color.FromArgb((byte)alpha, (byte)red, (byte)green, (byte)blue));
                        return br4;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Succeeds only when the parameters contain "Total" as a substring, a non-blank
        /// "SourceChannel:" and a non-blank "SourceUnit:". The out values are filled as each step
        /// passes, so on false totalSrcChannel may already hold a value.
        /// </summary>
        public static bool CheckAndGetTotalizerParameters(string[] parameters, out string totalSrcChannel, out string unitIn)
        {
            totalSrcChannel = "";
            unitIn = "";
            if (GetFromParameters(parameters, "Total", OutputValueTypes.t_empty, out object obj))
            {
                if (GetFromParameters(parameters, "SourceChannel:", OutputValueTypes.t_string, out obj))
                {
                    totalSrcChannel = (string)obj;
                    if (GetFromParameters(parameters, "SourceUnit:", OutputValueTypes.t_string, out obj))
                    {
                        unitIn = (string)obj;
                        return true;
                    }
                }
            }
            return false;
        }
        /// <summary>
        /// Reads the Modbus settings in a fixed chain: "M_ID:", "M_F:" (must equal a
        /// ModbusFunctions value), "M_R:" and "DataType:" (must equal a DataTypes name exactly).
        /// The first missing or unmatched item returns false, with the later outs still at their
        /// defaults of -1, ReadInputRegister and int16.
        /// "Modbus,M_ID:1,M_F:4,M_R:100,DataType:int16" succeeds when 4 is a ModbusFunctions value.
        /// </summary>
        public static bool CheckAndGetModbusParameters(string[] parameters, out int modbusUnitID, out ChannelListType.ModbusFunctions modbusFunction, out int modbusRegNr, out ChannelListType.DataTypes modbusDatatype)
        {
            modbusRegNr = -1;
            modbusUnitID = -1;
            modbusFunction = ChannelListType.ModbusFunctions.ReadInputRegister;
            modbusDatatype = ChannelListType.DataTypes.int16;

            if (GetFromParameters(parameters, "M_ID:", OutputValueTypes.t_int, out object obj))
            {
                modbusUnitID = (int)obj;
                if (GetFromParameters(parameters, "M_F:", OutputValueTypes.t_int, out obj))
                {
                    bool found = false;
                    ChannelListType.ModbusFunctions[] modbusFunctions = (ChannelListType.ModbusFunctions[])Enum.GetValues(typeof(ChannelListType.ModbusFunctions));
                    foreach (ChannelListType.ModbusFunctions t in modbusFunctions)
                    {
                        if ((int)t == (int)obj)
                        {
                            modbusFunction = t;
                            found = true;
                        }
                    }
                    if (found)
                    {
                        if (GetFromParameters(parameters, "M_R:", OutputValueTypes.t_int, out obj))
                        {
                            modbusRegNr = (int)obj;
                            if (GetFromParameters(parameters, "DataType:", OutputValueTypes.t_string, out obj))
                            {
                                found = false;
                                ChannelListType.DataTypes[] dataTypes = (ChannelListType.DataTypes[])Enum.GetValues(typeof(ChannelListType.DataTypes));
                                foreach (ChannelListType.DataTypes t in dataTypes)
                                {
                                    if (t.ToString() == (string)obj)
                                    {
                                        modbusDatatype = t;
                                        found = true;
                                    }
                                }
                                if (found)
                                    return true;
                            }
                        }
                    }
                }

            }
            return false;
        }

        /// <summary>
        /// A channel is a counter when any entry contains "Counter"; "Bidirectional" anywhere then
        /// makes it two-way. "Counter,Bidirectional" gives true with bidirectional true, while
        /// "Bidirectional" alone gives false.
        /// </summary>
        public static bool CheckIfIsCounter(string[] parameters, out bool bidirectional)
        {
            bidirectional = false;
            if (GetFromParameters(parameters, "Counter", OutputValueTypes.t_empty, out object obj))
            {
                if (GetFromParameters(parameters, "Bidirectional", OutputValueTypes.t_empty, out obj))
                {
                    bidirectional = true;
                }
                obj = null;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Reads the second output condition from keywords ending in "2"; SourceUnitID2 and
        /// SourceChannel2 are both required here. An "OutputMode2:" number that matches no
        /// OutputWorkModes value leaves workMode Manual, which returns true without thresholds;
        /// GreaterThan needs MinThreshold2, SmallerThan needs MaxThreshold2 and Window needs both.
        /// </summary>
        public static bool CheckIfOutputCondition2(string[] parameters, out string sourceUnit, out string sourceChannel, out ChannelListType.OutputWorkModes workMode, out double minThreshold, out double maxThreshold)
        {
            sourceUnit = "";
            sourceChannel = "";
            workMode = ChannelListType.OutputWorkModes.Manual;
            minThreshold = 0;
            maxThreshold = 0;

            if (GetFromParameters(parameters, "SourceUnitID2:", OutputValueTypes.t_string, out object obj))
            {
                sourceUnit = (string)obj;
                if (GetFromParameters(parameters, "SourceChannel2:", OutputValueTypes.t_string, out obj))
                {
                    sourceChannel = (string)obj;
                    if (GetFromParameters(parameters, "OutputMode2:", OutputValueTypes.t_int, out obj))
                    {
                        ChannelListType.OutputWorkModes[] workModes = (ChannelListType.OutputWorkModes[])Enum.GetValues(typeof(ChannelListType.OutputWorkModes));
                        foreach (ChannelListType.OutputWorkModes t in workModes)
                        {
                            if ((int)t == (int)obj)
                            {
                                workMode = t;
                            }
                        }
                        // A mode other than these four returns false.
                        if (workMode == ChannelListType.OutputWorkModes.Manual)
                            return true;
                        else if (workMode == ChannelListType.OutputWorkModes.GreaterThan)
                        {
                            if (GetFromParameters(parameters, "MinThreshold2:", OutputValueTypes.t_double, out obj))
                            {
                                minThreshold = (double)obj;
                                return true;
                            }
                        }
                        else if (workMode == ChannelListType.OutputWorkModes.SmallerThan)
                        {
                            if (GetFromParameters(parameters, "MaxThreshold2:", OutputValueTypes.t_double, out obj))
                            {
                                maxThreshold = (double)obj;
                                return true;
                            }
                        }
                        else if (workMode == ChannelListType.OutputWorkModes.Window)
                        {
                            if (GetFromParameters(parameters, "MinThreshold2:", OutputValueTypes.t_double, out obj))
                            {
                                minThreshold = (double)obj;
                                if (GetFromParameters(parameters, "MaxThreshold2:", OutputValueTypes.t_double, out obj))
                                {
                                    maxThreshold = (double)obj;
                                    return true;
                                }
                            }
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Same rules as CheckIfOutputCondition2 with the "3" keywords; ReadChannelList calls it
        /// only when both Operator and Operator2 are above 0.
        /// </summary>
        public static bool CheckIfOutputCondition3(string[] parameters, out string sourceUnit, out string sourceChannel, out ChannelListType.OutputWorkModes workMode, out double minThreshold, out double maxThreshold)
        {
            sourceUnit = "";
            sourceChannel = "";
            workMode = ChannelListType.OutputWorkModes.Manual;
            minThreshold = 0;
            maxThreshold = 0;

            if (GetFromParameters(parameters, "SourceUnitID3:", OutputValueTypes.t_string, out object obj))
            {
                sourceUnit = (string)obj;
                if (GetFromParameters(parameters, "SourceChannel3:", OutputValueTypes.t_string, out obj))
                {
                    sourceChannel = (string)obj;
                    if (GetFromParameters(parameters, "OutputMode3:", OutputValueTypes.t_int, out obj))
                    {
                        ChannelListType.OutputWorkModes[] workModes = (ChannelListType.OutputWorkModes[])Enum.GetValues(typeof(ChannelListType.OutputWorkModes));
                        foreach (ChannelListType.OutputWorkModes t in workModes)
                        {
                            if ((int)t == (int)obj)
                            {
                                workMode = t;
                            }
                        }
                        if (workMode == ChannelListType.OutputWorkModes.Manual)
                            return true;
                        else if (workMode == ChannelListType.OutputWorkModes.GreaterThan)
                        {
                            if (GetFromParameters(parameters, "MinThreshold3:", OutputValueTypes.t_double, out obj))
                            {
                                minThreshold = (double)obj;
                                return true;
                            }
                        }
                        else if (workMode == ChannelListType.OutputWorkModes.SmallerThan)
                        {
                            if (GetFromParameters(parameters, "MaxThreshold3:", OutputValueTypes.t_double, out obj))
                            {
                                maxThreshold = (double)obj;
                                return true;
                            }
                        }
                        else if (workMode == ChannelListType.OutputWorkModes.Window)
                        {
                            if (GetFromParameters(parameters, "MinThreshold3:", OutputValueTypes.t_double, out obj))
                            {
                                minThreshold = (double)obj;
                                if (GetFromParameters(parameters, "MaxThreshold3:", OutputValueTypes.t_double, out obj))
                                {
                                    maxThreshold = (double)obj;
                                    return true;
                                }
                            }
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Reads the main output condition of a ModbusOutput channel. It needs an entry containing
        /// "ModbusOutput" and an "OutputMode:" equal to an OutputWorkModes value; "Latch" anywhere
        /// sets latch. dataType is never assigned after its default, so every call returns bit.
        /// </summary>
        public static bool CheckIfIsOutputAndGetParameters(string[] parameters, out string sourceUnit, out string sourceChannel, out ChannelListType.OutputWorkModes workMode, out ChannelListType.OutputStates outputState, out double minThreshold, out double maxThreshold, out ChannelListType.DataTypes dataType, out bool latch)
        {
            sourceUnit = "";
            sourceChannel = "";
            workMode = ChannelListType.OutputWorkModes.Manual;
            outputState = ChannelListType.OutputStates.NormalOpen;
            minThreshold = 0;
            maxThreshold = 0;
            dataType = ChannelListType.DataTypes.bit;
            bool found;
            latch = false;


            if (GetFromParameters(parameters, "ModbusOutput", OutputValueTypes.t_empty, out object obj))
            {
                if (GetFromParameters(parameters, "OutputMode:", OutputValueTypes.t_int, out obj))
                {
                    found = false;
                    ChannelListType.OutputWorkModes[] workModes = (ChannelListType.OutputWorkModes[])Enum.GetValues(typeof(ChannelListType.OutputWorkModes));
                    foreach (ChannelListType.OutputWorkModes t in workModes)
                    {
                        if ((int)t == (int)obj)
                        {
                            workMode = t;
                            found = true;
                        }
                    }
                    if (!found)
                        return false;

                    latch = GetFromParameters(parameters, "Latch", OutputValueTypes.t_empty, out obj);

                    // Manual outputs need nothing more: a missing or unmatched "NO_NC:" keeps
                    // NormalOpen and the result is true.
                    if (workMode == ChannelListType.OutputWorkModes.Manual)
                    {
                        if (GetFromParameters(parameters, "NO_NC:", OutputValueTypes.t_int, out obj))
                        {
                            found = false;
                            ChannelListType.OutputStates[] outputStates = (ChannelListType.OutputStates[])Enum.GetValues(typeof(ChannelListType.OutputStates));
                            foreach (ChannelListType.OutputStates t in outputStates)
                            {
                                if ((int)t == (int)obj)
                                {
                                    outputState = t;
                                    found = true;
                                }
                            }
                        }
                        else
                            outputState = ChannelListType.OutputStates.NormalOpen;
                        return true;
                    }

                    // For the other modes SourceUnitID is optional, but SourceChannel and a
                    // "NO_NC:" matching an OutputStates value are required; then GreaterThan needs
                    // MinThreshold, SmallerThan needs MaxThreshold and Window needs both. Outs
                    // filled before a failing step keep their values when false is returned.
                    if (GetFromParameters(parameters, "SourceUnitID:", OutputValueTypes.t_string, out obj))
                        sourceUnit = (string)obj;
                    else sourceUnit = "";

                    if (GetFromParameters(parameters, "SourceChannel:", OutputValueTypes.t_string, out obj))
                    {
                        sourceChannel = (string)obj;

                        if (GetFromParameters(parameters, "NO_NC:", OutputValueTypes.t_int, out obj))
                        {
                            found = false;
                            ChannelListType.OutputStates[] outputStates = (ChannelListType.OutputStates[])Enum.GetValues(typeof(ChannelListType.OutputStates));
                            foreach (ChannelListType.OutputStates t in outputStates)
                            {
                                if ((int)t == (int)obj)
                                {
                                    outputState = t;
                                    found = true;
                                }
                            }
                            if (found)
                            {
                                if (workMode == ChannelListType.OutputWorkModes.Manual)
                                    return true;
                                else if (workMode == ChannelListType.OutputWorkModes.GreaterThan)
                                {
                                    if (GetFromParameters(parameters, "MinThreshold:", OutputValueTypes.t_double, out obj))
                                    {
                                        minThreshold = (double)obj;
                                        return true;
                                    }
                                }
                                else if (workMode == ChannelListType.OutputWorkModes.SmallerThan)
                                {
                                    if (GetFromParameters(parameters, "MaxThreshold:", OutputValueTypes.t_double, out obj))
                                    {
                                        maxThreshold = (double)obj;
                                        return true;
                                    }
                                }
                                else if (workMode == ChannelListType.OutputWorkModes.Window)
                                {
                                    if (GetFromParameters(parameters, "MinThreshold:", OutputValueTypes.t_double, out obj))
                                    {
                                        minThreshold = (double)obj;
                                        if (GetFromParameters(parameters, "MaxThreshold:", OutputValueTypes.t_double, out obj))
                                        {
                                            maxThreshold = (double)obj;
                                            return true;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Scaling is kept as text: a non-blank "Scaling:" wins, otherwise a numeric "Factor:" is
        /// turned back into a string with ',' replaced by '.', because double.ToString follows the
        /// current culture; 2.5 under a comma-decimal culture prints "2,5" and is stored as "2.5".
        /// With neither entry scaling stays "1". Offset comes from "Offset:" and defaults to 0.
        /// </summary>
        public static void GetFactorAndScalingFromParameters(string[] parameters, out double offset, out string scaling)
        {
            offset = 0;
            scaling = "1";

            if (GetFromParameters(parameters, "Scaling:", OutputValueTypes.t_string, out object obj))
            {
                scaling = (string)obj;
            }
            else if (GetFromParameters(parameters, "Factor:", OutputValueTypes.t_double, out obj))
            {
                scaling = ((double)obj).ToString().Replace(',', '.');
            }
            if (GetFromParameters(parameters, "Offset:", OutputValueTypes.t_double, out obj))
            {
                offset = (double)obj;
            }
        }
        /// <summary>
        /// Numeric counterpart: factor defaults to 1 and offset to 0, and "Scaling:" entries are
        /// not looked at.
        /// </summary>
        public static void GetFactorAndOffsetFromParameters(string[] parameters, out double offset, out double factor)
        {
            offset = 0;
            factor = 1;

            if (GetFromParameters(parameters, "Factor:", OutputValueTypes.t_double, out object obj))
            {
                factor = (double)obj;
            }
            if (GetFromParameters(parameters, "Offset:", OutputValueTypes.t_double, out obj))
            {
                offset = (double)obj;
            }
        }

        /// <summary>
        /// Returns the first "Filter:" value that is a non-negative integer; negative or
        /// non-numeric entries are skipped and 0 is the default, so "Filter:-1,Filter:5" gives 5.
        /// </summary>
        public static int GetFilterValue(string parameters)
        {
            if (string.IsNullOrWhiteSpace(parameters))
                return 0;
            string[] parms = parameters.Split(",".ToArray());
            foreach (string s in parms)
            {
                if (s.StartsWith("Filter:"))
                {
                    int val = 0;
                    if (int.TryParse(s.Remove(0, "Filter:".Length), out val))
                    {
                        if (val >= 0)
                            return val;
                    }
                }
            }
            return 0;
        }

        /// <summary>
        /// Produces AARRGGBB with two digits per component, for example A=255, R=0, G=16, B=1 gives
        /// "FF001001". GetColorFromParameters reads the same order back.
        /// </summary>
        public static string GetStringFromBrush(Brush color) // converts from RGB to ARGB
        {
            string A = ((Color)color.GetValue(SolidColorBrush.ColorProperty)).A.ToString("X");
            string RR = ((Color)color.GetValue(SolidColorBrush.ColorProperty)).R.ToString("X");
            string GG = ((Color)color.GetValue(SolidColorBrush.ColorProperty)).G.ToString("X");
            string BB = ((Color)color.GetValue(SolidColorBrush.ColorProperty)).B.ToString("X");

            // ToString("X") drops leading zeros, so a value below 16 gets a '0' prefix: 10 becomes
            // "A" and then "0A".
            if (A.Length == 1)
                A = "0" + A;
            if (RR.Length == 1)
                RR = "0" + RR;
            if (GG.Length == 1)
                GG = "0" + GG;
            if (BB.Length == 1)
                BB = "0" + BB;

            return A + RR + GG + BB;
        }

        /// <summary>
        /// Check individual word for weird characters.
        /// </summary>
        /// <param name="stringToCheck"></param>
        /// <param name="errorMessage"></param>
        /// <returns></returns>
        public static bool CheckStringInChannelList(string stringToCheck, LngDictionary dictionary, out string errorMessage)
        {
            // This forbidden set is wider than the one in CheckChannelListText and
            // CheckChannelList: it also bans '/', ',', '-', ';', '(', ')', '#' and '%'. The first
            // bad character stops the scan and is reported with the whole string in a translated
            // message; an empty string passes.
            string notAllowed = "/,-;()<>.?[]{}':!@#$%^&*|\"\\~+=";
            errorMessage = "";
            string str = stringToCheck;
            for (int i = 0; i < str.Length; i++)
            {
                char ch = str[i];
                if (notAllowed.Contains(ch))
                {
                    errorMessage = $"{dictionary.Translate("IllegalCharacter")}: '{ch}' => {stringToCheck}";
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Check text in commentBox.
        /// </summary>
        /// <param name="text"></param>
        /// <returns></returns>
        public static bool CheckChannelListText(string text)
        {
            // Each non-comment line must have a first field free of the characters below, at least
            // two fields with a non-blank name and unit, and a name not already used when compared
            // in lower case. Only the first field's characters are checked. Unlike
            // CheckChannelList, text holding only comments passes.
            if (string.IsNullOrWhiteSpace(text))
                return false;

            List<string> names = new List<string>();

            string notAllowed = "<>.?[]{}':!@$^&*|\"\\~+=";
            // Lines are split on Environment.NewLine only, so text using a different line ending
            // is checked as one line.
            string[] lines = text.Split(new string[] { Environment.NewLine }, StringSplitOptions.None);
            char[] separators = ";".ToArray();
            foreach (string line in lines)
            {
                // Skip comments
                if (!line.StartsWith("//") && !string.IsNullOrWhiteSpace(line))
                {
                    string[] split = line.Split(separators);
                    string name = split[0];

                    // Weird characters check
                    for (int i = 0; i < name.Length; i++)
                    {
                        char ch = name[i];
                        if (notAllowed.Contains(ch))
                            return false;
                    }

                    // Format checks
                    if (split.Length < 2)
                        return false;
                    if (string.IsNullOrWhiteSpace(split[0]) || string.IsNullOrWhiteSpace(split[1]))
                        return false;

                    // Duplicate checks
                    if (names.FindIndex(x => x == split[0].ToLower()) != -1)
                        return false;
                    // Names are stored lower-cased so "Flow" and "flow" count as duplicates.
                    names.Add(split[0].ToLower());
                }
            }
            return true;
        }

        /// <summary>
        /// Check entire underlying file.
        /// </summary>
        /// <param name="filePath"></param>
        /// <param name="dictionary"></param>
        /// <param name="errorMessage"></param>
        /// <returns></returns>
        public bool CheckChannelList(string filePath, LngDictionary dictionary, out string errorMessage)
        {
            // Applies the same rules as CheckChannelListText to a file and returns a translated
            // message for the first failure. A missing file and a file with no channel lines both
            // fail; read errors are not caught and reach the caller.
            string notAllowed = "<>.?[]{}':!@$^&*|\"\\~+=";
            if (!File.Exists(filePath))
            {
                errorMessage = $"'{filePath}' {dictionary.Translate("doesNotExist")}!";
                return false;
            }

            List<string> names = new List<string>();
            char[] separators = ";".ToArray();
            using (StreamReader reader = new StreamReader(filePath))
            {
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    // Skip comments
                    if (!line.StartsWith("//") && !string.IsNullOrWhiteSpace(line))
                    {
                        string[] split = line.Split(separators);
                        string name = split[0];

                        // Weird characters check
                        for (int i = 0; i < name.Length; i++)
                        {
                            char ch = name[i];
                            if (notAllowed.Contains(ch))
                            {
                                errorMessage = $"{dictionary.Translate("IllegalCharacter")}: '{ch}' => {split[0]}";
                                return false;
                            }
                        }

                        // Format checks
                        if (split.Length < 2)
                        {
                            errorMessage = dictionary.Translate("ErrorInLine") + ": " + line;
                            return false;
                        }
                        if (string.IsNullOrWhiteSpace(split[0]) || string.IsNullOrWhiteSpace(split[1]))
                        {
                            errorMessage = dictionary.Translate("ErrorInLine") + ": " + line;
                            return false;
                        }

                        // Duplicate checks
                        if (names.FindIndex(x => x == split[0].ToLower()) != -1)
                        {
                            errorMessage = dictionary.Translate("DuplicateChannelName") + ": " + split[0];
                            return false;
                        }
                        names.Add(split[0].ToLower());
                    }
                }
            }
            if (names.Count == 0)
            {
                errorMessage = dictionary.Translate("ChannelListIsEmpty");
                return false;
            }
            errorMessage = "";
            return true;
        }

        /// <summary>
        /// Orders units by name, then by id when names are equal, using string.CompareTo, which is
        /// culture-aware; names and ids must be non-null or the comparison throws.
        /// </summary>
        public void SortByName(List<UnitListType> unitList)
        {
            unitList.Sort(delegate (UnitListType unit1, UnitListType unit2)
            {
                if (unit1.name != unit2.name)
                    return unit1.name.CompareTo(unit2.name);
                return unit1.id.CompareTo(unit2.id);
            });
        }

        /// <summary>
        /// Saves unitList to file.
        /// </summary>
        /// <param name="unitList"></param>
        /// <returns></returns>
        public bool WriteToFile(string filePath, List<UnitListType> unitList)
        {
            // Rebuilds the unit file from unitList in the layout ReadFromFile reads and overwrites
            // filePath as UTF-16. Write errors are not caught, so the true result only means the
            // method returned normally.
            string fileText = "";
            foreach (UnitListType unit in unitList)
            {
                string newLine = "";
                Connections conn = GetConnection(unit.connectionType);
                Protocols prot = GetProtocol(unit.protocol);

                newLine = unit.connectionType + ";" + unit.id + ";";
                // The protocol starts the comma-separated connection field, as ReadFromFile
                // expects at connection[0].
                newLine += unit.protocol + ",";

                if (conn == Connections.ETH)
                {
                    newLine += unit.ethIP + ",";

                    if (prot == Protocols.ABPLC)
                    {
                        // The PLC path's commas become '_' so it stays a single entry; entries 2
                        // and 3 are then path and CPU type name.
                        newLine += unit.PlcPath.Replace(",", "_") + "," + unit.CpuType.ToString() + ",";
                    }
                    else if (prot == Protocols.MPC)
                    {
                        // MPC writes exactly one port, so ethPorts must hold at least one; the
                        // entry order matches ReadFromFile's indices 2 to 5.
                        newLine += unit.ethPorts[0].ToString() + "," + unit.MPCUnit + "," + unit.MPCUnitIndex.ToString()
                             + "," + unit.MPCUnitSystem.ToString();
                    }
                    else
                    {
                        // Each port gets a trailing comma, and ReadFromFile skips the resulting
                        // blank entry. For Ascii the format and separator follow the ports, which
                        // the reader takes as the last two entries.
                        foreach (int port in unit.ethPorts)
                            newLine += port.ToString() + ",";
                    }
                    if (prot == Protocols.Ascii)
                        newLine += ConvertFormatToFile(unit.timeFormat) + "," + ComConvert.GetSeparatorName(unit.separatorString);
                }
                else if (conn == Connections.COM)
                {
                    // COM entries follow ReadFromFile's order: port, baud rate, data bits, parity,
                    // stop bits, plus time format and separator for Ascii.
                    if (prot == Protocols.Ascii)
                        newLine += unit.comPortName + "," + unit.comPortBaudRate.ToString() + "," + unit.comPortDataBits.ToString()
                            + "," + unit.comPortParity.ToString() + "," + ComConvert.StopBitsToString(unit.comPortStopBits) + ","
                            + ConvertFormatToFile(unit.timeFormat) + "," + ComConvert.GetSeparatorName(unit.separatorString);
                    else
                        newLine += unit.comPortName + "," + unit.comPortBaudRate.ToString() + "," + unit.comPortDataBits.ToString()
                            + "," + unit.comPortParity.ToString() + "," + ComConvert.StopBitsToString(unit.comPortStopBits) + ",";
                }
                newLine += ";";
                newLine += unit.manufacturer + ";" + unit.name + ";" + unit.channelListFilename + ";" + unit.nameUser + ";";
                // Timeout is always written; AsciiTimeout only when positive, so the reader's
                // default of -1, or a 0, is not saved.
                newLine += TIMEOUT + unit.timeout.ToString() + ",";
                if (unit.dataTimeout > 0)
                    newLine += ASCII_TIMEOUT + unit.dataTimeout.ToString() + ",";
                fileText += newLine + Environment.NewLine;
            }
            File.WriteAllText(filePath, fileText, Encoding.Unicode);
            return true;
        }

        public void SortByID(List<UnitListType> list) { }

        /// <summary>
        /// Choices per connection type; each protocol name lower-cases to one GetProtocol
        /// recognizes, such as "mCTU" to "mctu" and "modbusRTU" to "modbusrtu", and the connection
        /// texts match GetConnection.
        /// </summary>
        public static string[] connectionsTexts = new string[] { "COM", "ETH" };
        public static string[] protocolsETHTexts = new string[] { "ascii", "goes", "modbusTCP", "WITS", "mCTU", "ABPLC", "MPC" };
        public static string[] protocolsCOMTexts = new string[] { "ascii", "modbusAscii", "modbusRTU", "WITS" };
        public static string[] mpcUnitTypes = new string[] { "Combined", "Pump", "BoostPump", "Opta", "MissileValveControl", "AcidPump" };

        /// <summary>
        /// Reads id;text pairs: a line counts only with exactly two ';' fields and an integer first
        /// field, and the text returned by the dictionary's ExcludeTranslation, called with "" as
        /// the second argument, must be non-blank. A missing file gives an empty list, and on a
        /// read error the entries collected so far are returned. Comment lines drop out because
        /// "//" is not an integer, and duplicate ids are kept.
        /// </summary>
        public static List<ValueTextType> GetTextList(string filepath, LngDictionary dictionary)
        {
            List<ValueTextType> textList = new List<ValueTextType>();

            if(File.Exists(filepath))
            {
                try
                {
                    using (StreamReader reader = new StreamReader(filepath))
                    {
                        string line;
                        while ((line = reader.ReadLine()) != null)
                        {
                            string[] split = line.Split(";".ToArray());
                            if (split.Length == 2)
                            {
                                int id;
                                if(int.TryParse(split[0], out id))
                                {
                                    // found id now found string
                                    string text = dictionary.ExcludeTranslation(split[1], "");
                                    if(!string.IsNullOrWhiteSpace(text))
                                    {
                                        // Add an item to the list
                                        ValueTextType newText = new ValueTextType();
                                        newText.value = id;
                                        newText.text = text;
                                        textList.Add(newText);
                                    }
                                }
                            }
                        }
                    }
                }
                catch
                {
                    return textList;
                }
            }
            return textList;
        }
    }
}
