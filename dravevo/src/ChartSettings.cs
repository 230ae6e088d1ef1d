/*
 * Defines serializable settings for charts, digital value displays and alarms. ChartSettings wraps
 * a ChartViewSettingsType, whose per-theme colours live in private four-slot arrays indexed by
 * colorThemeInt. After the theme number changes, the same colour property reads and writes a
 * different slot. Series, axes, value boxes and the X axis are nested settings objects. Colours
 * are stored as SerializedColor, which converts implicitly to and from the WPF Color. Many options
 * are plain ints whose meaning is given only by their inline comments.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using System.Windows.Controls;

namespace dravevo
{
    /// <summary>
    /// Only settings is created by the constructor; isVisible starts false.
    /// </summary>
    [Serializable]
    public class ChartSettings
    {
        public bool isVisible { get; set; }
        public ChartViewSettingsType settings { get; set; }

        public ChartSettings()
        {
            settings = new ChartViewSettingsType();
        }
    }

    /// <summary>
    /// Neither member is created here, so both start null until assigned.
    /// </summary>
    [Serializable]
    public class ImexExportSettingsType
    {
        public DataExportOptionsType dataExportOptions { get; set; }
        public ExportDataFilterType exportDataFilter { get; set; }
    }

    /// <summary>
    /// The label colour uses the same one-slot-per-theme pattern as ChartViewSettingsType.
    /// </summary>
    [Serializable]
    public class DigitalViewSettingsType
    {
        public int colorThemeInt { get; set; }
        /// <summary>
        /// There is one slot per colour theme, so colorThemeInt must be 0–3 before labelsColor is
        /// read or written; otherwise the array access throws.
        /// </summary>
        private SerializedColor[] _labelsColor = new SerializedColor[4];
        public bool showLabels { get; set; }
        public int labelsFontSize { get; set; }
        /// <summary>
        /// A theme slot that was never set reads as default(SerializedColor), with all four bytes
        /// zero, which is fully transparent black.
        /// </summary>
        public SerializedColor labelsColor { get => _labelsColor[colorThemeInt]; set => _labelsColor[colorThemeInt] = value; }
        /// <summary>
        /// Not created here; valueBoxes is null until assigned.
        /// </summary>
        public List<ValueBoxViewType> valueBoxes { get; set; }
        public double boxSize { get; set; }
        public double gaugeSize { get; set; }
        public int boxStyle { get; set; }
    }

    /// <summary>
    /// Holds one tag's limits; the min and max alarms are enabled independently, and each has its
    /// own sound flag.
    /// </summary>
    [Serializable]
    public class AlarmSettingsType
    {
        public string tag { get; set; }
        public bool minAlarmEnabled { get; set; }
        public double valueMin { get; set; }
        public bool minSoundEnabled { get; set; }
        public bool maxAlarmEnabled { get; set; }
        public double valueMax { get; set; }
        public bool maxSoundEnabled { get; set; }
    }

    [Serializable]
    public class ChartViewSettingsType
    {
        public int colorThemeInt { get; set; }
        /// <summary>
        /// Each of these five arrays holds one colour per theme. Its public property indexes it
        /// with colorThemeInt, so colorThemeInt must stay within 0–3 or any colour access throws.
        /// </summary>
        private SerializedColor[] _axisXTitleColor = new SerializedColor[4];
        private SerializedColor[] _axisXLabelsColor = new SerializedColor[4];
        private SerializedColor[] _axesYTitleColor = new SerializedColor[4];
        private SerializedColor[] _axesYLabelsColor = new SerializedColor[4];
        private SerializedColor[] _legendLabelsColor = new SerializedColor[4];
        public int axesStyle { get; set; } //0 prime, 1 normal, 2 stacked, 3 overlay
        public int axesAutoPlacementMode { get; set; } // 0 - ascending cathegories, 1 - descending cathegories, 2 - ascending range, 3 - descending range, 4 - ascending Medians, 5 - descending Medians
        public int axisXFormat { get; set; } // 0 - h:m:s, 1 - ff.
        /// <summary>
        /// Setting a colour while colorThemeInt is 1 writes only slot 1; switching back to 0 reads
        /// slot 0's colour again.
        /// </summary>
        public SerializedColor axisXTitleColor { get => _axisXTitleColor[colorThemeInt]; set => _axisXTitleColor[colorThemeInt] = value; }
        public int axisXTitleFontSize { get; set; }
        public SerializedColor axisXLabelsColor { get => _axisXLabelsColor[colorThemeInt]; set => _axisXLabelsColor[colorThemeInt] = value; }
        public int axisXLabelsFontSize { get; set; }
        public SerializedColor axesYTitleColor { get => _axesYTitleColor[colorThemeInt]; set => _axesYTitleColor[colorThemeInt] = value; }
        public int axesYTitleFontSize { get; set; }
        public SerializedColor axesYLabelsColor { get => _axesYLabelsColor[colorThemeInt]; set => _axesYLabelsColor[colorThemeInt] = value; }
        public int axesYLabelsFontSize { get; set; }
        public SerializedColor legendLabelsColor { get => _legendLabelsColor[colorThemeInt]; set => _legendLabelsColor[colorThemeInt] = value; }
        public int legendLabelsFontSize { get; set; }
        public bool showLegend { get; set; }
        public bool showAxisXName { get; set; }
        public bool showXGrid { get; set; }
        public bool showYGrid { get; set; }
        public int legendPosition { get; set; } // 0 - Horizontal, 1 - Vertical
        public int legendNumberOfColumns { get; set; }

        /// <summary>
        /// series, axes and axisX are not created here and stay null until assigned.
        /// </summary>
        public List<LineViewSettingsType> series { get; set; }//linie
        public List<AxisSettingsType> axes { get; set; }//osie wykresu
        public AxisSettingsType2 axisX { get; set; }// os X wykresu

        public bool showGridStrips { get; set; }
        public bool showValueAtMouseCoords { get; set; }
        public int DigitalViewStyle { get; set; } //0-normal, 1-circular
        public bool ShowEvents { get; set; }
        public double[] EventListPosition { get; set; }
        public int EventAnnotationStyle { get; set; }
        public int AnnotationFontSize { get; set; }

        /// <summary>
        /// Not created here; HiddenSerieList is null until assigned.
        /// </summary>
        public List<string> HiddenSerieList { get; set; }


        public bool GaugeMode { get; set; }        
        public int ChartPlotStyle { get; set; } // in XY mode: 0 - lines, 1 - points

    }

    [Serializable]
    public class AxisSettingsType
    {
        public string name { get; set; }      
        public double scaleRangeMin { get; set; }
        public double scaleRangeMax { get; set; }
        public bool isAutoScalingEnabled { get; set; }
        public bool isMajorDivManual { get; set; }
        public double majorDiv { get; set; }      
        public bool logarithmicScale { get; set; }
        public bool lockRescaling { get; set; }
    }

    [Serializable]
    public class AxisSettingsType2
    {
        public bool axisXAutoScaling { get; set; }
        public double scaleRangeMin { get; set; }
        public double scaleRangeMax { get; set; }
        public bool axisXShowLastEnable { get; set; }
        public int axisXShowLast { get; set; }
        public bool logarithmicScale { get; set; }
        public bool durationMode { get; set; }//Duration, User can define if labels will show durations related to start point, or time of day with start point as 0
        public double durationModeOffset { get; set; }//Duration, User can define if labels will show durations related to start point, or time of day with start point as 0, time of day adjustment param, used to sync different data set
        public bool startPoint { get; set; }
        public double startPointOffset { get; set; }       
    }

    [Serializable]
    public class LineViewSettingsType
    {
        public string tag { get; set; }
        public SerializedColor lineColor { get; set; }
        public int lineThickness { get; set; }
    }

    [Serializable]
    public class ValueBoxViewType
    {
        public string tag { get; set; }
        public SerializedColor backgroundColor { get; set; }
        public SerializedColor textColor { get; set; }
    }

    /// <summary>
    /// Stores a colour as four plain public bytes in ARGB order, so it can be serialized where the
    /// WPF Color is used. The two implicit operators let either type be assigned to the other.
    /// </summary>
    [Serializable]
    public struct SerializedColor
    {
        public byte A;
        public byte R;
        public byte G;
        public byte B;

        public SerializedColor(byte a, byte r, byte g, byte b)
        {
            A = a;
            R = r;
            G = g;
            B = b;
        }
        /// <summary>
        /// Copies the colour's A, R, G and B bytes through the byte constructor.
        /// </summary>
        public SerializedColor(System.Windows.Media.Color color)
            : this(color.A, color.R, color.G, color.B)
        {
        }

        public static implicit operator SerializedColor(System.Windows.Media.Color color)
        {
            return new SerializedColor(color);
        }

        /// <summary>
        /// FromArgb rebuilds the colour from the same four bytes, so a colour passed through both
        /// conversions keeps its A, R, G and B values.
        /// </summary>
        public static implicit operator System.Windows.Media.Color(SerializedColor colour)
        {
            return System.Windows.Media.Color.FromArgb(colour.A, colour.R, colour.G, colour.B);
        }
    }
}
