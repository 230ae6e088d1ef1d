/*
 * Shared static settings for the DMS programs: the data folder under the machine-wide application
 * data directory, cloud base URLs, job-type codes, size limits, a colour palette, and the string
 * tokens and file names the modules use with each other. Every member is a public static field, so
 * any module can read or reassign it, and all initializers run once when the class is first
 * touched. DefaultColor reads DefaultColors, which is declared at the end; because DefaultColor is
 * a method, the array is already set whenever it is called.
 */
using System.Windows.Media;
using System.IO;
using System.Runtime.Remoting.Messaging;
using System;

namespace dravevo
{
    public static class Constants
    {
        /// <summary>
        /// Resolves to a DMS subfolder of the all-users application data folder
        /// (CommonApplicationData, usually under ProgramData), computed once at type
        /// initialization; Globals.SQLBackupFolder is built on it.
        /// </summary>
        public static string DMS_MAIN_FOLDER = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "DMS");
        
        /// <summary>
        /// Base URLs for the local and public cloud services; both are plain HTTP on the local
        /// machine and differ only in port.
        /// </summary>
        public static string LOCAL_CLOUD_BASE_ADDRESS = "http://localhost:9001";
        public static string PUBLIC_CLOUD_BASE_ADDRESS = "http://localhost:7001";


        /// <summary>
        /// Job type codes as distinct ints from 0 to 4; they are plain ints rather than an enum, so
        /// they are compared by value wherever a job type is stored.
        /// </summary>
        public static int
            JOBTYPE_JOB = 0,
            JOBTYPE_IMPORTED = 1,
            JOBTYPE_SIMULATION = 2,
            JOBTYPE_UNIT = 3,
            JOBTYPE_LOCATION = 4;

        /// <summary>
        /// Both limits hold the same value, 10,000,000, and are longs so comparisons with file
        /// lengths need no cast.
        /// </summary>
        public static long
            MAX_ATTACHMENT_SIZE = 10000000,
            MAX_EMAIL_SIZE = 10000000;

        /// <summary>
        /// Maps any int onto the palette by absolute value and remainder, so colours repeat every
        /// DefaultColors.Length numbers; with the ten entries below, -13 becomes 13, 13 % 10 = 3,
        /// which picks Colors.Green.
        /// </summary>
        public static Color DefaultColor(int number)
        {
            // Negatives are flipped first because C# % keeps the sign of the left operand, and a
            // negative index would throw.
            int n = number >= 0 ? number : number * -1;
            return DefaultColors[n % DefaultColors.Length];
        }

        #region "Messages to and from all DMS modules"

        /// <summary>
        /// The module headings inside this list name where each token is used; compare incoming
        /// text against these fields rather than retyped literals so both sides stay in step.
        /// </summary>
        public static string
            //Messages to and from all
            NP_DEBUG_MESSAGE = "DebugMessage:",
            //Messages to DMS
            NP_CLOSEWINDOW = "CloseWindow",
            NP_FORCE_CLOSEWINDOW = "ForceCloseWindow",
            NP_ACTIVATE_WINDOW = "Activate_Window",

            //cm2
            NP_START_JOB = "StartJob",
            NP_STOP_JOB = "StopJob",
            NP_STATUS = "Status:",
            NP_JOBIDENTIFIER = "JobIdentifier:",
            NP_IDANDJOBNAME = "JobName:",
            NP_STATUS_ERROR = "Error:",
            NP_STATUS_OK = "OK:",
            NP_UNITLIST = "UnitList:",
            NP_DATARECEIVED = "DataReceived:",
            NP_DATAREPEATED = "DataRepeated:",
            NP_STATUS_WARNING = "Warning:",
            //DataViewer
            NP_BHC_LOADED = "BHCLoaded",
            NP_CHARTVIEW_LOADED= "ChartViewLoaded",
            NP_DIGITALVIEW_LOADED = "DigitalViewLoaded",
            NP_DATATABLEVIEW_LOADED = "DigitalViewLoaded",
            NP_BHC_TABLE_CREATED = "BHCTableCreated",
            //EventLogger
            NP_EVENTLOGGER_LOADED = "EventLoggerLoaded",
            //DataCreator
            NP_DATACREATOR_LOADED = "DataCreatorLoaded",
            NP_RESET_TOTAL = "ResetTotal:",
            NP_SET_VALUE = "SetValue:",
            NP_SENDJOBSETTINGS = "SendJobSettings",
            //Wireline
            NP_WIRELINE_LOADED = "DataCreatorLoaded",
            NP_TRANSLATION_CHANGED = "TranslationChanged:",
            //PumpingSChedule
            NP_PUMPINGSCHEDULE_LOADED = "PumpingScheduleLoaded",
            //TorqueTesting
            NP_SHUT_DOWN_DMS = "ShutDownDMS",
            // DataSender
            NP_RELOAD = "Reload",
            // DataViewer check the latch after send the command
            NP_RESET_LATCH = "ResetLatch";
        #endregion

        #region "Messages between automatically started DMS Modules"

        /// <summary>
        /// Besides message tokens, this group holds executable names, relative folder and file
        /// names for the job-report tree, and HARDDRIVEWITHDATABSE, the only absolute path, a drive
        /// root.
        /// </summary>
        public static string
            AP_QUICK_JOBREPORT = "QuickJobReport",
            PRIMARYSERVER = "PrimaryServer:",
            SECONDARYSERVER = "SecondaryServer:",
            PRIMARYSERVER_IP = "PrimaryServerIP:",
            SECONDARYSERVER_IP = "SecondaryServerIP:",
            DMSCONFIG = "DMSConfig:",
            CURRENTSETTINGS = "CurrentSettings:",
            SELECTEDJOB = "SelectedJob:",
            CONNECTEDSERVER = "ConnectedServer:",
            VIEWMODE = "ViewMode:",
            BHC = "bhc",
            LOCKCREATINGDATA = "LockCreatingData",
            CEMENTDISPLACEMENT = "CementDisplacement",
            DESTINATION_PICTUREFILE = "DestinationPictureFilepath:",
            DESTINATION_SETTINGSFILE = "DestinationSettingFilepath:",
            LIMITEDACCESS = "LimitedAccess",
            JOB_START = "JobStart:",
            JOB_END = "JobEnd:",
            AUTOSTART = "Autostart",
            CONTINUE_JOB = "ContinueJob",
            TITLE = "Title",
            GENERATED_TABLE_ID = "DC",
            GENERATED_UNIT_NAME = "DataCreator",
            DATAVIEWEROPTION = "DataViewerOption:",
            DIGITALVIEW = "DigitalView",
            CHARTVIEW = "ChartView",
            DATATABLEVIEW = "DataTableView",
            EVENTLOGGER = "EventLogger",
            DATACREATOR = "DataCreator",
            WIRELINE = "Wireline",
            GaugeMode = "GaugeMode",
            XYMode = "XYMode",
            PUMPINGSCHEDULE = "PumpingSchedule",
            TORQUETESTING = "TorqueTesting",
            IMPORTFROMCLOUD = "ImportFromCloud",
            DMS_MANUALSFOLDER = "Manuals", //Folder where video tutorials and the docs are stored in the program package
            IMEXOPTION = "ImexOption:",
            IMPORT = "Import",
            EXPORT = "Export",
            SETIDENTIFIER = "SetIdentifier:",
            LOADDATA = "LoadData:",
            HARDDRIVEWITHDATABSE = @"C:\",
            IMEX = "Imex",
            DESTINATION_TEXTFILE = "DestinationTextFilepath:",
            DATAVIEWER_PROGRAMNAME = "DataViewer.exe",
            WELLBOREVIEW_PROGRAMNAME = "BottomHole.exe",
            IMEX_PROGRAMNAME = "Imex.exe",
            JOBREPORT_MAINFOLDER = "Job Reports",
            JOBREPORT_SETTINGSFOLDER = "ls",
            JOBREPORT_TEMPLATESFOLDER = "Templates",
            JOBREPORT_REPORTSFOLDER_TEMP = "jrt",
            JOBREPORT_REPORTSFOLDER = "Reports",
            JOBREPORT_DATAFOLDER = "dt",
            JOBREPORT_CUSTOMERLIST = "customers.cfg",
            JOBREPORT_QUICK_JOB_REPORT_TEMPLATE = "Job report template.docx",
            JOBREPORT_SETTINGSFILE = "jr.cfg",
            TORQUE_TESTING_FOLDER = "FlangeTorque";
        #endregion

        // DataBase Management and Backup

        public static long
            MINDISCFREESPACE_MB = 1024,
            WARNINGDISCFREESPACE_MB = 3000;

        public static int
            DATABASEINITIALSIZE_MB = 1200;

        public static string
            PHYSICALSIZE_VOLUME = "volume";

        public static string JOBPROPERTIES_FILE = "JobProperties.txt";

        /// <summary>
        /// Quick is the first member and so the default value (0) of any DMHModes field; DMH_MODE
        /// below is a separate string field.
        /// </summary>
        public enum DMHModes
        {
            Quick,
            Normal
        }

        public static string
            DMH_MODE = "DMH_Mode:";

        #region "WellboreView constants"

        /// <summary>
        /// These WV3D_ names are separate from the table constants below, where BHC and BHP use the
        /// same string for id and name while the simulation table uses JSim as id and Job
        /// Simulation as name.
        /// </summary>
        public static string
            WV_BHC = "WV3D_BHC",
            WV_BHP = "WV3D_BHP",
            WV_JS = "WV3D_JS";

        public static string
            WV_MODE = "WV_Mode:",
            WV_SETTINGS_FILENAME = "wvi",
            WV_BHC_TABLE_ID = "BHC",
            WV_BHC_TABLE_NAME = "BHC",
            WV_BHP_TABLE_ID = "BHP",
            WV_BHP_TABLE_NAME = "BHP",
            WV_JS_TABLE_ID = "JSim",
            WV_JS_TABLE_NAME = "Job Simulation";

        #endregion


        /// <summary>
        /// Ten-entry palette read by DefaultColor; the two FromArgb entries are custom fully opaque
        /// colours (alpha 255), and changing the count or order changes which colour every number
        /// maps to.
        /// </summary>
        public static Color[] DefaultColors =
        {
            Color.FromArgb(255, 0, 148, 210),
            Colors.LimeGreen,
            Colors.Orange,
            Colors.Green,
            Colors.MediumPurple,
            Colors.Red,
            Colors.Cyan,
            Color.FromArgb(255, 255, 82, 0),
            Colors.DarkViolet,
            Colors.Brown
        };
    }
}
