/*
 * Defines the export filter, the export format options and the wireline display settings.
 * DataExportOptionsType keeps two parallel sets of format indexes: suffix 1 for Excel and suffix 2
 * for Document. The unsuffixed getters pick one set using the settingsType chosen at construction.
 * Construction builds a config path from MainData and loads both sets from that file; without a
 * path or file it falls back to SetDefaultValues. SaveSettings writes the whole object back to the
 * same path. The int options are indexes into the string arrays, which ExportData turns into
 * actual characters and patterns.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace dravevo
{
    [Serializable]
    public class ExportDataFilterType
    {
        /// <summary>
        /// Leaves every member at its type default: the flags are false, sampleDivider is 0, and
        /// both DateTimes are DateTime.MinValue.
        /// </summary>
        public ExportDataFilterType()
        {
        }

        /// <summary>
        /// Constructor to create the object with default values
        /// </summary>
        public ExportDataFilterType(bool getDefault)
        {
            // With false this matches the parameterless constructor. With true, the only real
            // change from the type defaults is that sampleDivider becomes 1 instead of 0.
            if (getDefault)
            {
                dateTimeEnabled = false;
                sampleFilterEnabled = false;
                sampleDivider = 1;
            }
        }

        public bool dateTimeEnabled { get; set; }
        public DateTime startDateTime { get; set; }
        public DateTime endDateTime { get; set; }

        public bool sampleFilterEnabled { get; set; }
        public int sampleDivider { get; set; }
        /// <summary>
        /// A public instance field listing the selectable divider values from 1 upward; it is
        /// separate from sampleDivider.
        /// </summary>
        public int[] sampleDividers = new int[] { 1, 2, 3, 4, 5, 10, 20, 30, 50, 60, 100, 200, 300, 500, 600, 1000, 3600 };
    }

    [Serializable]
    public class DataExportOptionsType
    {
        /// <summary>
        /// The one-argument form selects the Excel set.
        /// </summary>
        public DataExportOptionsType(MainData mainData)
        {
            settingsType = SettingsType.Excel;
            DataExportOptionsTypeInit(mainData, settingsType);
        }

        public DataExportOptionsType(MainData mainData, SettingsType settingsType)
        {
            this.settingsType = settingsType;

            DataExportOptionsTypeInit(mainData, settingsType);
        }

        private void DataExportOptionsTypeInit(MainData mainData, SettingsType settingsType)
        {
            // A null mainData leaves the path empty. LoadSettings and SaveSettings then both
            // return false, so such an object holds only defaults and is never written.
            if (mainData != null)
                SettingsFilepath = Path.Combine(mainData.mainDirectoryPath, mainData.configFolder, "edf.cfg");
            else
                SettingsFilepath = "";

            //Gets the settings from file
            if (!LoadSettings())
                SetDefaultValues();
        }

        public enum SettingsType { Excel, Document }

        private SettingsType settingsType;

        /// <summary>
        /// Reads the Excel digit count whatever settingsType is, and substitutes 3 when Digits1 is
        /// 0.
        /// </summary>
        public int DigitsPrograms {
            get {
                if (Digits1 != 0)
                    return Digits1;
                else
                    return 3;
            }
        }

        /// <summary>
        /// This getter and the four below return the suffix-1 value for Excel and the suffix-2
        /// value for any other type.
        /// </summary>
        public int Digits {
            get {
                if (settingsType == SettingsType.Excel)
                    return Digits1;
                else
                    return Digits2;
            }
        }

        public int DataSeparator {
            get {
                if (settingsType == SettingsType.Excel)
                    return DataSeparator1;
                else
                    return DataSeparator2;
            }
        }

        public int DecimalSeparator {
            get {
                if (settingsType == SettingsType.Excel)
                    return DecimalSeparator1;
                else
                    return DecimalSeparator2;
            }
        }

        public int DateTimeFormat {
            get {
                if (settingsType == SettingsType.Excel)
                    return DateTimeFormat1;
                else
                    return DateTimeFormat2;
            }
        }

        public int DateTimeSeparator {
            get {
                if (settingsType == SettingsType.Excel)
                    return DateTimeSeparator1;
                else
                    return DateTimeSeparator2;
            }
        }

        /// <summary>
        /// DataSeparator and DateTimeSeparator values index this array, so they must be 0–3;
        /// ExportData maps each name to its character.
        /// </summary>
        public string[] separators = new string[] { "semicolon", "tabulator", "comma", "space" };
        /// <summary>
        /// DateTimeFormat values index this array (0–9). ExportData resolves the first four names
        /// from the current culture; the rest are custom patterns whose [sep] is replaced with the
        /// chosen date-time separator.
        /// </summary>
        public string[] dateTimeFormats = new string[] { "dateAndTime", "dateAndTimeWithMs", "time", "timeWithMiliseconds", "H[sep]m[sep]s", "HH[sep]mm[sep]ss", "dd.MM.yyyy[sep]HH:mm:ss.fff", "dd.MM.yyyy[sep]HH:mm:ss", "MM/dd/yyyy[sep]HH:mm:ss.fff", "MM/dd/yyyy[sep]HH:mm:ss" };
        public string[] decimalSeparators = new string[] { "dot", "comma" };

        public int Digits1 { get; set; }
        public int DataSeparator1 { get; set; }
        public int DecimalSeparator1 { get; set; }
        public int DateTimeFormat1 { get; set; }
        public int DateTimeSeparator1 { get; set; }

        public int Digits2 { get; set; }
        public int DataSeparator2 { get; set; }
        public int DecimalSeparator2 { get; set; }
        public int DateTimeFormat2 { get; set; }
        public int DateTimeSeparator2 { get; set; }

        public int Digits3 { get; set; }
        public int defaultFormat { get; set; }
        public System.Text.Encoding encoding { get; set; }

        private string SettingsFilepath;

        public void SetDefaultValues()
        {
            // With these values both sets give tab-separated data, a tab between date and time,
            // the culture's general date-time pattern and a dot decimal separator. Only the digit
            // count differs: 3 for Excel and 5 for Document.
            Digits1 = 3;
            DataSeparator1 = 1;
            DateTimeFormat1 = 0;
            DateTimeSeparator1 = 1;
            DecimalSeparator1 = 0;

            Digits2 = 5;
            DataSeparator2 = 1;
            DateTimeFormat2 = 0;
            DateTimeSeparator2 = 1;
            DecimalSeparator2 = 0;
        }

        public bool SaveSettings()
        {
            // Without a path it returns false and writes nothing; otherwise it serializes this
            // whole object, including both sets.
            if (string.IsNullOrWhiteSpace(SettingsFilepath)) return false;

            Serialization.SerializeObject(SettingsFilepath, this);
            return true;
        }

        private bool LoadSettings()
        {
            if (string.IsNullOrWhiteSpace(SettingsFilepath)) return false;
            if (!File.Exists(SettingsFilepath)) return false;

            // Only the listed values are copied onto this instance; settingsType and
            // SettingsFilepath stay as constructed. A file saved under one type therefore also
            // serves the other.
            DataExportOptionsType ret = Serialization.DeserializeObject<DataExportOptionsType>(SettingsFilepath);
            Digits1 = ret.Digits1;
            DataSeparator1 = ret.DataSeparator1;
            DateTimeFormat1 = ret.DateTimeFormat1;
            DateTimeSeparator1 = ret.DateTimeSeparator1;
            DecimalSeparator1 = ret.DecimalSeparator1;

            Digits2 = ret.Digits2;
            DataSeparator2 = ret.DataSeparator2;
            DateTimeFormat2 = ret.DateTimeFormat2;
            DateTimeSeparator2 = ret.DateTimeSeparator2;
            DecimalSeparator2 = ret.DecimalSeparator2;

            Digits3 = ret.Digits3;
            defaultFormat = ret.defaultFormat;

            // encoding is not copied from the file. It becomes Encoding.Unicode (UTF-16) here when
            // unset, while the SetDefaultValues path leaves it null.
            if (encoding == null)
                encoding = System.Text.Encoding.Unicode;

            return true;
        }
    }

    [Serializable]
    public class WirelineSettingsType
    {
        public WirelineSettingsType()
        {
            WellboreVisible = true;
            WellTopMD = 0;
            WellBottomMD = 1000;
            InnerGaugeVisible = true;
            DiffModeTimeBaseSec = 1;
            // Arguments are: name, plus/minus range flag, range max, then enable/value pairs for
            // min alarm, min warning, max warning and max alarm. For Tension this gives range
            // 10000, with only max warning 8000 and max alarm 9000 enabled.
            GaugeTensionSettings = new GaugeSettingsType("Tension", false, 10000, false, 0, false, 0, true, 8000, true, 9000);
            GaugeDiffTensionSettings = new GaugeSettingsType("DifferentialTension", true, 1000, true, -900, true, -800, true, 800, true, 900);
            GaugeIncTensionSettings = new GaugeSettingsType("IncrementalTension", false, 1000, false, 0, false, 0, true, 800, true, 900);
            // Speed uses a plus/minus range of 10 with symmetric limits: warnings at -8 and 8,
            // alarms at -9 and 9.
            GaugeSpeedSettings = new GaugeSettingsType("Speed", true, 10, true, -9, true, -8, true, 8, true, 9);
           
            Zones = new List<ZoneType>();
            // Zones are begin/end ranges with a colour: red for 0–100 and 900–1000, yellow for
            // 100–200 and 800–900. Nothing covers 200–800.
            ZoneType z1 = new ZoneType(0, 100, System.Windows.Media.Colors.Red);
            Zones.Add(z1);
            ZoneType z2 = new ZoneType(100, 200, System.Windows.Media.Colors.Yellow);
            Zones.Add(z2);
            ZoneType z3 = new ZoneType(800, 900, System.Windows.Media.Colors.Yellow);
            Zones.Add(z3);
            ZoneType z4 = new ZoneType(900, 1000, System.Windows.Media.Colors.Red);
            Zones.Add(z4);
        }

        public double WellTopMD { get; set; }
        public double WellBottomMD { get; set; }

        [Serializable]
        public class GaugeSettingsType
        {
            /// <summary>
            /// The max warning and max alarm values are assigned in a different order from the
            /// parameter list, but each still lands in its matching property.
            /// </summary>
            public GaugeSettingsType(string name, bool rangePlusMinus, double rangeMax, bool minAlarmEnabled, double minAlarmValue, bool minWarningEnabled, double minWarningValue,
                bool maxWarningEnabled, double maxWarningValue, bool maxAlarmEnabled, double maxAlarmValue)
            {
                Name = name;
                RangeMax = rangeMax;
                RangePlusMinus = rangePlusMinus;
                MinAlarmEnabled = minAlarmEnabled;
                MinAlarmValue = minAlarmValue;
                MinWarningEnabled = minWarningEnabled;
                MinWarningValue = minWarningValue;
                MaxAlarmEnabled = maxAlarmEnabled;
                MaxAlarmValue = maxAlarmValue;
                MaxWarningEnabled = maxWarningEnabled;
                MaxWarningValue = maxWarningValue;


            }
            public String Name { get; set; }
            public bool RangePlusMinus { get; set; }
            public double RangeMax { get; set; }
            public bool MinAlarmEnabled { get; set; }
            public double MinAlarmValue { get; set; }
            public bool MinWarningEnabled { get; set; }
            public double MinWarningValue { get; set; }
            public bool MaxWarningEnabled { get; set; }
            public double MaxWarningValue { get; set; }
            public bool MaxAlarmEnabled { get; set; }
            public double MaxAlarmValue { get; set; }
        }

        public GaugeSettingsType GaugeTensionSettings { get; set; }
        public GaugeSettingsType GaugeDiffTensionSettings { get; set; }
        public GaugeSettingsType GaugeIncTensionSettings { get; set; }
        public GaugeSettingsType GaugeSpeedSettings { get; set; }

        public bool CalculateDiffTention { get; set; }
        public bool CalculateIncTention { get; set; }

        public bool Pressure1NotAvailable { get; set; }
        public bool Pressure2NotAvailable { get; set; }

        public bool IncrementalMode { get; set; }
        public double DiffModeTimeBaseSec { get; set; }
        public bool InnerGaugeVisible { get; set; }
        public bool WellboreVisible { get; set; }

        [Serializable]
        public class ZoneType
        {
            public ZoneType(double begin, double end, System.Windows.Media.Color color)
            {
                Begin = begin;
                End = end;
                // The cast uses SerializedColor's implicit conversion, which keeps the colour's
                // four ARGB bytes.
                Color = (SerializedColor)color;
            }

            public double Begin { get; set; }
            public double End { get; set; }
            public SerializedColor Color { get; set; }
        }


        public List<ZoneType> Zones { get; set; }      
    }
}
