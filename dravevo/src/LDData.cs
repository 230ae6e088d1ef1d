/*
 * Stores saved window state: geometry, title and theme, job-name options, and settings objects for
 * each feature view. The constructor creates only channelList and eventLoggerSettings; every other
 * settings object stays null until assigned. The colorTheme setter copies the theme into the chart
 * and digital view settings, and titleColor reads and writes the colour slot for the current
 * theme. EventLoggerSettings turns four hide flags into per-event visibility through IsHidden and
 * ShowEvents; HorizontalLine and DataTableViewSettings are plain data holders.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using dct;
using Microsoft.SqlServer.Server;
using System.Drawing.Imaging;
using dravevo;

namespace dravevo
{
    /// <summary>
    /// Saved window layout persisted to .cfg files; WindowTemplates reads channelList back from
    /// these files.
    /// </summary>
    [Serializable]
    public class LDData
    {
        /// <summary>
        /// Defaults to 60 through the property initializer.
        /// </summary>
        public int WaitingForMACTimeout { get; set; } = 60;
        public int DMSVersion { get; set; }
        public DMSSettings dmsSettings { get; set; }
        public DataReaderSettings dataReaderSettings { get; set; }
        /// <summary>
        /// Created empty by the constructor, but the setter accepts null, so readers still need a
        /// null check.
        /// </summary>
        public List<ChannelViewType> channelList { get; set; }

 
        /// <summary>
        /// This object and the other settings objects below are left null by the constructor, so
        /// callers must assign or check them before use.
        /// </summary>
        public ChartViewSettingsType chartViewSettings { get; set; }
        public DigitalViewSettingsType digitalViewSettings { get; set; }
        public DataTableViewSettings dataTableViewSettings { get; set; }
        public List<AlarmSettingsType> alarms { get; set; }
        public ImexExportSettingsType imexExportOptions { get; set; }
        public BottomHoleSettings bottomHoleSettings { get; set; }
        public CoiledTubingSettings coiledTubingSettings { get; set; }

        public JobReportSettings jobReportSettings { get; set; }
        public WirelineSettingsType wirelineSettings { get; set; }
        public PumpingScheduleSettings pumpingScheduleSettings { get; set; }
        public DMSCloudSettings dmsCloudSettings { get; set; }
        public EventLoggerSettings eventLoggerSettings { get; set; }
        public string WindowTitle { get; set; }
        public int titleFontSize { get; set; }

        /// <summary>
        /// Index into _titleColor, one title colour per theme; a value outside 0..3 makes
        /// titleColor throw.
        /// </summary>
        int _colorTheme  = 0;
        /// <summary>
        /// Each instance gets its own array from this initializer; the titleColor setter overwrites
        /// the slot for the current theme in it.
        /// </summary>
        public SerializedColor[] _titleColor = new SerializedColor[] { (SerializedColor)System.Windows.Media.Colors.Cyan, (SerializedColor)System.Windows.Media.Colors.Black,
            (SerializedColor)System.Windows.Media.Colors.DarkBlue, (SerializedColor)System.Windows.Media.Colors.Black};
        /// <summary>
        /// Changing colorTheme switches which stored colour this returns; for example, theme 2
        /// reads DarkBlue until it is set.
        /// </summary>
        public SerializedColor titleColor
        {
            get
            {
                return _titleColor[_colorTheme];
            }
            set
            {
                _titleColor[_colorTheme] = value;
            }
        }
        
        public bool showTitle { get; set; }

        /// <summary>
        /// Pushes the theme into the chart and digital view settings when they exist, so those must
        /// be assigned before the theme for it to reach them.
        /// </summary>
        public int colorTheme
        {
            get
            {
                return _colorTheme;
            }
            set
            {
                // Stored before the null checks, so the getter and titleColor reflect the new
                // theme even when neither view exists.
                _colorTheme = value;
                if (chartViewSettings!=null)
                    chartViewSettings.colorThemeInt = _colorTheme;
                if(digitalViewSettings != null)
                    digitalViewSettings.colorThemeInt = _colorTheme;
            }
        }
        
        /// <summary>
        /// Window position and size default to 0 and are not set in the constructor.
        /// </summary>
        public double WindowHeight { get; set; }
        public double WindowWidth { get; set; }
        public double WindowX { get; set; }
        public double WindowY { get; set; }
        public int WindowFrameStyle { get; set; }

        public string  alarmSound { get; set; }
        public   string defaultJobNamePrefix {get ;set; } 
        public bool hideDateTimeInJobName {get ;set; } 
        public int WorkMode { get; set; }
        public bool FixedPosition
        {
            get;set;
        }
        public double FixedPositionLatitude { get; set; }
        public double FixedPositionLongitude { get; set; }
        /// <summary>
        /// Always reports zero accuracy for the fixed position.
        /// </summary>
        public double FixedPositionAccuracy { get { return 0; } }

 
        public List<HorizontalLine> HorizontalLines { get; set; }
        public ConvertDataGrid.DataGridProperties dataGridProperties { get; set; } 
        public DMHSettings dmhSettings { get; set; }   
        /// <summary>
        /// Only these two are created; the rest of the settings stay null.
        /// </summary>
        public LDData()
        {
            channelList = new List<ChannelViewType>();
            eventLoggerSettings = new EventLoggerSettings();
        }
    }

    /// <summary>
    /// All hide flags default to false, so every event type starts visible.
    /// </summary>
    [Serializable]
    public class EventLoggerSettings
    {
        public bool ShowOnlyActive { get; set; }

        public bool ShowDetails { get; set; }

        public bool HideEvents { get; set; }
        public bool HideInfo { get; set; }

        public bool HideAlarms { get; set; }

        public bool HideWarnings { get; set; }

        /// <summary>
        /// True if any non-alarm type is visible or alarms are visible.
        /// </summary>
        public bool ShowEvents
        {
            get
            {
                // For example, hiding events, info and warnings but not alarms still gives true;
                // only all four hidden gives false.
                return !(HideEvents && HideInfo && HideWarnings) ||  !HideAlarms;
            }
        }

        public bool ReverseSorting { get; set; }

        /// <summary>
        /// Event types other than the four listed are never hidden.
        /// </summary>
        public bool IsHidden(EventLogger.EventType ev)
        {
            // The Types.none event type is governed by HideEvents.
            if (ev.TypeOfEvent == EventLogger.EventType.Types.none && HideEvents)
                return true;

            if (ev.TypeOfEvent == EventLogger.EventType.Types.information && HideInfo)
                return true;

            if (ev.TypeOfEvent == EventLogger.EventType.Types.warning && HideWarnings)
                return true;

            if (ev.TypeOfEvent == EventLogger.EventType.Types.alarm && HideAlarms)
                return true;
            return false;
        }

        /// <summary>
        /// Afterwards IsHidden is true for all four types and ShowEvents is false; ShowOnlyActive,
        /// ShowDetails and ReverseSorting are left unchanged.
        /// </summary>
        public void HideAllEvents()
        {
            HideEvents = true;
            HideInfo = true;
            HideWarnings = true;
            HideAlarms = true;

        }
    }
    [Serializable]
    public class HorizontalLine
    {
        public string Tag { get; set; }
        public string AxisUnit { get; set; }
        public double YValue { get; set; }
        public string Text { get; set; }
    }
    /// <summary>
    /// Both filter indices start at 0 and extendedFilterEnabled at false.
    /// </summary>
    [Serializable]
    public class DataTableViewSettings
    {
        public bool extendedFilterEnabled { get; set; }

        public int recordPeriodFilterIndex { get; set; }

        public int nrOfRecordsFilterIndex { get; set; }
    }


}
