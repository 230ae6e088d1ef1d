/*
 * Builds the main data-viewer window and holds the state its chart, data, alarm, replay and
 * event-annotation code share. The constructor first reads command-line arguments, each a known
 * prefix followed by a value, into config and settings paths, server names, job bounds, output
 * file targets and mode flags. After the XAML components exist, it publishes the window as the
 * static Instance and covers the window for a quick job report. It strips the menu and window
 * controls in limited-access mode, then starts a one-second UI timer. A terminating unhandled
 * exception is logged, when a log exists, and ends the process.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Resources;
using System.Threading;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using System.Windows.Interop;
using System.Windows.Threading;

using dravevo;
using dct;
using WellboreView3D;
using DataViewer.ChartFunctions;
using DataViewer.AlarmFunctions;
using DataViewer.DataFunctions;

using LightningChartLib.WPF.Charting;
using LightningChartLib.WPF.ChartingComponents;

namespace DataViewer
{
  public partial class MainWindow : System.Windows.Window
  {
    #region "public variables"

    /// <summary>
    /// Assigned in the constructor only after InitializeComponent, so it is null while the window's
    /// components are still being built.
    /// </summary>
    public static MainWindow Instance;

    public List<DatabaseType> databaseList;

    public LDData ldData;
    /// <summary>
    /// Static, so every window instance and any code reaching it through the class sees the same
    /// chart object.
    /// </summary>
    public static LightningChart chart;
    public CurrentAxeStateType currentAxesState;
    private List<RangeChangeInfo> rectangleRangesX;
    private List<RangeChangeInfo> rectangleRangesY;
    private Point mousePointWhenCmOpened;

    /// <summary>
    /// Layout values for event annotations, kept together so the annotation sizing and spacing stay
    /// consistent.
    /// </summary>
    private const float EVENTS_ANN_WIDTH_STYLE_0 = 40f;
    private const float EVENTS_ANN_DISTANCE = 4f;
    private const double EVENTS_ANN_START_POS = 0.01;

    private System.Threading.Tasks.Task createTable;

    /// <summary>
    /// Offered record-count choices, in ascending order.
    /// </summary>
    private int[] NumbersOfRecords = new int[] { 10, 20, 30, 40, 50, 100, 200, 300 };

    /// <summary>
    /// Both field initializers run before the constructor body and read
    /// Application.Current.Resources, so an application object must already exist when the window
    /// is created.
    /// </summary>
    public LngDictionary dictionary = new LngDictionary(System.Windows.Application.Current.Resources);
    public MyStyles myStyles = new MyStyles(System.Windows.Application.Current.Resources);
    /// <summary>
    /// DispatcherTimer ticks run on the UI thread, so their handlers can touch controls directly.
    /// </summary>
    private DispatcherTimer lsDataWatcher = new DispatcherTimer();
    private DispatcherTimer timer1 = new DispatcherTimer();
    private System.Collections.Generic.List<string> serverIpList = new List<string>();
    public Cryptor cryptor = new Cryptor();
    public string primaryServer = "";
    public string secondaryServer = "";
    private string dmsConfigFilepath = "";
    private string currentSettingsFilepath = "";

    /// <summary>
    /// Starts as Constants.DIGITALVIEW and is replaced only by a DATAVIEWEROPTION argument; the
    /// property passes values through without checking them.
    /// </summary>
    public string _dataViewerOption = Constants.DIGITALVIEW;
    public string dataViewerOption { get { return _dataViewerOption; }
                                     set { _dataViewerOption = value;  } }

    public MyLog myLog;
    public MainData mainData = new MainData();
    public List<ServerIpAndPortType> ServerList = new System.Collections.Generic.List<ServerIpAndPortType>();

    /// <summary>
    /// Both indexes start at -1, before any database or job has been chosen.
    /// </summary>
    public int currentDbIndex = -1;
    public int currentJobIndex = -1;
    public string previousJobName = "";
    public string jobReportDestinationPictureFile = "";
    public string jobReportDestinationSettingsFile = "";
    public string titleFromArguments = "";
    private string selectedJob = "";

    private bool limitedAccess = false;
    internal RescalingMode rescalingMode = RescalingMode.All;
    private bool chartIsChanged = false, digitalViewIsChanged = false;
    /// <summary>
    /// Separate threads for chart data, digital-view data and alarms, all null until started.
    /// </summary>
    private Thread chartGetDataThread = null, digitalViewGetDataThread = null, alarmsThread = null;
    private string licensePath="";

    public bool showModifiedData = true;

    private bool zoomedFlag = false;
    private bool lockContextMenuForOneClick = false;
    private bool lockContextMenu = false;
    private bool filterRegionIsReady = false;
    private MouseRectangleFunctions rectangleFunction = MouseRectangleFunctions.Zooming;
    private MouseRectangleFunctions defaultRectangleFunction = MouseRectangleFunctions.Zooming;

    private int replaySpeed = 30;
    private bool replayStart = false;

    private bool replayEnabled = false;

    private List<String> hiddenSerieList = null;

    private string defaultSettingsFilepath = "";

    private List<EventType> eventListWithAnnotations = new List<EventType>();
    private List<EventLogger.EventType> eventList = new List<EventLogger.EventType>();
    private WrapPanel wpLegendOutside = null;
    private string settingsFilename = "";

    private bool quickJobReport = false;

    private List<RecordFilterType> recordPeriodsFilter = new List<RecordFilterType>();
    /// <summary>
    /// Remain default(DateTime) unless a JOB_START or JOB_END argument parses successfully.
    /// </summary>
    private DateTime JobStart, JobEnd;

    private Checker.Statuses licStatus = new Checker.Statuses();
    private Checker.Statuses elStatus = new Checker.Statuses();

    private Point previousMousePoint = new Point(0, 0);
    private DateTime previousChartRefresh = DateTime.Now;

    private bool editingEvent = false;

    private DateTime previousReadEventsTimeStamp = new DateTime();

    private Point rightClickMousePosition;

    private int cnt1 = 0;
    private int cnt2 = 0;
    private bool gaugeMode = false;
    internal bool xymode = false;

    #endregion

    #region "constructor"
    public MainWindow()
    {
      // Registers the charting library's deployment key before InitializeComponent creates any
      // chart control.
      LightningChart.SetDeploymentKey("YOUR_LIGHTNINGCHART_DEPLOYMENT_KEY");
      string arg = "";
      DateTime dt = default(DateTime), dt2 = default(DateTime);

      if (System.Environment.GetCommandLineArgs().Length != 0)
      {
        // Each argument is tested against the prefixes in this order, and only the first match is
        // used, so a prefix that begins another must stay below it. For example, Constants.TITLE
        // followed by "Well A" gives titleFromArguments = "Well A". An argument that is exactly a
        // prefix, with nothing after it, is ignored by every value-taking branch.
        foreach (string str in System.Environment.GetCommandLineArgs())
        {
          // Config and current-settings paths are kept only if the file exists; otherwise the
          // field stays "".
          if (str.StartsWith(Constants.DMSCONFIG)) { if (str.Length > Constants.DMSCONFIG.Length) { arg = str.Remove(0, Constants.DMSCONFIG.Length); if (File.Exists(arg)) { dmsConfigFilepath = arg; } } }
          else if (str.StartsWith(Constants.PRIMARYSERVER)) { if (str.Length > Constants.PRIMARYSERVER.Length) { try { arg = str.Remove(0, Constants.PRIMARYSERVER.Length); primaryServer = arg; } catch { } } }
          else if (str.StartsWith(Constants.SECONDARYSERVER)) { if (str.Length > Constants.SECONDARYSERVER.Length) { try { arg = str.Remove(0, Constants.SECONDARYSERVER.Length); secondaryServer = arg; } catch { } } }
          else if (str.StartsWith(Constants.CURRENTSETTINGS)) { if (str.Length > Constants.CURRENTSETTINGS.Length) { arg = str.Remove(0, Constants.CURRENTSETTINGS.Length); if (File.Exists(arg)) { currentSettingsFilepath = arg; } } }
          else if (str.StartsWith(Constants.DESTINATION_PICTUREFILE)) { if (str.Length > Constants.DESTINATION_PICTUREFILE.Length) { arg = str.Remove(0, Constants.DESTINATION_PICTUREFILE.Length); jobReportDestinationPictureFile = arg; } }
          else if (str.StartsWith(Constants.DESTINATION_SETTINGSFILE)) { if (str.Length > Constants.DESTINATION_SETTINGSFILE.Length) { arg = str.Remove(0, Constants.DESTINATION_SETTINGSFILE.Length); jobReportDestinationSettingsFile = arg; } }
          else if (str.StartsWith(Constants.CONNECTEDSERVER)) { if (str.Length > Constants.CONNECTEDSERVER.Length) { arg = str.Remove(0, Constants.CONNECTEDSERVER.Length); AddToserverIpList(arg); } }
          else if (str.StartsWith(Constants.DATAVIEWEROPTION)) { if (str.Length > Constants.DATAVIEWEROPTION.Length) { dataViewerOption = str.Remove(0, Constants.DATAVIEWEROPTION.Length); } }
          else if (str.StartsWith(Constants.GaugeMode)) { gaugeMode = true; }
          else if (str.StartsWith(Constants.XYMode)) { xymode = true; }
          else if (str.StartsWith(Constants.SELECTEDJOB)) { if (str.Length > Constants.SELECTEDJOB.Length) { selectedJob = str.Remove(0, Constants.SELECTEDJOB.Length); } }
          else if (str.StartsWith(Constants.LIMITEDACCESS)) { limitedAccess = true; }
          else if (str.StartsWith(Constants.AP_QUICK_JOBREPORT)) { quickJobReport = true; }
          else if (str.StartsWith(Constants.JOB_START)) { if (str.Length > Constants.JOB_START.Length) { if (DateTimeFunction.ParseFromSQLFormat(str.Remove(0, Constants.JOB_START.Length), out dt)) JobStart = dt; } }
          else if (str.StartsWith(Constants.JOB_END)) { if (str.Length > Constants.JOB_END.Length) { if (DateTimeFunction.ParseFromSQLFormat(str.Remove(0, Constants.JOB_END.Length), out dt2)) JobEnd = dt2; } }
          else if (str.StartsWith(Constants.TITLE)) { if (str.Length > Constants.TITLE.Length) { titleFromArguments = str.Remove(0, Constants.TITLE.Length); } }
        }
      }

      // Must come before any access to named controls such as rctWindowCover and cmMenu, which are
      // null until it runs.
      InitializeComponent();
      Instance = this;

      // For a quick job report the window is covered with rctWindowCover.
      if (quickJobReport) rctWindowCover.Visibility = System.Windows.Visibility.Visible;

      // Limited access hides and disables the context menu and disables resizing and the close
      // button.
      if (limitedAccess)
      {
        cmMenu.IsEnabled = false;
        cmMenu.Visibility = System.Windows.Visibility.Hidden;
        ucResizeBar.IsEnabled = false;
        ucCloseButton.IsEnabled = false;
      }

      #region "Timer1"
      // Ticks once a second on the dispatcher thread, starting as soon as the window is
      // constructed.
      timer1.Tick += new System.EventHandler(timer1_Timer);
      timer1.Interval = TimeSpan.FromSeconds(1);
      timer1.Start();
      #endregion
    }
    #endregion "constructor"

    #region "variables"

    /// <summary>
    /// Acts only when the runtime is terminating. It saves the exception text if myLog has been
    /// created, then exits with code 0; non-terminating exceptions pass through untouched.
    /// </summary>
    private void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
    {
      if (e.IsTerminating)
      {
        if (myLog != null)
          myLog.Save("CurrentDomain_UnhandledException: " + e.ExceptionObject.ToString());
        System.Environment.Exit(0);
      }
    }

    #endregion
  }

}
