/*
 * Shows one job's pumping schedule as a read-only grid that is re-read from the job's database on
 * timer ticks. It also lets the user switch channel pages and current/design filters, print,
 * export and copy the table. The constructor only parses prefixed command-line arguments into
 * fields. Window_Loaded then loads the main configuration, checks the license, loads or creates
 * the LDData settings, picks a database and job, merges saved channel settings, and starts the
 * timer and the named-pipe listener. Each view change goes through RefreshPumpingSchedule, which
 * reads the schedule, rebuilds the DataTable when needed and restyles the columns. ChannelSelected
 * is the one filter deciding which channels become columns, so every method that walks channels
 * must apply it the same way for column positions to line up.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using WindowResizeBar;
using static PumpingSchedule.Settings;

namespace PumpingSchedule
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Timer ticks between schedule refreshes; with the one-second interval set in
        /// Window_Loaded, a value of 1 means a refresh on every tick.
        /// </summary>
        private const int REFRESHING_TIME = 1;
        /// <summary>
        /// Ticks to hold refreshes back after the grid selection changes: refreshTime is set to 5
        /// and counts down once per tick, so the next refresh comes on the fifth tick.
        /// </summary>
        private const int FREEZING_TIME = 5;
        private System.Windows.Threading.DispatcherTimer timer1 = new System.Windows.Threading.DispatcherTimer();
        /// <summary>
        /// Set in the constructor before InitializeComponent; the separate field instance below is
        /// set later, in Window_Loaded.
        /// </summary>
        public static MainWindow Instance;
        /// <summary>
        /// Wraps the application resources; SetLanguage returns the dictionary that Window_Loaded
        /// assigns back to Application.Current.Resources.
        /// </summary>
        public dct.LngDictionary dictionary = new dct.LngDictionary(System.Windows.Application.Current.Resources);
        public string primaryServer = "";
        public string secondaryServer = "";
        private string dmsConfigFilepath = "";
        /// <summary>
        /// Stays null until Window_Loaded loads it from dmsConfigFilepath; Window_Closing uses null
        /// to mean nothing was loaded.
        /// </summary>
        private dravevo.MainData mainData = null;
        /// <summary>
        /// Filled either from the server named in selectedJob or from the local machine, and
        /// replaced by the list the job chooser returns in ChangeJob.
        /// </summary>
        private List<dravevo.DatabaseType> databases = new List<dravevo.DatabaseType>();
        /// <summary>
        /// Index into databases and into that entry's jobList; -1 means no selection. After
        /// Window_Loaded passes its check, most methods index with both values without testing
        /// them.
        /// </summary>
        private int currentDbIndex = -1;
        private int currentJobIndex = -1;
        /// <summary>
        /// Collects CONNECTEDSERVER argument values; a value already in the list is not added
        /// again.
        /// </summary>
        private List<string> serverIpList = new List<string>();
        /// <summary>
        /// When set, settings are read from this file, the window position stored there is
        /// restored, psc.cfg is not overwritten on save and the loaded message is sent to DMS.
        /// </summary>
        private string currentSettingsFilepath = "";
        /// <summary>
        /// Expected as two parts separated by ';', the server and the job identifier; Window_Loaded
        /// clears it when the job is not found.
        /// </summary>
        private string selectedJob = "";
        private bool quickJobReport = false;
        public bool showModifiedData = true;     
        /// <summary>
        /// Replaced in Window_Loaded by the name from Serialization.GetFilename; it names the
        /// temporary settings file in the LSTempFolder.
        /// </summary>
        private string settingsFilename = "xxx";
        /// <summary>
        /// When set, timer refreshes stop, the window sizes itself to the table after each refresh,
        /// and a picture of the table is written to this path on close.
        /// </summary>
        public string jobReportDestinationPictureFile = "";
        /// <summary>
        /// When set, SaveSettings writes here, including the grid properties, instead of the
        /// temporary file and psc.cfg, and the temporary file is left alone on close.
        /// </summary>
        public string jobReportDestinationSettingsFile = "";
        public dravevo.LDData ldData;
        private System.Data.DataTable dataTable;
        /// <summary>
        /// Stages of the current read; previousPumpingSchedule holds the prior read, and the two
        /// are compared to decide whether the table is rebuilt.
        /// </summary>
        private List<dravevo.PumpingScheduleType.PumpingStageType> pumpingSchedule = new List<dravevo.PumpingScheduleType.PumpingStageType>();
        private List<dravevo.PumpingScheduleType.PumpingStageType> previousPumpingSchedule = new List<dravevo.PumpingScheduleType.PumpingStageType>();
        /// <summary>
        /// Parsed from the JOB_START and JOB_END arguments in SQL format; each keeps its default
        /// value when its argument fails to parse.
        /// </summary>
        private DateTime JobStart, JobEnd;
        /// <summary>
        /// Filled by Checker.Access in Window_Loaded; valid gates the timer refreshes, and the two
        /// warnings choose the expiry label colour.
        /// </summary>
        private dravevo.Checker.Statuses licStatus = new dravevo.Checker.Statuses();
        public static MainWindow instance;
        /// <summary>
        /// One-based number of the stage row highlighted in green; -1 means none, which is also its
        /// value for finished jobs.
        /// </summary>
        public int currentStep = -1;
        /// <summary>
        /// Countdown in ticks to the next refresh, reset to REFRESHING_TIME after each refresh and
        /// raised to FREEZING_TIME by a selection change.
        /// </summary>
        private int refreshTime = REFRESHING_TIME;
        /// <summary>
        /// Built in Window_Loaded from the selected database; it converts real values from a
        /// channel's own unit to its selected unit.
        /// </summary>
        private dravevo.UnitConverter unitConverter = null;

        private class DataGridData
        {
            private List<string> str { get; set; }
        }

        public MainWindow()
        {
            // Each argument is matched against the prefixes in this order and only the first
            // matching branch runs; the value is the rest of the argument after the prefix, and an
            // argument equal to its bare prefix is ignored.
            if (Environment.GetCommandLineArgs().Length != 0)
            {
                foreach (string arg in Environment.GetCommandLineArgs())
                {
                    if (arg.StartsWith(dravevo.Constants.DMSCONFIG))
                    {
                        if (arg.Length > dravevo.Constants.DMSCONFIG.Length)
                        {
                            string str = arg.Remove(0, dravevo.Constants.DMSCONFIG.Length);
                            // A path is taken only if the file exists at start-up; otherwise the
                            // field stays empty, and an empty dmsConfigFilepath makes
                            // Window_Loaded close the window.
                            if (File.Exists(str)) dmsConfigFilepath = str;
                        }
                    }
                    else if (arg.StartsWith(dravevo.Constants.PRIMARYSERVER))
                    {
                        if (arg.Length > dravevo.Constants.PRIMARYSERVER.Length)
                        {
                            try
                            {
                                string str = arg.Remove(0, dravevo.Constants.PRIMARYSERVER.Length);
                                primaryServer = str;
                            }
                            catch { }
                        }
                    }
                    else if (arg.StartsWith(dravevo.Constants.SECONDARYSERVER))
                    {
                        if (arg.Length > dravevo.Constants.SECONDARYSERVER.Length)
                        {
                            try
                            {
                                string str = arg.Remove(0, dravevo.Constants.SECONDARYSERVER.Length);
                                secondaryServer = str;
                            }
                            catch { }
                        }
                    }
                    else if (arg.StartsWith(dravevo.Constants.CONNECTEDSERVER))
                    {
                        if (arg.Length > dravevo.Constants.CONNECTEDSERVER.Length)
                        {
                            string ip = arg.Remove(0, dravevo.Constants.CONNECTEDSERVER.Length);
                            // Duplicate server values are skipped, so the list holds each one
                            // once.
                            if (!serverIpList.Exists(x => x == ip)) serverIpList.Add(ip);
                        }
                    }
                    else if (arg.StartsWith(dravevo.Constants.CURRENTSETTINGS))
                    {
                        if (arg.Length > dravevo.Constants.CURRENTSETTINGS.Length)
                        {
                            string str = arg.Remove(0, dravevo.Constants.CURRENTSETTINGS.Length);
                            if (File.Exists(str)) currentSettingsFilepath = str;
                        }
                    }
                    else if (arg.StartsWith(dravevo.Constants.SELECTEDJOB))
                    {
                        if (arg.Length > dravevo.Constants.SELECTEDJOB.Length)
                        {
                            selectedJob = arg.Remove(0, dravevo.Constants.SELECTEDJOB.Length);
                        }
                    }
                    else if (arg.StartsWith(dravevo.Constants.LIMITEDACCESS))
                    {
                        /*do nothing*/
                    }
                    else if (arg.StartsWith(dravevo.Constants.AP_QUICK_JOBREPORT))
                    {
                        // This flag needs only the prefix, no value; with a picture destination
                        // set it makes the window close on its own after the first sized refresh.
                        quickJobReport = true;
                    }
                    else if (arg.StartsWith(dravevo.Constants.DESTINATION_PICTUREFILE))
                    {
                        if (arg.Length > dravevo.Constants.DESTINATION_PICTUREFILE.Length)
                        {
                            string str = arg.Remove(0, dravevo.Constants.DESTINATION_PICTUREFILE.Length);
                            jobReportDestinationPictureFile = str;
                        }
                    }
                    else if (arg.StartsWith(dravevo.Constants.DESTINATION_SETTINGSFILE))
                    {
                        if (arg.Length > dravevo.Constants.DESTINATION_SETTINGSFILE.Length)
                        {
                            string str = arg.Remove(0, dravevo.Constants.DESTINATION_SETTINGSFILE.Length);
                            jobReportDestinationSettingsFile = str;
                        }
                    }
                    else if (arg.StartsWith(dravevo.Constants.JOB_START))
                    {
                        if (arg.Length > dravevo.Constants.JOB_START.Length)
                        {
                            // A value that does not parse leaves JobStart at its default DateTime.
                            if (dravevo.DateTimeFunction.ParseFromSQLFormat(arg.Remove(0, dravevo.Constants.JOB_START.Length), out DateTime dt))
                                JobStart = dt;
                        }
                    }
                    else if (arg.StartsWith(dravevo.Constants.JOB_END))
                    {
                        if (arg.Length > dravevo.Constants.JOB_END.Length)
                        {
                            if (dravevo.DateTimeFunction.ParseFromSQLFormat(arg.Remove(0, dravevo.Constants.JOB_END.Length), out DateTime dt))
                                JobEnd = dt;
                        }
                    }
                }
            }

            // Instance is published before InitializeComponent creates the controls.
            Instance = this;
            this.InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            instance = this;

            // Without a configuration file nothing can be loaded, so the window closes at once;
            // Window_Closing then sees mainData null and saves nothing.
            if (!string.IsNullOrEmpty(dmsConfigFilepath))
            {
                var ls = new dravevo.SaveLoadMainData();
                mainData = ls.Load(dmsConfigFilepath);

                dravevo.MyLog.Write(mainData, "Program start");

                // The language switch replaces the whole application resource dictionary, so
                // translations are looked up after this line.
                Application.Current.Resources = dictionary.SetLanguage(mainData.language);

                settingsFilename = dravevo.Serialization.GetFilename(mainData, "psc");
            }
            else
            {
                this.Close();
                return;
            }



            string license_file = Path.Combine(mainData.mainDirectoryPath, mainData.configFolder, mainData.licenseFilename);

            bool isValid = false;

            // The result picks between the expiry warning and the demo label; licStatus is kept
            // because its valid flag later gates the timer refreshes.
            isValid = dravevo.Checker.Access(mainData, license_file, dravevo.Checker.Options.None | dravevo.Checker.Options.B, out licStatus);

            if (isValid)
            {
                // warning2 takes precedence: red when it is set, orange when only warning1 is set.
                if (licStatus.warning1 || licStatus.warning2)
                {
                    if (licStatus.warning2)
                        lblDemo.Foreground = Brushes.Red;
                    else
                        lblDemo.Foreground = Brushes.Orange;

                    lblDemo.Content = dictionary.Translate("LicenseExpirationDate") + ": " + licStatus.expDate.ToShortDateString();
                    gdDemo.Visibility = Visibility.Visible;
                }
                else
                {
                    gdDemo.Visibility = Visibility.Collapsed;
                }
            }
            else
            {
                lblDemo.Foreground = Brushes.Red;
                lblDemo.Content = dictionary.Translate("DemoMode");
                gdDemo.Visibility = Visibility.Visible;
            }

            // An explicit settings file also restores the saved window geometry; otherwise psc.cfg
            // from the config folder is used, or fresh defaults when that file is missing or
            // yields null.
            if (!string.IsNullOrEmpty(currentSettingsFilepath))
            {
                ldData = dravevo.Serialization.DeserializeObject<dravevo.LDData>(currentSettingsFilepath);
                LoadWindowParameters();
            }
            else
            {
                var str = Path.Combine(mainData.mainDirectoryPath, mainData.configFolder, "psc.cfg");
                if (File.Exists(str)) ldData = dravevo.Serialization.DeserializeObject<dravevo.LDData>(str);
                if (ldData == null) ldData = new dravevo.LDData();
                // The title is re-translated only in the default branch, so a title stored in an
                // explicit settings file is kept as it is.
                ldData.WindowTitle = dictionary.Translate("DMSButtonPumpingSchedule");
            }

            databases = new List<dravevo.DatabaseType>();

            // A job named on the command line is looked up on its own server. For example, the
            // text "srv;J7" gives Ip "srv" and identifier "J7"; text without exactly one ';'
            // leaves both indices at -1, and the check below closes the window.
            if (!string.IsNullOrEmpty(selectedJob))
            {
                string Ip = "";
                string identifier = "";
                var splitter = ";".ToArray();
                string[] words = selectedJob.Split(splitter);

                if (words.Length == 2)
                {
                    Ip = words[0];
                    identifier = words[1];
                    var conn = dravevo.DB.CreateConnectionString(Ip, mainData.SQLServerName, mainData.SQLAdminName, mainData.SQLAdminPassword);
                    var db = new dravevo.DatabaseType { ip = Ip, port = mainData.SQLServerName };
                    databases.Add(db);
                    var dbase = new dravevo.DB(conn, mainData);
                    currentDbIndex = 0;
                    databases[currentDbIndex].jobList = dbase.ReadJobList();
                    currentJobIndex = -1;
                    // When the identifier is not in the list, both indices go back to -1 and
                    // selectedJob is cleared, which closes the window below.
                    if (databases[currentDbIndex].jobList.Count > 0) currentJobIndex = databases[currentDbIndex].jobList.FindIndex(x => x.identifier == identifier);
                    if (currentJobIndex == -1)
                    {
                        currentDbIndex = -1;
                        selectedJob = "";
                    }
                }
            }
            else
            {
                // Without a named job the local machine's database is used, with the machine name
                // standing in as its ip.
                databases.Clear();

                var db = new dravevo.DB(mainData);
                var localDatabase = new dravevo.DatabaseType { ip = Environment.MachineName, port = mainData.SQLServerName };
                databases.Add(localDatabase);
                databases[0].jobList = db.ReadJobList();

                if (databases[0].jobList.Count > 0)
                {
                    // Only the first entry of the list is checked: when its stopJob is still the
                    // default DateTime it is taken as the running job without asking; otherwise
                    // the job chooser opens, and leaving it with no selection closes the window.
                    if (databases[0].jobList[0].stopJob == new DateTime())
                    {
                        currentDbIndex = 0;
                        currentJobIndex = 0;
                    }
                    else
                    {
                        if (!ChangeJob())
                        {
                            this.Close();
                            return;
                        }
                    }

                    // When the job list is empty, both indices stay -1 and the check below closes
                    // the window.
                    if (currentDbIndex != -1 && currentJobIndex != -1) Title = ldData.WindowTitle + " - " + databases[currentDbIndex].jobList[currentJobIndex].name;
                }

            }

            // From here on a job must be selected: currentDbIndex and currentJobIndex index
            // databases and jobList in almost every method below.
            if (currentDbIndex == -1 || currentJobIndex == -1)
            {
                this.Close();
                return;
            }
            // From here on the selected database supplies the connection string for units and for
            // every schedule read.
            var conn_str2 = dravevo.DB.GetConnectionString(databases[currentDbIndex].ip, mainData);

            unitConverter = new dravevo.UnitConverter(conn_str2, mainData.SQLDatabaseName, nameof(dravevo.UnitConverter));

            unitConverter.ReadDefaultUnitsAndUpdate(mainData);

            // Settings from older files may lack the pumping schedule section, so a default one is
            // created.
            if (ldData.pumpingScheduleSettings == null) ldData.pumpingScheduleSettings = new dravevo.PumpingScheduleSettings();

            // A fresh channel list is built each start. A missing or empty saved list is replaced
            // by this same object, so the reference comparison below is equal and the else branch
            // sets default units.
            var channelsInfo = dravevo.PumpingScheduleType.GetChannelList();
            if (ldData.pumpingScheduleSettings.ChannelListSettings == null) ldData.pumpingScheduleSettings.ChannelListSettings = channelsInfo;
            if (ldData.pumpingScheduleSettings.ChannelListSettings.Count == 0) ldData.pumpingScheduleSettings.ChannelListSettings = channelsInfo;

            // This is a reference comparison of two lists. When a saved list exists, its
            // selectedUnit and IsCustom values are copied into the fresh list by channel name; for
            // example, a saved channel with selectedUnit "bar" keeps "bar". Saved channels missing
            // from the fresh list are dropped, and new channels keep their defaults.
            if (ldData.pumpingScheduleSettings.ChannelListSettings != channelsInfo)
            {
                for (int i = 0; i < channelsInfo.Count; i++)
                {
                    int indexInLDData = ldData.pumpingScheduleSettings.ChannelListSettings.FindIndex(x => x.name == channelsInfo[i].name);
                    if (indexInLDData != -1)
                    {
                        channelsInfo[i].selectedUnit = ldData.pumpingScheduleSettings.ChannelListSettings[indexInLDData].selectedUnit;
                        channelsInfo[i].IsCustom = ldData.pumpingScheduleSettings.ChannelListSettings[indexInLDData].IsCustom;
                    }
                }

                ldData.pumpingScheduleSettings.ChannelListSettings = channelsInfo;
            }
            else
            {
                // For a new list, each channel's selected unit becomes the converter's default
                // unit for the same physical size, or the channel's own unit when the converter
                // does not know it.
                for (int i = 0; i < ldData.pumpingScheduleSettings.ChannelListSettings.Count; i++)
                {
                    if (unitConverter.TryGetUnitParameters(ldData.pumpingScheduleSettings.ChannelListSettings[i].unit, out dravevo.UnitConverter.unitType currUnit))
                        ldData.pumpingScheduleSettings.ChannelListSettings[i].selectedUnit = unitConverter.GetDefaultUnit(currUnit.physicalSize);
                    else
                        ldData.pumpingScheduleSettings.ChannelListSettings[i].selectedUnit = ldData.pumpingScheduleSettings.ChannelListSettings[i].unit;
                }

            }

            // These steps need the job indices and the channel settings set above. The first read
            // happens before the timer starts, and it runs even when the license check failed.
            ChangeWindowStyle();

            UpdateTitle();

            SetBackgroundStyle();

            RefreshPumpingSchedule(false);

            RefreshButtons();

            timer1.Tick += new EventHandler(timer1_Timer);
            timer1.Interval = TimeSpan.FromSeconds(1);
            timer1.Start();

            // Writes the settings once at start, so the temporary file and, without an explicit
            // settings file, psc.cfg reflect the merged channel list.
            SaveSettings();

            int pid = Process.GetCurrentProcess().Id;
            // The listening pipe is named after this process id, so DMS can address this window;
            // an explicit settings file means DMS launched it and is told the pid once loading is
            // done.
            NamedPipe_StartListen(pid.ToString(), 1);
            if (!string.IsNullOrEmpty(currentSettingsFilepath)) NamedPipe_SendToDMS(dravevo.Constants.NP_PUMPINGSCHEDULE_LOADED + pid);
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // started without DMSConfig: nothing was loaded, so there is nothing to save
            if (mainData == null) return;

            // A report run saves a bitmap of the table here; ExportData with false renders
            // dpTable, so the window must still be showing it.
            if (!string.IsNullOrEmpty(jobReportDestinationPictureFile))
            {
                ExportData(jobReportDestinationPictureFile, false);
            }

            // Settings are written and the temporary copy is then deleted, so the temporary file
            // only exists while the window is open; psc.cfg and a destination settings file
            // remain.
            SaveSettings();
            RemoveTemporarySaveFile();
        }

        private void Window_SizeChanged(object sender, SizeChangedEventArgs e)
        {

        }

        private void timer1_Timer(object sender, EventArgs e) // refreshing table
        {
            // Any change of position or size since the last save copies the geometry into ldData
            // and writes the settings, so a moved or resized window is saved within a tick.
            if (ldData != null)
            {
                if (ldData.WindowHeight != ResizeWindow.GetWindowCoordinates(this).Height || ldData.WindowWidth != ResizeWindow.GetWindowCoordinates(this).Width ||
            ldData.WindowX != ResizeWindow.GetWindowCoordinates(this).Left || ldData.WindowY != ResizeWindow.GetWindowCoordinates(this).Top)
                {
                    SaveWindowParameters();
                    SaveSettings();
                }
            }

            // With refreshTime 1 the countdown reaches 0 on each tick; after a selection change it
            // starts at 5, so the refresh waits five ticks.
            if (refreshTime > 0) refreshTime--;
            if (refreshTime == 0)
            {
                // Refreshes are skipped for a report-picture run and when the license is not
                // valid, so in demo mode the table keeps the data of the first read.
                if (currentDbIndex != -1 && currentJobIndex != -1 && string.IsNullOrWhiteSpace(jobReportDestinationPictureFile))
                {
                    if(licStatus.valid)
                        RefreshPumpingSchedule();
                }
                refreshTime = REFRESHING_TIME;
            }
        }

        #region NamedPipe

        /// <summary>
        /// Registers the log and message handlers before Listen, so messages from the first
        /// connection are handled.
        /// </summary>
        private void NamedPipe_StartListen(string namedPipe, int maxNumberOfServerInstances)
        {
            var npClient = new dravevo.NamedPipes();

            npClient.logMessage += new dravevo.NamedPipes.LogMessage(NamedPipe_logMessage);
            npClient.PipeMessage += new dravevo.NamedPipes.NamedPipeMessage(NamedPipe_PipeMessage);
            npClient.Listen(namedPipe, maxNumberOfServerInstances);
        }

        private void NamedPipe_PipeMessage(string message)
        {
            // Closing goes through Dispatcher.Invoke because it touches the window.
            if (message == dravevo.Constants.NP_CLOSEWINDOW)
            {
                var action = new Action(() =>
                {
                    this.Close();
                });
                Dispatcher.Invoke(action);
            }
            else if (message.StartsWith(dravevo.Constants.NP_JOBIDENTIFIER))
            {
                // The text after the prefix is a job identifier; the text "Error" is ignored and
                // anything else is passed to NewJob.
                if (message.Length > dravevo.Constants.NP_JOBIDENTIFIER.Length)
                {
                    string str = message.Remove(0, dravevo.Constants.NP_JOBIDENTIFIER.Length);
                    if (str != "Error")
                    {
                        NewJob(str);
                    }
                }
            }
        }

        private void NamedPipe_logMessage(string message)
        {
            dravevo.MyLog.Write(mainData, message);
        }

        /// <summary>
        /// Uses a new NamedPipes object per message, sending to the pipe named "DMS".
        /// </summary>
        public void NamedPipe_SendToDMS(string message)
        {
            var npClient = new dravevo.NamedPipes();

            npClient.logMessage += new dravevo.NamedPipes.LogMessage(NamedPipe_logMessage);
            npClient.Send(message, "DMS", 1000);
        }

        #endregion

        public void UpdateTitle()
        {
            lblTitle.Content = ldData.WindowTitle;

            // showTitle only hides the label; its content is set either way.
            if (ldData.showTitle)
            {
                lblTitle.Visibility = Visibility.Visible;
            }
            else
            {
                lblTitle.Visibility = Visibility.Collapsed;
            }
        }

        public void SetBackgroundStyle()
        {
            // colorTheme 0 to 3 choose dark, gray, blue or print view; any other value leaves the
            // current style.
            switch (ldData.colorTheme)
            {
                case 1: gdAll.Style = this.FindResource("GrayBackgroundStyle") as Style; break;
                case 0: gdAll.Style = this.FindResource("DarkBackgroundStyle") as Style; break;
                case 2: gdAll.Style = this.FindResource("BlueBackgroundStyle") as Style; break;
                case 3: gdAll.Style = this.FindResource("PrintViewBackgroundStyle") as Style; break;
            }

        }

        /// <summary>
        /// Called only when an explicit settings file was loaded; the default path keeps the
        /// window's XAML geometry.
        /// </summary>
        private void LoadWindowParameters()
        {
            if (ldData != null)
            {
                ucResizeBar.LoadWindowParameters(this, ldData.WindowX, ldData.WindowY, ldData.WindowWidth, ldData.WindowHeight);
            }
        }

        /// <summary>
        /// Copies the current geometry into ldData without writing it; the caller saves the
        /// settings.
        /// </summary>
        private void SaveWindowParameters()
        {
            if (ldData != null)
            {
                ucResizeBar.GetWindowParameters(this, out double X, out double Y, out double Width, out double Height);
                ldData.WindowHeight = Height;
                ldData.WindowWidth = Width;
                ldData.WindowX = X;
                ldData.WindowY = Y;
            }
        }

        public void ChangeWindowStyle()
        {
            if (ldData == null) return;
            // Frame style 1 is a solid border and 2 a popup border, both with the close button
            // control shown; any other value uses the borderless style with the control collapsed.
            if (ldData.WindowFrameStyle == 1)
            {
                ucResizeBar.ChangeWindowsFrameStyle(this, ResizeBar.WindowFrameStyle.SolidBorder);
                ucCloseButton.Visibility = Visibility.Visible;
                ucCloseButton.ShowCloseButton();
                ucCloseButton.HideCloseButton(fadeInAnimation: true);
            }
            else if (ldData.WindowFrameStyle == 2)
            {
                ucResizeBar.ChangeWindowsFrameStyle(this, ResizeBar.WindowFrameStyle.PopupBorder);
                ucCloseButton.Visibility = Visibility.Visible;
                ucCloseButton.ShowCloseButton();
                ucCloseButton.HideCloseButton(fadeInAnimation: true);
            }
            else
            {
                ucResizeBar.ChangeWindowsFrameStyle(this, ResizeBar.WindowFrameStyle.CustomNoBorder);
                ucCloseButton.Visibility = Visibility.Collapsed;
                ucCloseButton.HideCloseButton(fadeInAnimation: false);
            }
        }

        private void RemoveTemporarySaveFile()
        {
            // Only the temporary file is removed; with a destination settings file nothing is
            // deleted, since SaveSettings never wrote a temporary file then.
            if (string.IsNullOrEmpty(jobReportDestinationSettingsFile))
            {
                string down_file1 = Path.Combine(mainData.mainDirectoryPath, mainData.LSTempFolder, settingsFilename);
                if (File.Exists(down_file1))
                {
                    // File.Delete fails on a read-only file, so the attributes are reset to Normal
                    // first.
                    File.SetAttributes(down_file1, FileAttributes.Normal);
                    File.Delete(down_file1);
                }
            }
        }

        /// <summary>
        /// Settings go to one of two places. Normally they go to the temporary file in the
        /// LSTempFolder, plus psc.cfg when no explicit settings file was given. For a report run
        /// they go to the destination file together with the grid layout.
        /// </summary>
        public void SaveSettings()
        {
            if (string.IsNullOrEmpty(jobReportDestinationSettingsFile))
            {
                string settingsFilepath_tempSave = Path.Combine(mainData.mainDirectoryPath, mainData.LSTempFolder, settingsFilename);

                // Resets a read-only attribute so the serializer can overwrite the existing file.
                if (File.Exists(settingsFilepath_tempSave)) File.SetAttributes(settingsFilepath_tempSave, FileAttributes.Normal);

                dravevo.Serialization.SerializeObject(settingsFilepath_tempSave, ldData);
                if (string.IsNullOrEmpty(currentSettingsFilepath)) SaveDefaultSettings();
            }
            else
            {
                // The grid layout is stored only for a destination file; when GetProperties fails,
                // the previous dataGridProperties stay in ldData.
                if (dravevo.ConvertDataGrid.GetProperties(dgTable, -1, -1, out dravevo.ConvertDataGrid.DataGridProperties gridProperties))
                {
                    ldData.dataGridProperties = gridProperties;
                }

                if (File.Exists(jobReportDestinationSettingsFile)) File.SetAttributes(jobReportDestinationSettingsFile, FileAttributes.Normal);
                dravevo.Serialization.SerializeObject(jobReportDestinationSettingsFile, ldData);
            }
        }

        /// <summary>
        /// Any exception from writing psc.cfg is caught here, so a failed default save does not
        /// reach the caller.
        /// </summary>
        public void SaveDefaultSettings()
        {
            try
            {
                string filepath = Path.Combine(mainData.mainDirectoryPath, mainData.configFolder, "psc.cfg");
                dravevo.Serialization.SerializeObject(filepath, ldData);
            }
            catch
            {
            }

        }

        /// <summary>
        /// Switches to a job reported by DMS, but only while the shown job is still running, that
        /// is, while its stopJob is the default DateTime.
        /// </summary>
        private void NewJob(string identifier)
        {
            if (currentDbIndex == -1 || currentJobIndex == -1) return;
            if (databases[currentDbIndex].jobList[currentJobIndex].stopJob != new DateTime()) return;

            // The job list is reloaded from the current server. currentJobIndex is passed as out
            // and is overwritten with the result even when the identifier is not found.
            if (ReloadDbWithNewJob(ldData, identifier, databases, currentDbIndex, out currentJobIndex))
            {
                // The refresh touches the grid, so it runs through Dispatcher.Invoke.
                var action = new Action(() =>
                {
                    RefreshPumpingSchedule(false);
                });
                Dispatcher.Invoke(action);
            }
        }

        /// <summary>
        /// The job list of dbList[selectedDbIndex] is replaced with a fresh read, so any index into
        /// the old list no longer applies. The result is true only when a job with the identifier
        /// exists, and selectedJobIndex is -1 for an empty list or no match.
        /// </summary>
        private bool ReloadDbWithNewJob(dravevo.LDData lddata, string identifier, List<dravevo.DatabaseType> dbList, int selectedDbIndex, out int selectedJobIndex)
        {
            // The job list is reloaded from the server of the job list being reloaded.
            var conn = dravevo.DB.GetConnectionString(dbList[selectedDbIndex].ip, mainData);

            var db = new dravevo.DB(conn, mainData);

            dbList[selectedDbIndex].jobList = db.ReadJobList();
            selectedJobIndex = -1;
            if (dbList[selectedDbIndex].jobList.Count > 0) selectedJobIndex = dbList[selectedDbIndex].jobList.FindIndex(x => x.identifier == identifier);
            if (selectedJobIndex != -1) return true;

            return false;
        }
        /// <summary>
        /// A true result means the two schedules are equal, which lets RefreshPumpingSchedule skip
        /// the rebuild.
        /// </summary>
        private bool CompareSchedules(List<dravevo.PumpingScheduleType.PumpingStageType> schedule1, List<dravevo.PumpingScheduleType.PumpingStageType> schedule2)
        {
            return dravevo.Serialization.CompareObjects(schedule1, schedule2);
        }

        private void Grid_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Clicking the background clears the grid selection.
            dgTable.SelectedIndex = -1;
        }

        /// <summary>
        /// Rebuilds dataTable in place from pumpingSchedule, one row per stage and one column per
        /// selected channel, and recomputes currentStep. Columns and rows are cleared first, so the
        /// DataTable object stays the one the grid is bound to.
        /// </summary>
        public void GenerateDataTable()
        {
            currentStep = -1;

            // The table is created even when there is no schedule, so later null checks on
            // dataTable pass after the first call.
            if (dataTable == null) dataTable = new DataTable();

            if (pumpingSchedule == null) return;

            // Excel export options supply the date format, digits and decimal separator, so the
            // grid shows values the way an export writes them.
            var exportOptions = new dravevo.DataExportOptionsType(mainData, dravevo.DataExportOptionsType.SettingsType.Excel);
            var exportData = new dravevo.ExportData(mainData, exportOptions);

            dataTable.Columns.Clear();
            dataTable.Rows.Clear();

            // Column names come from the channel names, and a DataTable rejects a duplicate column
            // name.
            if (pumpingSchedule.Count == 0)
            {
                for (int i = 0; i < ldData.pumpingScheduleSettings.ChannelListSettings.Count; i++)
                {
                    if (i < ldData.pumpingScheduleSettings.ChannelListSettings.Count)
                    {
                        if (ChannelSelected(ldData.pumpingScheduleSettings.ChannelListSettings[i])) dataTable.Columns.Add(ldData.pumpingScheduleSettings.ChannelListSettings[i].name);
                    }
                }
            }
            else
            {
                // With stages present, columns follow the first stage's channel list by position:
                // positions inside the saved settings are taken from the settings, and those past
                // its end, such as extra channels, are taken from the stage itself.
                var channelList = dravevo.PumpingScheduleType.GetChannelList(pumpingSchedule[0]);
                for (int i = 0; i < channelList.Count; i++)
                {
                    if (i < ldData.pumpingScheduleSettings.ChannelListSettings.Count)
                    {
                        if (ChannelSelected(ldData.pumpingScheduleSettings.ChannelListSettings[i])) dataTable.Columns.Add(ldData.pumpingScheduleSettings.ChannelListSettings[i].name);
                    }
                    else
                    {
                        if (ChannelSelected(channelList[i])) dataTable.Columns.Add(channelList[i].name);
                    }
                }
            }


            // Dates not after 1900-01-01 count as empty and are shown as "-".
            var zeroDate = new DateTime(1900, 1, 1);
            var maxDate = zeroDate;

            for (int i = 0; i < pumpingSchedule.Count; i++)
            {
                // Values are matched to their settings by channel name here, while the columns
                // above use position. The counter l moves only for selected channels, so dr[l]
                // lines up with the columns as long as both choices agree.
                var stepValuesAndChannelsInfo = dravevo.PumpingScheduleType.GetChannelList(pumpingSchedule[i]);
                DataRow dr = null;
                dr = dataTable.NewRow();
                dataTable.Rows.Add(dr);

                int l = 0;
                for (int j = 0; j < stepValuesAndChannelsInfo.Count; j++)
                {
                    var channelSettings = stepValuesAndChannelsInfo[j];
                    var infoIndex = ldData.pumpingScheduleSettings.ChannelListSettings.FindIndex(x => x.name == stepValuesAndChannelsInfo[j].name);
                    if (infoIndex != -1) channelSettings = ldData.pumpingScheduleSettings.ChannelListSettings[infoIndex];

                    string str = "";
                    if (stepValuesAndChannelsInfo[j].dataType == dravevo.PumpingScheduleType.ChannelIntType.DataTypes.t_DateTime)
                    {
                        str = "-";
                        if (dravevo.DateTimeFunction.ParseFromSQLFormat(stepValuesAndChannelsInfo[j].value, out DateTime dt))
                        {
                            if (dt > zeroDate)
                                str = exportData.ConvertDateTimeFormat(dt);

                            // For a running job, the stage holding the latest date over all date
                            // channels becomes currentStep, with ties going to the later stage
                            // because of >=. For example, dates 10:00 in stage 0 and 10:05 in
                            // stage 1 give currentStep 2, and dates before 1900 never count.
                            if (databases[currentDbIndex].jobList[currentJobIndex].stopJob == new DateTime())
                            {
                                if (dt >= maxDate)
                                {
                                    currentStep = i + 1;
                                    maxDate = dt;
                                }
                            }
                        }
                    }
                    else if (stepValuesAndChannelsInfo[j].dataType == dravevo.PumpingScheduleType.ChannelIntType.DataTypes.t_Real)
                    {
                        // A real value that does not parse is shown as "0".
                        str = "0";
                        if (dravevo.ConvertDouble.TryConvertToDouble(stepValuesAndChannelsInfo[j].value, out double value))
                        {
                            var recalculatedValue = value;

                            // The value is converted only when the channel has a unit, a non-empty
                            // selected unit is set, and the converter knows both units; otherwise
                            // the stored value is shown.
                            if (stepValuesAndChannelsInfo[j].unit != "-" && !string.IsNullOrWhiteSpace(channelSettings.selectedUnit) && channelSettings.selectedUnit != "-")
                            {
                                if (unitConverter.TryGetUnitParameters(stepValuesAndChannelsInfo[j].unit, out dravevo.UnitConverter.unitType currUnit)
                                    && unitConverter.TryGetUnitParameters(channelSettings.selectedUnit, out dravevo.UnitConverter.unitType selUnit))
                                    recalculatedValue = dravevo.UnitConverter.CalculateValue(value, currUnit.factor, currUnit.offset, selUnit.factor, selUnit.offset);

                            }

                            // Formatted with DigitsPrograms, unlike file export and copy, which
                            // use Digits.
                            var val = dravevo.ConvertDouble.ToString(recalculatedValue, exportOptions.DigitsPrograms, exportData.DecimalSeparator());
                            str = val;
                        }
                    }
                    else
                        str = stepValuesAndChannelsInfo[j].value;

                    if (ChannelSelected(channelSettings))
                    {
                        dr[l++] = str;
                    }
                }
            }

        }

        /// <summary>
        /// Reads the current job's schedule, updates the grid and buttons, and for a report run
        /// sizes the window to the table. It indexes databases and jobList directly, so it must
        /// only run with both indices valid.
        /// </summary>
        public void RefreshPumpingSchedule(bool forceReload = false)
        {
            // The timer is paused for the read and rebuild and started again afterwards.
            timer1.Stop();

            Title = ldData.WindowTitle + " - " + databases[currentDbIndex].jobList[currentJobIndex].name;

            var dbase = new dravevo.DB(dravevo.DB.GetConnectionString(databases[currentDbIndex].ip, mainData), mainData);
            var ft = new dravevo.PumpingScheduleType(dbase);
            ft.ReadPumpingSchedule(databases[currentDbIndex].jobList[currentJobIndex].identifier);
            pumpingSchedule = ft.SelectedSchedule;
            
            // The table is rebuilt when the schedule differs from the last read, when no table
            // exists yet, or when forceReload is set by a view or settings change.
            if ((!CompareSchedules(previousPumpingSchedule, pumpingSchedule) || dataTable == null) | forceReload)
            {
                GenerateDataTable();

                // A change in stage count, an empty previous read, or a forced reload rebinds the
                // grid, so its columns are generated again and restyled. Otherwise the columns are
                // kept and only the items are refreshed, with the selection cleared.
                if (pumpingSchedule.Count != previousPumpingSchedule.Count || previousPumpingSchedule.Count == 0 || forceReload)
                {
                    dgTable.ItemsSource = null;
                    dgTable.ItemsSource = dataTable.DefaultView;
                    SetDataGridStyle();
                }
                else
                {
                    dgTable.Items.Refresh();
                    dgTable.SelectedItem = null;
                }
            }

            // The current read becomes the baseline for the next comparison.
            previousPumpingSchedule = pumpingSchedule;

            timer1.Start();

            // A forced reload follows a change to ldData, so the settings are written.
            if (forceReload) SaveSettings();

            // For a report picture, a background task first sets a tall height so rows can lay
            // out, then sizes the window to the table. For example, visible columns of 80, 120 and
            // 100 give a width of 300 + 60 = 360. The grid height plus 120 gives the window
            // height. A quick report then closes, and Window_Closing saves the picture.
            if (!string.IsNullOrWhiteSpace(jobReportDestinationPictureFile))
            {
                Task t = new Task(() =>
                {
                    Dispatcher.Invoke(new Action(() =>
                    {
                        this.Height = 1000;
                    }));

                    System.Threading.Thread.Sleep(10);

                    Dispatcher.Invoke(new Action(() =>
                    {
                        double colsSumWidth = 0;
                        for (int i = 0; i < dgTable.Columns.Count; i++)
                        {
                            if(dgTable.Columns[i].Visibility == Visibility.Visible)
                                colsSumWidth += dgTable.Columns[i].ActualWidth;
                        }

                        this.Width = colsSumWidth + 2*30;
                        
                        this.Height = dgTable.ActualHeight + 120;
                    }));

                    System.Threading.Thread.Sleep(10);

                    if(quickJobReport)
                    {
                        Dispatcher.Invoke(new Action(() =>
                        {
                            this.Close();
                        }));
                    }
                });

                t.Start();
            }

            RefreshButtons();
        }

        /// <summary>
        /// Sets the header text of each grid column for the selected channels, in the same order
        /// GenerateDataTable used, so column l receives the header of the l-th selected channel.
        /// </summary>
        public void UpdateHeader()
        {
            if (ldData.pumpingScheduleSettings.ChannelListSettings == null) return;

            var stepValuesAndChannelsInfo = dravevo.PumpingScheduleType.GetChannelList();
            if (pumpingSchedule.Count != 0) stepValuesAndChannelsInfo = dravevo.PumpingScheduleType.GetChannelList(pumpingSchedule[0]);

            int l = 0;
            for (int j = 0; j < stepValuesAndChannelsInfo.Count; j++)
            {
                var channelSettings = stepValuesAndChannelsInfo[j];
                var infoIndex = ldData.pumpingScheduleSettings.ChannelListSettings.FindIndex(x => x.name == stepValuesAndChannelsInfo[j].name);
                if (infoIndex != -1) channelSettings = ldData.pumpingScheduleSettings.ChannelListSettings[infoIndex];

                if (channelSettings != null)
                {

                    string channelHeader = "";

                    // Names of grouped channels carry a three-character prefix and a three-digit
                    // number; the number is parsed to drop leading zeros, and the rest is
                    // translated. For example, "ADD007Name" gives "ADD 7" and, on the next line,
                    // the translation of "Name". Such names must be at least six characters long.
                    if (channelSettings.IsInGroupNameWithID)
                    {
                        string tmp = channelSettings.name.Substring(3, 3);
                        int num = -1;
                        if (int.TryParse(tmp, out num)) tmp = num.ToString();
                        channelHeader = channelSettings.name.Remove(3) + " " + tmp + Environment.NewLine + ConvertChannelName(dictionary.Translate(channelSettings.name.Remove(0, 6)));
                    }
                    else
                        channelHeader = ConvertChannelName(dictionary.Translate(channelSettings.name));

                    if (ChannelSelected(channelSettings))
                    {
                        if (channelSettings.dataType == dravevo.PumpingScheduleType.ChannelIntType.DataTypes.t_DateTime)
                        {
                            dgTable.Columns[l].Header = channelHeader;
                        }
                        else if (channelSettings.dataType == dravevo.PumpingScheduleType.ChannelIntType.DataTypes.t_Real)
                        {
                            // Real channels show their unit in brackets on a second line: the
                            // selected unit when one is set and not "-", else the channel's own
                            // unit, and no brackets when the channel has no unit.
                            if (string.IsNullOrWhiteSpace(channelSettings.unit))
                                dgTable.Columns[l].Header = channelHeader;
                            else
                            {
                                if (string.IsNullOrWhiteSpace(channelSettings.selectedUnit) || channelSettings.selectedUnit == "-")
                                    dgTable.Columns[l].Header = channelHeader + Environment.NewLine + " [" + channelSettings.unit + "]";
                                else
                                    dgTable.Columns[l].Header = channelHeader + Environment.NewLine + " [" + channelSettings.selectedUnit + "]";
                            }
                        }
                        else if (channelSettings.dataType == dravevo.PumpingScheduleType.ChannelIntType.DataTypes.t_String)
                        {
                            dgTable.Columns[l].Header = channelHeader;
                        }
                        // Selected channels of any other data type still advance l without a
                        // header, keeping later columns aligned.
                        l++;
                    }
                }
            }
        }

        /// <summary>
        /// Wraps a header at word breaks so that a line stays near 10 characters. "Total Slurry
        /// Volume" gives Total, Slurry and Volume on three lines, because 5 + 6 exceeds 10. "Max
        /// rate in" stays on one line, because the joining spaces are not counted in the check.
        /// Text with no space is returned unchanged.
        /// </summary>
        private string ConvertChannelName(string name)
        {
            int maxLenght = 10;
            string[] words = name.Split(" ".ToArray());

            if (words.Length <= 1) return name;

            string res = words[0];
            int lenght = words[0].Length;

            for (int i = 1; i < words.Length; i++)
            {
                if (lenght > maxLenght || (lenght != 0 && (lenght + words[i].Length) > maxLenght))
                {
                    res += Environment.NewLine + words[i];
                    lenght = words[i].Length;
                }
                else
                {
                    res += " " + words[i];
                    lenght += words[i].Length + 1;
                }
            }


            return res;
        }
        
        /// <summary>
        /// Makes the grid read-only and styles each selected column by data type, then sets the
        /// headers. It assumes the grid columns were just generated from dataTable, so their count
        /// and order match the selected channels.
        /// </summary>
        private void SetDataGridStyle()
        {
            if (ldData.pumpingScheduleSettings.ChannelListSettings == null) return;

            dgTable.CanUserAddRows = false;
            dgTable.CanUserDeleteRows = false;
            dgTable.CanUserResizeRows = false;
            dgTable.CanUserReorderColumns = false;
            dgTable.IsReadOnly = true;
            dgTable.RowHeaderWidth = 0;
            dgTable.RowDetailsVisibilityMode = DataGridRowDetailsVisibilityMode.Collapsed;

            // The negative right margin makes each header overlap its neighbour by one pixel, so
            // adjoining borders share a line.
            Style headerStyle = new Style(typeof(DataGridColumnHeader));
            headerStyle.Setters.Add(new Setter(HorizontalAlignmentProperty, HorizontalAlignment.Stretch));
            headerStyle.Setters.Add(new Setter(HorizontalContentAlignmentProperty, HorizontalAlignment.Stretch));
            headerStyle.Setters.Add(new Setter(TextBlock.TextAlignmentProperty, TextAlignment.Center));
            headerStyle.Setters.Add(new Setter(TextBlock.FontWeightProperty, FontWeights.Bold));
            headerStyle.Setters.Add(new Setter(PaddingProperty, new Thickness(10)));
            headerStyle.Setters.Add(new Setter(BorderThicknessProperty, new Thickness(0, 0, 1, 1)));
            headerStyle.Setters.Add(new Setter(BorderBrushProperty, Brushes.Black));
            headerStyle.Setters.Add(new Setter(MarginProperty, new Thickness(0, 0, -1, 0)));


            Style cellStyle_CentralAligment_bold = new Style();
            cellStyle_CentralAligment_bold.Setters.Add(new Setter(HorizontalAlignmentProperty, HorizontalAlignment.Stretch));
            cellStyle_CentralAligment_bold.Setters.Add(new Setter(HorizontalContentAlignmentProperty, HorizontalAlignment.Center));
            cellStyle_CentralAligment_bold.Setters.Add(new Setter(MarginProperty, new Thickness(0, 0, -1, -1)));
            cellStyle_CentralAligment_bold.Setters.Add(new Setter(TextBlock.TextAlignmentProperty, TextAlignment.Center));
            cellStyle_CentralAligment_bold.Setters.Add(new Setter(BorderThicknessProperty, new Thickness(0, 0, 0, 0)));
            cellStyle_CentralAligment_bold.Setters.Add(new Setter(MinHeightProperty, 20.0));
            cellStyle_CentralAligment_bold.Setters.Add(new Setter(TextBlock.PaddingProperty, new Thickness(10)));
            cellStyle_CentralAligment_bold.Setters.Add(new Setter(TextBlock.FontWeightProperty, FontWeights.ExtraBold));

            Style cellStyle_CentralAligment = new Style();
            cellStyle_CentralAligment.Setters.Add(new Setter(HorizontalAlignmentProperty, HorizontalAlignment.Stretch));
            cellStyle_CentralAligment.Setters.Add(new Setter(HorizontalContentAlignmentProperty, HorizontalAlignment.Center));
            cellStyle_CentralAligment.Setters.Add(new Setter(MarginProperty, new Thickness(0, 0, -1, -1)));
            cellStyle_CentralAligment.Setters.Add(new Setter(TextBlock.TextAlignmentProperty, TextAlignment.Center));
            cellStyle_CentralAligment.Setters.Add(new Setter(BorderThicknessProperty, new Thickness(0, 0, 0, 0)));
            cellStyle_CentralAligment.Setters.Add(new Setter(MinHeightProperty, 20.0));
            cellStyle_CentralAligment.Setters.Add(new Setter(TextBlock.PaddingProperty, new Thickness(10)));

            Style cellStyle_RightAligment_bold = new Style();
            cellStyle_RightAligment_bold.Setters.Add(new Setter(HorizontalAlignmentProperty, HorizontalAlignment.Stretch));
            cellStyle_RightAligment_bold.Setters.Add(new Setter(HorizontalContentAlignmentProperty, HorizontalAlignment.Right));
            cellStyle_RightAligment_bold.Setters.Add(new Setter(MarginProperty, new Thickness(0, 0, -1, -1)));
            cellStyle_RightAligment_bold.Setters.Add(new Setter(TextBlock.TextAlignmentProperty, TextAlignment.Right));
            cellStyle_RightAligment_bold.Setters.Add(new Setter(BorderThicknessProperty, new Thickness(0, 0, 0, 0)));
            cellStyle_RightAligment_bold.Setters.Add(new Setter(MinHeightProperty, 20.0));
            cellStyle_RightAligment_bold.Setters.Add(new Setter(TextBlock.PaddingProperty, new Thickness(10)));
            cellStyle_RightAligment_bold.Setters.Add(new Setter(TextBlock.FontWeightProperty, FontWeights.ExtraBold));



            Style cellStyle_RightAligment = new Style();
            cellStyle_RightAligment.Setters.Add(new Setter(HorizontalAlignmentProperty, HorizontalAlignment.Stretch));
            cellStyle_RightAligment.Setters.Add(new Setter(HorizontalContentAlignmentProperty, HorizontalAlignment.Right));
            cellStyle_RightAligment.Setters.Add(new Setter(MarginProperty, new Thickness(0, 0, -1, -1)));
            cellStyle_RightAligment.Setters.Add(new Setter(TextBlock.TextAlignmentProperty, TextAlignment.Right));
            cellStyle_RightAligment.Setters.Add(new Setter(BorderThicknessProperty, new Thickness(0, 0, 0, 0)));
            cellStyle_RightAligment.Setters.Add(new Setter(MinHeightProperty, 20.0));
            cellStyle_RightAligment.Setters.Add(new Setter(TextBlock.PaddingProperty, new Thickness(10)));



            // Without stages, the default channel list gives the same column order that
            // GenerateDataTable built from the settings.
            var stepValuesAndChannelsInfo = dravevo.PumpingScheduleType.GetChannelList();
            if (pumpingSchedule.Count != 0) stepValuesAndChannelsInfo = dravevo.PumpingScheduleType.GetChannelList(pumpingSchedule[0]);
            // Bold cells mark current, non-design channels, and only for jobs that are not
            // simulations.
            bool isJobSimulation = databases[currentDbIndex].jobList[currentJobIndex].isJobSimulation;

            int l = 0;
            for (int j = 0; j < stepValuesAndChannelsInfo.Count; j++)
            {
                var channelSettings = stepValuesAndChannelsInfo[j];
                var infoIndex = ldData.pumpingScheduleSettings.ChannelListSettings.FindIndex(x => x.name == stepValuesAndChannelsInfo[j].name);
                if (infoIndex != -1) channelSettings = ldData.pumpingScheduleSettings.ChannelListSettings[infoIndex];

                if (ChannelSelected(channelSettings))
                {
                    dgTable.Columns[l].HeaderStyle = headerStyle;
                    dgTable.Columns[l].MinWidth = 30;

                    // Date and string columns are centred; real columns are right-aligned.
                    if (channelSettings.dataType == dravevo.PumpingScheduleType.ChannelIntType.DataTypes.t_DateTime)
                    {
                        if (channelSettings.IsCurrent && !channelSettings.IsDesign && !isJobSimulation) dgTable.Columns[l].CellStyle = cellStyle_CentralAligment_bold;
                        else dgTable.Columns[l].CellStyle = cellStyle_CentralAligment;
                    }
                    else if (channelSettings.dataType == dravevo.PumpingScheduleType.ChannelIntType.DataTypes.t_Real)
                    {
                        if (channelSettings.IsCurrent && !channelSettings.IsDesign && !isJobSimulation) dgTable.Columns[l].CellStyle = cellStyle_RightAligment_bold;
                        else dgTable.Columns[l].CellStyle = cellStyle_RightAligment;
                    }
                    else if (channelSettings.dataType == dravevo.PumpingScheduleType.ChannelIntType.DataTypes.t_String)
                    {
                        if (channelSettings.IsCurrent && !channelSettings.IsDesign && !isJobSimulation) dgTable.Columns[l].CellStyle = cellStyle_CentralAligment_bold;
                        else dgTable.Columns[l].CellStyle = cellStyle_CentralAligment;
                    }
                    l++;
                }
            }

            // Headers are set last, after the styles, on the same columns.
            UpdateHeader();
        }

        private void dgTable_LoadingRow(object sender, DataGridRowEventArgs e)
        {
            DataGridRow row = e.Row;
            // Row numbers are made one-based to compare with currentStep. Every branch assigns a
            // background because the grid's virtualization can reuse rows.
            int index = e.Row.GetIndex() + 1;
            if (index != -1 && currentStep != -1)
            {
                if (index == currentStep)
                    row.Background = Brushes.LightGreen;
                else
                    row.Background = Brushes.White;
            }
            else
                row.Background = Brushes.White;
        }

        private void dgTable_SelectedCellsChanged(object sender, SelectedCellsChangedEventArgs e)
        {
            // Holds the timer refreshes back for five ticks after the user selects cells, so the
            // selection is not cleared by a rebuild right away.
            refreshTime = FREEZING_TIME;
        }

        /// <summary>
        /// Pages 1 to 5 set filter index 0 to 4; clicking the page already shown does nothing, and
        /// any other choice forces a reload, which also saves the settings.
        /// </summary>
        private void btnPage1_Click(object sender, RoutedEventArgs e)
        {
            if (ldData.pumpingScheduleSettings.pumpingScheduleViewFilterIndex1 == 0) return;
            ldData.pumpingScheduleSettings.pumpingScheduleViewFilterIndex1 = 0;
            RefreshPumpingSchedule(true);
        }

        private void btnPage2_Click(object sender, RoutedEventArgs e)
        {
            if (ldData.pumpingScheduleSettings.pumpingScheduleViewFilterIndex1 == 1) return;
            ldData.pumpingScheduleSettings.pumpingScheduleViewFilterIndex1 = 1;
            RefreshPumpingSchedule(true);
        }

        private void btnPage3_Click(object sender, RoutedEventArgs e)
        {
            if (ldData.pumpingScheduleSettings.pumpingScheduleViewFilterIndex1 == 2) return;
            ldData.pumpingScheduleSettings.pumpingScheduleViewFilterIndex1 = 2;
            RefreshPumpingSchedule(true);
        }

        private void btnPage4_Click(object sender, RoutedEventArgs e)
        {
            if (ldData.pumpingScheduleSettings.pumpingScheduleViewFilterIndex1 == 3) return;
            ldData.pumpingScheduleSettings.pumpingScheduleViewFilterIndex1 = 3;
            RefreshButtons();
            RefreshPumpingSchedule(true);
        }
        private void btnPage5_Click(object sender, RoutedEventArgs e)
        {
            if (ldData.pumpingScheduleSettings.pumpingScheduleViewFilterIndex1 == 4) return;
            ldData.pumpingScheduleSettings.pumpingScheduleViewFilterIndex1 = 4;
            RefreshPumpingSchedule(true);
        }
        /// <summary>
        /// The custom page needs at least one custom channel. When there is none, the settings
        /// dialog opens on its custom list tab. The page switches only if a custom channel exists
        /// afterwards.
        /// </summary>
        private void btnPage6_Click(object sender, RoutedEventArgs e)
        {
            if (ldData.pumpingScheduleSettings.pumpingScheduleViewFilterIndex1 == 5) return;

            if (!ldData.pumpingScheduleSettings.ChannelListSettings.Exists(x => x.IsCustom == true)) Settings_Click("CustomChannelList");
            if (ldData.pumpingScheduleSettings.ChannelListSettings.Exists(x => x.IsCustom == true))
            {
                ldData.pumpingScheduleSettings.pumpingScheduleViewFilterIndex1 = 5;
                RefreshPumpingSchedule(true);
            }
        }


        /// <summary>
        /// The second filter is 0 for current channels, 1 for design channels and 2 for both; it
        /// applies only on pages 1 to 5.
        /// </summary>
        private void btnCurrent_Click(object sender, RoutedEventArgs e)
        {
            if (ldData.pumpingScheduleSettings.pumpingScheduleViewFilterIndex2 == 0) return;
            ldData.pumpingScheduleSettings.pumpingScheduleViewFilterIndex2 = 0;
            RefreshPumpingSchedule(true);
        }

        private void btnDesign_Click(object sender, RoutedEventArgs e)
        {
            if (ldData.pumpingScheduleSettings.pumpingScheduleViewFilterIndex2 == 1) return;
            ldData.pumpingScheduleSettings.pumpingScheduleViewFilterIndex2 = 1;
            RefreshPumpingSchedule(true);
        }

        private void btnCurrentAndDesign_Click(object sender, RoutedEventArgs e)
        {
            if (ldData.pumpingScheduleSettings.pumpingScheduleViewFilterIndex2 == 2) return;
            ldData.pumpingScheduleSettings.pumpingScheduleViewFilterIndex2 = 2;
            RefreshPumpingSchedule(true);
        }

        /// <summary>
        /// Updates the page and filter buttons from the two filter indices. It returns early before
        /// the first table exists, and it needs valid job indices.
        /// </summary>
        public void RefreshButtons()
        {
            if (ldData.pumpingScheduleSettings.ChannelListSettings == null) return;
            if (dataTable == null) return;

            // Simulation jobs always show current and design channels together, so the filter is
            // forced to both and its buttons are hidden.
            if (databases[currentDbIndex].jobList[currentJobIndex].isJobSimulation)
            {
                ldData.pumpingScheduleSettings.pumpingScheduleViewFilterIndex2 = 2;
                spFilterButtons.Visibility = Visibility.Collapsed;
            }
            else
            {
                spFilterButtons.Visibility = Visibility.Visible;
            }

            for (int i = 0; i < spPagesButtons.Children.Count; i++)
            {
                if (spPagesButtons.Children[i] is Button)
                {
                    var b = spPagesButtons.Children[i] as Button;
                    // Button tags are one-based, so the tag "3" is bold when filter index 1 is 2.
                    if (b.Tag.ToString() == (ldData.pumpingScheduleSettings.pumpingScheduleViewFilterIndex1 + 1).ToString()) b.FontWeight = FontWeights.ExtraBold;
                    else b.FontWeight = FontWeights.Normal;
                }
            }

            // On the custom page, index 5, the current/design filter does not apply, so its
            // buttons are disabled.
            if (ldData.pumpingScheduleSettings.pumpingScheduleViewFilterIndex1 <= 4)
            {
                for (int i = 0; i < spFilterButtons.Children.Count; i++)
                {
                    if (spFilterButtons.Children[i] is Button)
                    {
                        var b = spFilterButtons.Children[i] as Button;
                        b.IsEnabled = true;
                        if (b.Tag.ToString() == (ldData.pumpingScheduleSettings.pumpingScheduleViewFilterIndex2 + 1).ToString()) b.FontWeight = FontWeights.ExtraBold;
                        else b.FontWeight = FontWeights.Normal;
                    }
                }
            }
            else
            {
                for (int i = 0; i < spFilterButtons.Children.Count; i++)
                {
                    if (spFilterButtons.Children[i] is Button)
                    {
                        var b = spFilterButtons.Children[i] as Button;
                        b.FontWeight = FontWeights.Normal;
                        b.IsEnabled = false;
                    }
                }
            }
        }

        /// <summary>
        /// Decides whether a channel becomes a column, in three steps. First, the channel must
        /// belong to the group for the job type: simulation or all. Second, it must belong to the
        /// group of the shown page, or be custom on page 6. Third, on pages 1 to 5, it must pass
        /// the current/design filter. For example, page 2 with filter 0 needs IsInGroupAll,
        /// IsInGroupFluid and IsCurrent for a normal job.
        /// </summary>
        private bool ChannelSelected(dravevo.PumpingScheduleType.ChannelIntType channel)
        {
            if (databases[currentDbIndex].jobList[currentJobIndex].isJobSimulation)
            {
                if (!channel.IsInGroupJobSimulation) return false;
            }
            else
            {
                if (!channel.IsInGroupAll) return false;
            }


            if (ldData.pumpingScheduleSettings.pumpingScheduleViewFilterIndex1 == 0)
            {
                if (databases[currentDbIndex].jobList[currentJobIndex].isJobSimulation)
                {
                    if (!channel.IsInGroupJobSimulation) return false;
                }
                else
                {
                    if (!channel.IsInGroupAll) return false;
                }
            }
            else if (ldData.pumpingScheduleSettings.pumpingScheduleViewFilterIndex1 == 1)
            {
                if (!channel.IsInGroupFluid) return false;
            }
            else if (ldData.pumpingScheduleSettings.pumpingScheduleViewFilterIndex1 == 2)
            {
                if (!channel.IsInGroupProppant) return false;
            }
            else if (ldData.pumpingScheduleSettings.pumpingScheduleViewFilterIndex1 == 3)
            {
                if (!channel.IsInGroupAdditives) return false;
            }
            else if (ldData.pumpingScheduleSettings.pumpingScheduleViewFilterIndex1 == 4)
            {
                if (!channel.IsInGroupBase) return false;
            }
            else if (ldData.pumpingScheduleSettings.pumpingScheduleViewFilterIndex1 == 5)
            {
                if (!channel.IsCustom) return false;
            }
            else
                return false;

            // Filter index 2 falls through both tests, so current and design channels both pass.
            if (ldData.pumpingScheduleSettings.pumpingScheduleViewFilterIndex1 <= 4)
            {
                if (ldData.pumpingScheduleSettings.pumpingScheduleViewFilterIndex2 == 0)
                {
                    if (!channel.IsCurrent) return false;
                }
                else if (ldData.pumpingScheduleSettings.pumpingScheduleViewFilterIndex2 == 1)
                {
                    if (!channel.IsDesign) return false;
                }
            }
            return true;
        }

        private void cmChangeJob_Click(object sender, RoutedEventArgs e)
        {
            // The timer stays stopped while the chooser is open. When no job can be selected, the
            // window closes before the timer would be restarted.
            timer1.Stop();
            if (ChangeJob())
            {
                if (currentDbIndex != -1 && currentJobIndex != -1) Title = ldData.WindowTitle + " - " + databases[currentDbIndex].jobList[currentJobIndex].name;
                // Rows are dropped before the forced reload, so the new job's table is built from
                // scratch.
                if (dataTable != null) dataTable.Clear();
                RefreshPumpingSchedule(true);
            }
            else
            {
                this.Close();
                return;
            }
            timer1.Start();
        }

        /// <summary>
        /// Shows the job chooser over the current list. databases is replaced by whatever the
        /// chooser returns, and the indices are updated through ref. When the chooser leaves either
        /// index at -1, the previous selection is restored. The result is false only when there is
        /// still no valid job, which happens when there was none before.
        /// </summary>
        private bool ChangeJob()
        {
            var serverList = new List<dravevo.ServerIpAndPortType>();

            var read = new dravevo.ReadDatabases(databases, serverList, mainData, dictionary);
            int newSelectedDbIndex = currentDbIndex;
            int newSelectedJobIndex = currentJobIndex;

            databases = read.ShowWindow(this, ref currentDbIndex, ref currentJobIndex);

            if (currentDbIndex == -1 || currentJobIndex == -1)
            {
                currentDbIndex = newSelectedDbIndex;
                currentJobIndex = newSelectedJobIndex;
            }

            if (currentDbIndex == -1 || currentJobIndex == -1)
            {
                return false;
            }
            else
            {
                return true;
            }

        }

        private void btnPrintOut_Click(object sender, RoutedEventArgs e)
        {
            PrintOut();
        }

        private void PrintOut()
        {
            if (dgTable == null) return;
            if (dgTable.Items.Count == 0) return;
            // The selection is cleared so no selected row is highlighted in the printed picture.
            dgTable.SelectedIndex = -1;


            var image = new Image();
            image.Stretch = Stretch.Uniform;
            image.Source = PrepareScreenShot();

            var printDialog = new print.PrintDialog1(image, dictionary);
            printDialog.Owner = this;
            printDialog.ShowDialog();
        }

        private RenderTargetBitmap PrepareScreenShot()
        {
            // At 96 dpi, one bitmap pixel equals one device-independent unit, so the bitmap has
            // the panel's on-screen size; the cast to int drops fractional pixels.
            double dpiX = 96; //destination image size 
            double dpiY = 96;//destination image size 

            var bmp = new RenderTargetBitmap((int)dpTable.ActualWidth, (int)dpTable.ActualHeight, dpiX, dpiY, PixelFormats.Pbgra32);
            bmp.Render(dpTable);

            return bmp;
        }

        private void btnExport_Click(object sender, RoutedEventArgs e)
        {
            if (dgTable == null) return;

            ExportData("", true);
        }

        /// <summary>
        /// With exportAsCSV, it writes the table as delimited text built from pumpingSchedule, not
        /// from the grid cells. Otherwise it saves a bitmap of the table panel to filepath. Any
        /// exception is shown in a message box.
        /// </summary>
        private void ExportData(string filepath, bool exportAsCSV)
        {
            if (ldData == null) return;
            if (dataTable == null) return;
            if (dataTable.Columns.Count == 0) return;

            try
            {
                if (exportAsCSV)
                {
                    dravevo.ExportData exportData = null;
                    dravevo.DataExportOptionsType exportOptions = null;

                    string db_conectionString = dravevo.DB.GetConnectionString(databases[currentDbIndex].ip, mainData);

                    // A given path uses the Excel options; without one, the save dialog supplies
                    // both the path and the options, and cancelling returns without writing.
                    if (!string.IsNullOrEmpty(filepath))
                    {
                        exportOptions = new dravevo.DataExportOptionsType(mainData, dravevo.DataExportOptionsType.SettingsType.Excel);
                        exportData = new dravevo.ExportData(mainData, exportOptions);
                    }
                    else
                    {
                        var dmsSFD = new dravevo.DMSSafeFileDialog(dictionary, mainData);
                        if (dmsSFD.ShowWindow("PumpingSchedule", out filepath, out exportOptions))
                        {
                            exportData = new dravevo.ExportData(mainData, exportOptions);
                        }
                        else
                            return;
                    }

                    // Channel names 
                    var channelNames = new List<string>();
                    var strBuilder = new System.Text.StringBuilder();
                    for (int i = 0; i < dgTable.Columns.Count; i++)
                    {
                        // The header line is taken from the visible grid headers with their line
                        // breaks turned into spaces, so each header must be a string.
                        if (dgTable.Columns[i].Visibility == Visibility.Visible)
                            channelNames.Add(((string)dgTable.Columns[i].Header).Replace(Environment.NewLine, " "));
                    }
                    strBuilder.Append(exportData.GetChannelNamesString(channelNames) + Environment.NewLine);

                    foreach (var step in pumpingSchedule)
                    {
                        var stepValuesAndChannelsInfo = dravevo.PumpingScheduleType.GetChannelList(step);

                        for (int i = 0; i < stepValuesAndChannelsInfo.Count; i++)
                        {
                            // ChannelListSettings is indexed by the position in the stage channel
                            // list. This relies on the settings order built in Window_Loaded; the
                            // channels past it (the additives) are taken as they are, as in Copy.
                            if (i < ldData.pumpingScheduleSettings.ChannelListSettings.Count ? ChannelSelected(ldData.pumpingScheduleSettings.ChannelListSettings[i]) : ChannelSelected(stepValuesAndChannelsInfo[i]))
                            {

                                if (stepValuesAndChannelsInfo[i].dataType == dravevo.PumpingScheduleType.ChannelIntType.DataTypes.t_Real)
                                {
                                    if (dravevo.ConvertDouble.TryConvertToDouble(stepValuesAndChannelsInfo[i].value, out double value))
                                    {
                                        var recalculatedValue = value;
                                        // Conversion applies only to positions inside the settings
                                        // list; values past it are written in their stored unit.
                                        if(i < ldData.pumpingScheduleSettings.ChannelListSettings.Count && stepValuesAndChannelsInfo[i].unit != "-" && !string.IsNullOrWhiteSpace(ldData.pumpingScheduleSettings.ChannelListSettings[i].selectedUnit) && ldData.pumpingScheduleSettings.ChannelListSettings[i].selectedUnit != "-")
                                        {
                                            if (unitConverter.TryGetUnitParameters(stepValuesAndChannelsInfo[i].unit, out dravevo.UnitConverter.unitType currUnit)
                                                && unitConverter.TryGetUnitParameters(ldData.pumpingScheduleSettings.ChannelListSettings[i].selectedUnit, out dravevo.UnitConverter.unitType selUnit))
                                                 recalculatedValue = dravevo.UnitConverter.CalculateValue(value, currUnit.factor, currUnit.offset, selUnit.factor, selUnit.offset); 
                                        }

                                        // Each value, including the last of a row, is followed by
                                        // the data separator; values that cannot be parsed are
                                        // written as "0".
                                        var val = dravevo.ConvertDouble.ToString(recalculatedValue, exportOptions.Digits, exportData.DecimalSeparator());
                                        strBuilder.Append(val + exportData.DataSeparator());
                                    }
                                    else
                                        strBuilder.Append("0" + exportData.DataSeparator());
                                }
                                else if (stepValuesAndChannelsInfo[i].dataType == dravevo.PumpingScheduleType.ChannelIntType.DataTypes.t_DateTime)
                                {
                                    if (dravevo.DateTimeFunction.ParseFromSQLFormat(stepValuesAndChannelsInfo[i].value, out DateTime dt))
                                    {
                                        // Dates in or before 1900 are treated as empty and written
                                        // as "-".
                                        if (dt.Year > 1900)
                                        {
                                            strBuilder.Append(exportData.ConvertDateTimeFormat(dt) + exportData.DataSeparator());
                                        }
                                        else
                                            strBuilder.Append("-" + exportData.DataSeparator());
                                    }
                                    else
                                        strBuilder.Append("-" + exportData.DataSeparator());

                                }
                                else
                                    strBuilder.Append(stepValuesAndChannelsInfo[i].value + exportData.DataSeparator());

                            }
                        }

                        strBuilder.Append(Environment.NewLine);
                    }

                    if (!string.IsNullOrEmpty(filepath))
                    {                        
                        // The text is written as UTF-16 (Encoding.Unicode), and an existing file
                        // is overwritten.
                        File.WriteAllText(filepath, strBuilder.ToString(), System.Text.Encoding.Unicode);
                    }


                }
                else
                {
                    // The picture uses the same panel rendering as printing, so it shows whatever
                    // the table currently displays.
                    print.ExportDialog.ExportBitmapToFile(PrepareScreenShot(), filepath);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void cmSettingsAll_Click(object sender, RoutedEventArgs e)
        {
            Settings_Click();
        }

        /// <summary>
        /// Opens the settings dialog on ldData, optionally on the tab whose tag is given. Accepting
        /// it forces a reload, which rebuilds the table and saves the settings.
        /// </summary>
        private void Settings_Click(String startTabItemTag = "")
        {
            var settings = new Settings(ldData, dictionary, unitConverter, startTabItemTag, databases[currentDbIndex].jobList[currentJobIndex].isJobSimulation);
            settings.Owner = this;
            if (settings.ShowDialog() == true) RefreshPumpingSchedule(true);
        }

        /// <summary>
        /// Builds the same text as the CSV export, with the same header line, selection and date
        /// handling, using its own unit converter for the current database.
        /// </summary>
        private void cmCopyToClipboard_Click(object sender, RoutedEventArgs e)
        {
            if (dgTable.Items.Count == 0) return;


            var exportOptions = new dravevo.DataExportOptionsType(mainData, dravevo.DataExportOptionsType.SettingsType.Excel);
            var exportData = new dravevo.ExportData(mainData, exportOptions);

            string conn_str = dravevo.DB.GetConnectionString(databases[currentDbIndex].ip, mainData);
            var unitConverter = new dravevo.UnitConverter(conn_str, mainData.SQLDatabaseName, nameof(dravevo.UnitConverter));


            // Channel names 
            var channelNames = new List<string>();
            var strBuilder = new System.Text.StringBuilder();
            for (int i = 0; i < dgTable.Columns.Count; i++)
            {
                if (dgTable.Columns[i].Visibility == Visibility.Visible)
                    channelNames.Add(((string)dgTable.Columns[i].Header).Replace(Environment.NewLine, " "));
            }
            strBuilder.Append(exportData.GetChannelNamesString(channelNames) + Environment.NewLine);

            foreach (var step in pumpingSchedule)
            {
                var stepValuesAndChannelsInfo = dravevo.PumpingScheduleType.GetChannelList(step);

                for (int i = 0; i < stepValuesAndChannelsInfo.Count; i++)
                {
                    bool isIndex_ok = false;
                    if(i < ldData.pumpingScheduleSettings.ChannelListSettings.Count)
                    {
                        isIndex_ok = ChannelSelected(ldData.pumpingScheduleSettings.ChannelListSettings[i]);                        
                    }
                    else
                    {
                        isIndex_ok = ChannelSelected(stepValuesAndChannelsInfo[i]);
                    }

                    if (isIndex_ok)
                    {
                        if (stepValuesAndChannelsInfo[i].dataType == dravevo.PumpingScheduleType.ChannelIntType.DataTypes.t_Real)
                        {
                            if (dravevo.ConvertDouble.TryConvertToDouble(stepValuesAndChannelsInfo[i].value, out double value))
                            {
                                var recalculatedValue = value;
                                // Inside the settings list, a selected unit in the settings is
                                // used. When that unit is blank or "-", the conversion falls back
                                // to the selected unit carried by the stage's own channel. Past
                                // the list, values are left unconverted.
                                if(i < ldData.pumpingScheduleSettings.ChannelListSettings.Count)
                                {
                                    if (stepValuesAndChannelsInfo[i].unit != "-" && !string.IsNullOrWhiteSpace(ldData.pumpingScheduleSettings.ChannelListSettings[i].selectedUnit) && ldData.pumpingScheduleSettings.ChannelListSettings[i].selectedUnit != "-")
                                    {
                                        if (unitConverter.TryGetUnitParameters(stepValuesAndChannelsInfo[i].unit, out dravevo.UnitConverter.unitType currUnit)
                                            && unitConverter.TryGetUnitParameters(ldData.pumpingScheduleSettings.ChannelListSettings[i].selectedUnit, out dravevo.UnitConverter.unitType selUnit))
                                             recalculatedValue = dravevo.UnitConverter.CalculateValue(value, currUnit.factor, currUnit.offset, selUnit.factor, selUnit.offset); 
                                    }
                                    else
                                    {
                                        if (unitConverter.TryGetUnitParameters(stepValuesAndChannelsInfo[i].unit, out dravevo.UnitConverter.unitType currUnit)
                                            && unitConverter.TryGetUnitParameters(stepValuesAndChannelsInfo[i].selectedUnit, out dravevo.UnitConverter.unitType selUnit))
                                             recalculatedValue = dravevo.UnitConverter.CalculateValue(value, currUnit.factor, currUnit.offset, selUnit.factor, selUnit.offset);
                                    }
                                }

                                // Numbers use the Excel options' Digits and decimal separator, the
                                // same as a CSV export with a given path.
                                var val = dravevo.ConvertDouble.ToString(recalculatedValue, exportOptions.Digits, exportData.DecimalSeparator());
                                strBuilder.Append(val + exportData.DataSeparator());
                            }
                            else
                                strBuilder.Append("0" + exportData.DataSeparator());
                        }
                        else if (stepValuesAndChannelsInfo[i].dataType == dravevo.PumpingScheduleType.ChannelIntType.DataTypes.t_DateTime)
                        {
                            if (dravevo.DateTimeFunction.ParseFromSQLFormat(stepValuesAndChannelsInfo[i].value, out DateTime dt))
                            {
                                if (dt.Year > 1900)
                                {
                                    strBuilder.Append(exportData.ConvertDateTimeFormat(dt) + exportData.DataSeparator());
                                }
                                else
                                    strBuilder.Append("-" + exportData.DataSeparator());
                            }
                            else
                                strBuilder.Append("-" + exportData.DataSeparator());

                        }
                        else
                            strBuilder.Append(stepValuesAndChannelsInfo[i].value + exportData.DataSeparator());

                    }
                }

                strBuilder.Append(Environment.NewLine);
                Clipboard.SetText(strBuilder.ToString());
            }
        }
    }
}
