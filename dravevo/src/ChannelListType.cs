using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace dravevo
{
    /// <summary>
    /// One channel of a unit's channel list file (line name;unit;nameUser;parameters, read by
    /// UnitList.ReadChannelList) and its live state while DataReaderPort reads the unit.
    /// </summary>
    public class ChannelListType
    {
        public enum TypeOfChannel
        {
            Standard,
            Modbus,
            ModbusOutput,
            WITS,
            mCTU,
            ABPLC,
            Total,
            ToSkip,
            Virtual
        }

        // Names are matched exactly against "DataType:" in the channel list files
        public enum DataTypes
        {
            bit,
            uint8,
            int16,
            uint16,
            int32,
            uint32,
            int32_2R,
            uint32_2R,
            real,
            real_2R,
            Memograph
        }

        // Values are the Modbus function codes: they are sent in the request and written as "M_F:<code>"
        public enum ModbusFunctions
        {
            ReadCoils = 1,
            ReadDiscreteInputs = 2,
            ReadHoldingRegister = 3,
            ReadInputRegister = 4,
            WriteSingleCoil = 5,
            WriteSingleRegister = 6
        }

        // Values are the output modes of the files ("OutputMode:<int>") and of the DMH device (0 = off).
        // Min, Max and MinMax name the same modes by the threshold they use.
        public enum OutputWorkModes
        {
            Manual = 0,
            GreaterThan = 1,
            SmallerThan = 2,
            Window = 3,
            Min = GreaterThan,
            Max = SmallerThan,
            MinMax = Window
        }

        // "NO_NC:<int>"
        public enum OutputStates
        {
            NormalOpen = 0,
            NormalClosed = 1
        }

        /// <summary>
        /// One point of a nonlinear scale: input X gives output Y.
        /// </summary>
        public class ScalingPoint
        {
            public double X { get; set; }
            public double Y { get; set; }
        }

        // From the file
        public string name = "";
        public string unit = "";
        public string nameUser = "";
        public string nameTranslated = "";
        public string parameters = "";
        public TypeOfChannel channelType = TypeOfChannel.Standard;
        public DataTypes DataType = DataTypes.real;

        public bool IsVisible = true;
        public bool IsCounter;
        public bool Bidirectional;
        public bool IsModbus;
        public bool IsWITS;
        public bool IsABPLC;
        public bool IsVirtual;
        public bool IsDMHTotal;
        public bool IsDMHOutput;
        public bool IgnoreNegative;
        public bool SwapBytesOn;
        public bool SwapRegistersOff;
        public bool LatchEnabled;
        public bool LatchActive;

        // Scaling: out = value * Factor + Offset, or the points of a nonlinear scale + Offset
        public double Offset;
        public double OffsetFromFile;
        public double Factor = 1;
        public List<ScalingPoint> ScalingPoints = new List<ScalingPoint>();
        public int Filter;
        public int FilterChannelList;

        private string scaling = "1";
        /// <summary>
        /// A number ("1.5") is the linear factor; a list "x1 y1 x2 y2 ..." gives the points of a
        /// nonlinear scale (Factor is then 1). Setting it derives Factor and ScalingPoints.
        /// </summary>
        public string Scaling
        {
            get { return scaling; }
            set
            {
                scaling = value;
                List<ScalingPoint> points = GetScalingPointsList(value);
                if (points != null)
                {
                    ScalingPoints = points;
                    Factor = 1;
                }
                else
                {
                    ScalingPoints = new List<ScalingPoint>();
                    double factor;
                    Factor = value != null && ConvertDouble.TryConvertToDouble(value, out factor) ? factor : 1;
                }
            }
        }

        // Modbus, WITS, DMH, ABPLC
        public int ModbusUnitId;
        public ModbusFunctions ModbusFunction = ModbusFunctions.ReadInputRegister;
        public int ModbusRegNr;
        public int BitPosition;
        public int Position = -1; // -1 = none
        public int WITSCode;
        public string MCTUChannel = "";
        public string ABPLCTag = "";
        public LibplctagWrapper.DataType.Types ABPLCDataType;
        public int DMHChannelNumber;
        public int DMHOutputChannelNumber;

        // Outputs: up to three conditions joined by Operator and Operator2
        public string OutputSrcUnit = "";
        public string OutputSrcChannel = "";
        public double OutputMinThreshold;
        public double OutputMaxThreshold;
        public OutputWorkModes WorkMode = OutputWorkModes.Manual;
        public string OutputSrcUnit2 = "";
        public string OutputSrcChannel2 = "";
        public double OutputMinThreshold2;
        public double OutputMaxThreshold2;
        public OutputWorkModes WorkMode2 = OutputWorkModes.Manual;
        public string OutputSrcUnit3 = "";
        public string OutputSrcChannel3 = "";
        public double OutputMinThreshold3;
        public double OutputMaxThreshold3;
        public OutputWorkModes WorkMode3 = OutputWorkModes.Manual;
        public int Operator;
        public int Operator2;
        public OutputStates OutputState = OutputStates.NormalOpen;

        // Totals: source channel and its unit "amount/time" (e.g. "m³/min")
        public string TotalSrcChannel = "";
        public string TotalSrcUnit = "";
        public int TotalSrcChannelIndex = -1;

        // Live values
        public double CurrentValue;
        public double PreviusValue;
        public double CurrentValueDifference;
        public double CurrentTimeDifference; // ms
        public DateTime CurrentValueDateTime;
        public DateTime PreviousValueDateTime;
        public double OutValue;
        public double OutValueNotFiltered;
        public bool IsValidValue;
        public bool NewDataReceived;

        /// <summary>
        /// Sets the value of a total or virtual channel.
        /// </summary>
        public void SetValue(double value)
        {
            CurrentValue = value;
            OutValueNotFiltered = value;
            OutValue = value;
        }

        /// <summary>
        /// Parses "x1 y1 x2 y2 ..." (invariant numbers) into points sorted by X. Gives null when the
        /// text is not a whole number of pairs or a number does not parse.
        /// </summary>
        public static List<ScalingPoint> GetScalingPointsList(string text)
        {
            if (string.IsNullOrWhiteSpace(text))
                return null;
            string[] split = text.Split(new char[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
            if (split.Length < 2 || split.Length % 2 != 0)
                return null;
            List<ScalingPoint> points = new List<ScalingPoint>();
            for (int i = 0; i < split.Length; i += 2)
            {
                double x, y;
                if (!double.TryParse(split[i], NumberStyles.Float, CultureInfo.InvariantCulture, out x)
                    || !double.TryParse(split[i + 1], NumberStyles.Float, CultureInfo.InvariantCulture, out y))
                    return null;
                points.Add(new ScalingPoint { X = x, Y = y });
            }
            // DataReaderPort interpolates between neighbours, so the points must rise in X
            return points.OrderBy(p => p.X).ToList();
        }
    }
}
