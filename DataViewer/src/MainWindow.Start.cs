using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using dravevo;

namespace DataViewer
{
    /// <summary>
    /// The start (Window_Loaded), the job report on close and the pipe to DMS
    /// </summary>
    public partial class MainWindow : System.Windows.Window
    {
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Without a DMS config there is no database to read, so the window closes, as
            // PumpingSchedule's does.
            if (string.IsNullOrEmpty(dmsConfigFilepath))
            {
                Close();
                return;
            }
            // an unknown view option gives the default view
            if (dataViewerOption != Constants.CHARTVIEW && dataViewerOption != Constants.DATATABLEVIEW) dataViewerOption = Constants.DIGITALVIEW;
            mainData = new SaveLoadMainData().Load(dmsConfigFilepath);
            System.Windows.Application.Current.Resources = dictionary.SetLanguage(mainData.language);
            myLog = new MyLog(mainData, "DataViewer");
            myLog.Save("Program start: " + dataViewerOption);
            AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;
            Closing += (s, a) => windowIsClosing = true;

            // licence: without a valid one the program runs in its demo mode (one channel, one
            // instance); the event logger has its own status
            licensePath = Path.Combine(mainData.mainDirectoryPath, mainData.configFolder, mainData.licenseFilename);
            bool isValid = Checker.Access(mainData, licensePath, Checker.Options.None | Checker.Options.B, out licStatus);
            Checker.Access(mainData, licensePath, Checker.Options.None, out elStatus);
            if (isValid)
            {
                if (licStatus.warning1 || licStatus.warning2)
                {
                    lblDemo.Foreground = licStatus.warning2 ? Brushes.Red : Brushes.Orange;
                    lblDemo.Content = dictionary.Translate("LicenseExpirationDate") + ": " + licStatus.expDate.ToShortDateString();
                    gdDemo.Visibility = Visibility.Visible;
                }
                else gdDemo.Visibility = Visibility.Collapsed;
            }
            else
            {
                lblDemo.Foreground = Brushes.Red;
                lblDemo.Content = dictionary.Translate("DemoMode");
                gdDemo.Visibility = Visibility.Visible;
                if (CheckIfDvAlreadyWorks())
                {
                    Close();
                    return;
                }
            }

            // the temporary settings file of this window, one per view
            Directory.CreateDirectory(Path.Combine(mainData.mainDirectoryPath, mainData.LSTempFolder));
            settingsFilename = Serialization.GetFilename(mainData, dataViewerOption);

            // settings handed over on the command line win; otherwise the defaults of the config
            // folder, or fresh ones
            defaultSettingsFilepath = Path.Combine(mainData.mainDirectoryPath, mainData.configFolder, MyGlobals.defaultSettingsFile);
            if (!string.IsNullOrEmpty(currentSettingsFilepath)) ldData = LoadSettings(currentSettingsFilepath);
            else if (File.Exists(defaultSettingsFilepath)) ldData = LoadSettings(defaultSettingsFilepath);
            if (ldData == null)
            {
                ldData = new LDData();
                ldData.colorTheme = MyGlobals.DefaultColorTheme;
                ldData.titleFontSize = MyGlobals.defaultTitleFontSize;
                ldData.showTitle = true;
                ldData.WindowTitle = dictionary.Translate(dataViewerOption);
                Rect r = WindowResizeBar.ResizeWindow.GetWindowCoordinates(this);
                ldData.WindowWidth = r.Width;
                ldData.WindowHeight = r.Height;
                ldData.WindowX = r.Left;
                ldData.WindowY = r.Top;
            }
            if (ldData.channelList == null) ldData.channelList = new List<ChannelViewType>();
            if (ldData.chartViewSettings != null)
            {
                if (gaugeMode) ldData.chartViewSettings.GaugeMode = true;
                hiddenSerieList = ldData.chartViewSettings.HiddenSerieList;
            }
            if (hiddenSerieList == null) hiddenSerieList = new List<string>();

            // servers: the primary one (this machine when none is given), the secondary one and
            // those connected
            if (string.IsNullOrEmpty(primaryServer)) primaryServer = Environment.MachineName;
            foreach (string ip in new[] { primaryServer, secondaryServer }.Concat(serverIpList))
                if (!string.IsNullOrEmpty(ip) && !ServerList.Exists(x => x.ip == ip)) ServerList.Add(new ServerIpAndPortType() { ip = ip, port = mainData.SQLServerName });

            LoadWindowParameters();
            ChangeWindowStyle();
            SetBackgroundStyle();
            ShowViewElements();

            // the job of the loaded channels
            lblConnectingToServer.Visibility = Visibility.Visible;
            Dispatcher.Invoke(() => { }, DispatcherPriority.Render);
            try
            {
                if (ldData.channelList.Count > 0) databaseList = ReadDatabases(ldData.channelList);
            }
            catch (Exception ex)
            {
                myLog.Save("ReadDatabases: " + ex.Message);
                databaseList = null;
            }
            lblConnectingToServer.Visibility = Visibility.Collapsed;

            if (databaseList == null || currentDbIndex == -1 || currentJobIndex == -1 || ldData.channelList.Count == 0)
            {
                if (databaseList == null) databaseList = new List<DatabaseType>();
                GoToSetup();
            }
            else RunView();
            // the setup can close the window
            if (windowIsClosing) return;

            lsDataWatcher.Tick += lsDataWatcher_Tick;
            lsDataWatcher.Interval = TimeSpan.FromSeconds(1);
            lsDataWatcher.Start();

            int pid = Process.GetCurrentProcess().Id;
            NamedPipe_StartListen(pid.ToString());
            if (!string.IsNullOrEmpty(currentSettingsFilepath))
            {
                if (dataViewerOption == Constants.CHARTVIEW) NamedPipe_SendToDMS(Constants.NP_CHARTVIEW_LOADED + pid);
                else if (dataViewerOption == Constants.DATATABLEVIEW) NamedPipe_SendToDMS(Constants.NP_DATATABLEVIEW_LOADED + pid);
                else NamedPipe_SendToDMS(Constants.NP_DIGITALVIEW_LOADED + pid);
            }
        }

        /// <summary>
        /// Shows the elements of the view chosen by DataViewerOption: the chart view frame with the
        /// digital value boxes above the chart, the digital view alone, or the data table view.
        /// </summary>
        private void ShowViewElements()
        {
            bool table = dataViewerOption == Constants.DATATABLEVIEW;
            bool chartView = dataViewerOption == Constants.CHARTVIEW;
            dpDataTableView.Visibility = table ? Visibility.Visible : Visibility.Collapsed;
            bdChartView.Visibility = table ? Visibility.Collapsed : Visibility.Visible;
            spChartView.Visibility = chartView ? Visibility.Visible : Visibility.Collapsed;
            // the digital view fills the window (the last child of the frame fills it), or is a
            // strip above the chart
            if (!chartView)
            {
                System.Windows.Controls.DockPanel frame = (System.Windows.Controls.DockPanel)bdChartView.Child;
                frame.Children.Remove(gdDigitalView);
                frame.Children.Add(gdDigitalView);
            }
            else gdDigitalView.MaxHeight = 200;
        }

        /// <summary>
        /// Starts the view chosen by DataViewerOption for the loaded channels
        /// </summary>
        private void RunView()
        {
            if (dataViewerOption == Constants.CHARTVIEW)
            {
                RunChartView(ldData);
                RunDigitalView(ldData);
            }
            else if (dataViewerOption == Constants.DATATABLEVIEW)
            {
                SetDtPickers();
                RunDataTableView();
            }
            else RunDigitalView(ldData);
        }

        /// <summary>
        /// Once a second: the digital values, the alarms, in the chart view the annotations following
        /// the newest points and (every ten seconds) the events; a quick
        /// job report closes the window (which saves the report) once the view shows its data.
        /// </summary>
        private void lsDataWatcher_Tick(object sender, EventArgs e)
        {
            if (ldData == null) return;
            if (latestValues != null && digitalViewIsChanged)
            {
                UpdateDigitalView(ldData);
                digitalViewIsChanged = false;
            }
            if (dataViewerOption == Constants.CHARTVIEW) UpdateGrowingAnnotations();
            if (dataViewerOption == Constants.CHARTVIEW && chart != null && ++cnt1 >= 10)
            {
                cnt1 = 0;
                RefreshEvents(false);
            }
            if (quickJobReport && viewIsReady && ++cnt2 >= 2) Close();
        }

        /// <summary>
        /// Saves the picture of the view and the settings into the files named by the arguments
        /// DestinationPictureFilepath and DestinationSettingFilepath (JobReport puts them into the
        /// report).
        /// </summary>
        private void JobReportSave()
        {
            try
            {
                rctWindowCover.Visibility = Visibility.Collapsed;
                UpdateLayout();
                print.ExportDialog.ExportBitmapToFile(TakePicture(), jobReportDestinationPictureFile);
                SaveSettings();
            }
            catch (Exception ex)
            {
                if (myLog != null) myLog.Save("JobReportSave: " + ex.Message);
            }
        }

        /// <summary>
        /// Picture of the window's content as it is shown
        /// </summary>
        private BitmapSource TakePicture()
        {
            int width = Math.Max(1, (int)gdMainWindow.ActualWidth), height = Math.Max(1, (int)gdMainWindow.ActualHeight);
            RenderTargetBitmap bitmap = new RenderTargetBitmap(width, height, 96, 96, PixelFormats.Pbgra32);
            bitmap.Render(gdMainWindow);
            return bitmap;
        }

        /// <summary>
        /// Listens on a pipe named after the process id, so DMS can close or activate this window
        /// </summary>
        private void NamedPipe_StartListen(string namedPipe)
        {
            NamedPipes namedPipes = new NamedPipes();
            namedPipes.logMessage += NamedPipe_logMessage;
            namedPipes.PipeMessage += NamedPipe_PipeMessage;
            namedPipes.Listen(namedPipe, 1);
        }

        private void NamedPipe_PipeMessage(string message)
        {
            if (message == Constants.NP_CLOSEWINDOW || message == Constants.NP_FORCE_CLOSEWINDOW) Dispatcher.Invoke(() => Close());
            else if (message == Constants.NP_ACTIVATE_WINDOW) Dispatcher.Invoke(() => Activate());
        }
    }
}
