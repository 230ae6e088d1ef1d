/*
 * Keeps the main window's state in step with its settings and the measurement database. The LDData
 * settings object is serialized to a temporary file in LSTempFolder, or to the job report
 * destination file when one is set. The timer saves it whenever the window geometry differs from
 * the stored values, Window_Closing writes the job report and disposes the chart, and
 * Window_Closed deletes the temporary file. ReadDatabases and GoToSetup pick the server, job and
 * channels and read the database list, which sets currentDbIndex and currentJobIndex.
 * RunDigitalView then rebuilds the value boxes from that list and those indexes, so they must be
 * valid before it runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using dravevo;
using LightningChartLib.WPF.Charting;
using System.Windows.Threading;
using System.IO;
using System.Windows.Resources;
using LightningChartLib.WPF.Charting.SeriesXY;
using System.ComponentModel;
using LightningChartLib.WPF.Charting.Views;
using LightningChartLib.WPF.Charting.Highlights;
using System.Diagnostics;
using System.Reflection;
using MessageBox = System.Windows.MessageBox;
using LightningChartLib.WPF.Charting.Tools;
using WindowResizeBar;
using dct;
using Xceed.Wpf.Toolkit.Primitives;
using System.Data;
using System.Windows.Controls.Primitives;
using Range = LightningChartLib.WPF.Charting.Axes.Range;
using Region = LightningChartLib.WPF.Charting.Highlights.Region;
using System.Windows.Media.TextFormatting;

namespace DataViewer
{
    /// <summary>
    /// MainWindow.xaml:n logiikka
    /// </summary>
    /// 
    public partial class MainWindow : System.Windows.Window
    {
        /// <summary>
        /// Updates user-facing channel names from the database, for every unit of the job at the
        /// given database and job indexes. The connection string comes from the first channel of
        /// the ldData field, not from the lddata parameter, so that list must not be empty.
        /// reloadWindow is set to true once any loaded channel has been renamed, and stays false
        /// when the job has no units or nothing matched.
        /// </summary>
        private void ReloadChannelTranslations(LDData lddata, List<DatabaseType> dbList, int selectedDbIndex, int selectedJobIndex, out bool reloadWindow)
        {
            reloadWindow = false;
            string connectionString = DB.GetConnectionString(ldData.channelList[0].serverIp, mainData);
            DB db = new DB(connectionString, mainData);

            if (dbList[selectedDbIndex].jobList[selectedJobIndex].unitList != null)
            {
                foreach (var unit in dbList[selectedDbIndex].jobList[selectedJobIndex].unitList)
                {
                    // The channel list is read once per unit, for this job's identifier and the
                    // unit's connection.
                    var channels = db.ReadChannelList(dbList[selectedDbIndex].jobList[selectedJobIndex].identifier, unit.connection, dictionary);

                    if (channels != null)
                    {
                        foreach (var ch in lddata.channelList)
                        {
                            // A loaded channel matches only when both its name and its unit
                            // connection agree, so a channel named "Temp" on two units is renamed
                            // only by the unit it belongs to.
                            var index = channels.FindIndex(x => x.name == ch.channelName && unit.connection == ch.unitConnection);
                            if (index == -1) continue;
                            // The user name is whatever dictionary.ExcludeTranslation returns for
                            // the matched database channel's translations and name.
                            ch.channelNameUser = dictionary.ExcludeTranslation(channels[index].channelTranslations,channels[index].name);
                            reloadWindow = true;
                        }
                        // The unit's own channel list is matched on name alone, because every
                        // entry in it already belongs to this unit.
                        for (int i = 0; i < unit.channelList.Count; i++)
                        {
                            var index = channels.FindIndex(x => x.name == unit.channelList[i].name);
                            if (index == -1) continue;
                            unit.channelList[i].nameUser = channels[index].nameUser;
                            unit.channelList[i].channelTranslations = channels[index].channelTranslations;
                        }
                    }
                }
            }
        }

        private void NamedPipe_logMessage(string message)
        {
            myLog.Save(message);
        }
        /// <summary>
        /// A new NamedPipes object is created for each message, and the text is sent on the pipe
        /// named "DMS".
        /// </summary>
        private void NamedPipe_SendToDMS(string message)
        {
            NamedPipes namedPipes = new NamedPipes();
            namedPipes.Send(message, "DMS", 1000);
        }

        /// <summary>
        /// Counts the running processes whose name equals this assembly's name. The current process
        /// is one of them, so a count of 2 means another instance is running. In that case the demo
        /// mode message is shown and true is returned.
        /// </summary>
        private bool CheckIfDvAlreadyWorks()
        {
            var count = 0;
            string processName = Assembly.GetExecutingAssembly().GetName().Name;

            foreach (var pr in Process.GetProcesses())
            {
                if (pr.ProcessName == processName)
                {
                    count++;
                    if (count >= 2)
                    {
                        System.Windows.MessageBox.Show(dictionary.Translate("CannotRunMoreCVorDVInDemoMode"), dictionary.Translate("DemoMode"));
                        return true;
                    }
                }
            }
            return false;
        }
        /// <summary>
        /// The chart data thread is aborted before the try block, so an exception from that call is
        /// not logged by the catch below. Any error after it is only logged, and the close is never
        /// cancelled here.
        /// </summary>
        private void Window_Closing(object sender, CancelEventArgs e)
        {
            if (chartGetDataThread != null) chartGetDataThread.Abort();
            try
            {
                if (timer1 != null) timer1.Stop();

                // The job report is saved only when both destination files are set. In chart view
                // the chart must also exist, while the digital and data table views need no chart.
                if (dataViewerOption == Constants.CHARTVIEW)
                {
                    if (chart != null)
                    {
                        if (!string.IsNullOrEmpty(jobReportDestinationSettingsFile) && !string.IsNullOrEmpty(jobReportDestinationPictureFile))
                        {
                            JobReportSave();
                        }
                    }
                }
                else if (dataViewerOption == Constants.DIGITALVIEW)
                {
                    if (!string.IsNullOrEmpty(jobReportDestinationSettingsFile) && !string.IsNullOrEmpty(jobReportDestinationPictureFile))
                    {
                        JobReportSave();
                    }
                }
                else if (dataViewerOption == Constants.DATATABLEVIEW)
                {
                    if (!string.IsNullOrEmpty(jobReportDestinationSettingsFile) && !string.IsNullOrEmpty(jobReportDestinationPictureFile))
                    {
                        JobReportSave();
                    }
                }

                // The chart is disposed after JobReportSave, so the report can still use it.
                if (chart != null)
                {
                    chart.Dispose();
                }

            }
            catch (Exception ex)
            {
                myLog.Save("WindowClosing: " + ex.Message);
            }
        }

        /// <summary>
        /// This runs after Window_Closing has saved, so deleting the temporary settings file does
        /// not lose the report copy, which is written to its own destination.
        /// </summary>
        private void Window_Closed(object sender, EventArgs e)
        {
            RemoveTemporarySaveFile();
        }

        private void Window_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (chart == null) return;
            UpdateLegend(ldData, chart);
        }

        /// <summary>
        /// Saves only when a view has content: a chart, value boxes in the digital panel, or the
        /// data table view. It also saves only when any of height, width, left or top differs from
        /// ldData. SaveWindowParameters runs first so that the file written by SaveSettings holds
        /// the new geometry, and the next tick then finds no difference.
        /// </summary>
        private void timer1_Timer(object sender, EventArgs e)
        {
            if (ldData != null)
            {
                if (((chart != null || spDigitalView.Children.Count > 0) || dataViewerOption == Constants.DATATABLEVIEW))
                {
                    if (!(ldData.WindowHeight == ResizeWindow.GetWindowCoordinates(this).Height && ldData.WindowWidth == ResizeWindow.GetWindowCoordinates(this).Width && ldData.WindowX == ResizeWindow.GetWindowCoordinates(this).Left && ldData.WindowY == ResizeWindow.GetWindowCoordinates(this).Top))
                    {
                        SaveWindowParameters();

                        SaveSettings();
                    }
                }

            }
        }

        /// <summary>
        /// Connects as the SQL admin user from the global Instance.mainData, not from this window's
        /// mainData field. The server and instance are joined with a backslash, so server "srv1"
        /// and SQLServerName "SQLEXPRESS" give Server=srv1\SQLEXPRESS.
        /// </summary>
        public JobType ReadLastJob(string server)
        {
            JobType lastJob;
            var cs = string.Format("Server={0}\\{1};User={2};Password={3};Integrated Security=False", server, Instance.mainData.SQLServerName, Instance.mainData.SQLAdminName, Instance.mainData.SQLAdminPassword);
            DB digitalmeasurementserver = new DB(cs, Instance.mainData);
            lastJob = digitalmeasurementserver.ReadLastJob();
            return lastJob;
        }

        /// <summary>
        /// Resolves the server and job, points the channels at them and checks that they exist,
        /// then returns the database list for those channels. It returns null after showing a
        /// warning when no channel can be used.
        /// </summary>
        private List<DatabaseType> ReadDatabases(List<ChannelViewType> channels)
        {
            List<DatabaseType> dblist = new List<DatabaseType>();

            JobType lastJob = new JobType();
            string server = primaryServer;

            // selectedJob is expected as "server;identifier". "srv1;42" gives server srv1 and
            // identifier 42. With any other number of parts, the identifier is empty and the
            // primary server is kept.
            if (!string.IsNullOrEmpty(selectedJob))
            {
                char[] delimiters = ";".ToCharArray();
                string[] parts = selectedJob.Split(delimiters);
                if (parts.Length == 2)
                {
                    server = parts[0];
                    lastJob.identifier=parts[1];
                }
                else lastJob.identifier = "";
            }


            //jobID + server id ulos selectedJobistä jos se löytyy !!
            if (string.IsNullOrEmpty(selectedJob) || string.IsNullOrEmpty(lastJob.identifier))
            {
                // With no identifier, the last job on the primary server is the default choice.
                lastJob = ReadLastJob(primaryServer);


                // When the last job's stop time has a year of 2014 or later, the user picks a job
                // in a dialog that is placed using the window centre. Otherwise the last job read
                // above is used as it is.
                if (lastJob.stopJob.Year >= 2014)
                {

                    double centreX = this.Left + (ResizeWindow.GetWindowCoordinates(this).Width / 2);
                    double centreY = this.Top + (ResizeWindow.GetWindowCoordinates(this).Height / 2);

                    List<DatabaseType> databaselist = new List<DatabaseType>();

                    ReadDatabases picker = new ReadDatabases(databaselist, ServerList, mainData, dictionary, centreX, centreY);

                    databaselist = picker.ShowWindow(this, ref currentDbIndex, ref currentJobIndex);

                    // The picker sets both indexes through ref. -1 in either one means nothing was
                    // chosen, and lastJob and the primary server are kept.
                    if (currentDbIndex != -1 && currentJobIndex != -1)
                    {
                        lastJob.name = databaselist[currentDbIndex].jobList[currentJobIndex].name;
                        lastJob.identifier = databaselist[currentDbIndex].jobList[currentJobIndex].identifier;
                        server = databaselist[currentDbIndex].ip;

                    }
                }
            }
            // The channel count is taken before the database read and checked after it.
            var ch = channels.Count;

            // Every channel is rewritten to the chosen server, SQL instance and job identifier
            // before any existence check, so the checks run against the new job.
            DB.RenameServerAndJobIdInChannelList(channels, server, mainData.SQLServerName, lastJob.identifier);


            // Only channels whose unit connection is not "DC" are counted. If none of them exists
            // in the job, the method warns and returns null, and a list made only of "DC" channels
            // also ends here.
            var k = 0;
            foreach (var c in channels.ToList())
            {
                if (c.unitConnection != "DC")
                {
                    if (DB.CheckIfChannelExists(c, mainData)) k = k + 1;
                }
            }
            if (k == 0)
            {
                MessageBox.Show(this, dictionary.Translate("CannotFindLoadedChannelsInChosenJob!"), dictionary.Translate("Warning!"));
                return null;
            }
            bool removeMissingChannels = true;
            // The "DC" channels missing from the job are listed one per line. When the dialog
            // returns true the loop ends. Otherwise the check runs again, so the prompt keeps
            // coming back until every "DC" channel is found or the dialog returns true. Nothing in
            // this loop removes a channel.
            while (removeMissingChannels)
            {
                string s_notFounds = "";
                foreach (var c in channels.ToList())
                {
                    if (c.unitConnection == "DC")
                    {
                        if (!DB.CheckIfChannelExists(c, mainData))
                        {
                            s_notFounds = s_notFounds + c.channelName + System.Environment.NewLine;

                        }
                    }
                }
                if (!string.IsNullOrEmpty(s_notFounds))
                {
                    if (MyMessageBox.ShowWindow(this, dictionary.Translate("CannotFindSomeLoadedChannelsInChosenJob") + ": " + s_notFounds +
                        dictionary.Translate("DoYouWantToRemoveThemFromLoadedSettings?") + Environment.NewLine + "(" +
                        dictionary.Translate("IfNotPressNoCreateChannelInDataCreatorAndPressNo") + ")", "Warning!")) removeMissingChannels = false;
                    else removeMissingChannels = true;
                }
                else break;
            }

            // Reads the databases for the final channel list and updates currentDbIndex and
            // currentJobIndex through ref.
            dblist = DB.ReadDatabases(channels, mainData, myLog, dictionary, ref currentDbIndex, ref currentJobIndex);

            if (ch == 0)
            {
                MessageBox.Show(this, dictionary.Translate("CannotFindLoadedChannelsInChosenJob!"), dictionary.Translate("Warning!"));
                return null;
            }
            else
            {
                DB.RenameChannelAcordingLanguage(channels, dblist, mainData, dictionary);
            }
            return dblist;
        }

        /// <summary>
        /// Appends ip only when an equal string is not already in serverIpList. Any exception is
        /// ignored and leaves the list as it was.
        /// </summary>
        private void AddToserverIpList(string ip)
        {
            try
            {
                bool alreadyInlist = false;
                foreach (var s in serverIpList)
                {
                    if (ip == s) alreadyInlist = true;
                }
                if (!alreadyInlist)
                {
                    serverIpList.Add(ip);
                }
            }
            catch { }
        }


        /// <summary>
        /// Opens the channel selection dialog with flags chosen by the current view. The second
        /// argument is false only in digital view, and the fifth is true only in chart view. When
        /// the dialog returns true and doClose is not set, the view is rebuilt from ldData.
        /// </summary>
        private void GoToSetup()
        {
            SelectingChannels selectChannels;
            if (dataViewerOption == Constants.CHARTVIEW)
            {
                selectChannels = new SelectingChannels(databaseList, true, showModifiedData, true, true, ldData, mainData, currentDbIndex, currentJobIndex, primaryServer, ServerList, previousJobName, dictionary, myLog);
            }
            else if (dataViewerOption == Constants.DIGITALVIEW)
            {
                selectChannels = new SelectingChannels(databaseList, false, showModifiedData, true, false, ldData, mainData, currentDbIndex, currentJobIndex, primaryServer, ServerList, previousJobName, dictionary, myLog);
            }
            else
                selectChannels = new SelectingChannels(databaseList, true, showModifiedData, true, false, ldData, mainData, currentDbIndex, currentJobIndex, primaryServer, ServerList, previousJobName, dictionary, myLog);
            selectChannels.XYMode = xymode;
            bool wasChanged = false, doClose = false;
            // Out parameters are always assigned by the callee, so currentDbIndex, currentJobIndex
            // and showModifiedData are overwritten even when the dialog returns false.
            if (selectChannels.ShowWindow(this, out currentDbIndex, out currentJobIndex, out showModifiedData, out wasChanged, out doClose))
            {
                if (doClose) { Close(); }
                else
                {
                    if (wasChanged) SaveSettings();
                    // The dialog may have read the databases again, so the indexes point into its own
                    // list: the databases of the chosen channels are read again.
                    databaseList = DB.ReadDatabases(ldData.channelList, mainData, myLog, dictionary, ref currentDbIndex, ref currentJobIndex);
                    if (dataViewerOption == Constants.DIGITALVIEW)
                    {
                        RunDigitalView(ldData);
                    }
                    else if (dataViewerOption == Constants.CHARTVIEW)
                    {
                        // Chart view rebuilds the digital panel as well, after the chart.
                        RunChartView(ldData);
                        RunDigitalView(ldData);
                    }
                    else if (dataViewerOption == Constants.DATATABLEVIEW)
                    {
                        // The date pickers are set before the table runs, so the table can read
                        // the job's time range from them.
                        SetDtPickers();
                        RunDataTableView();
                    }
                }
            }
            else
            {
                if (doClose) { Close();}
            }
        }

        /// <summary>
        /// Fills the start and stop pickers from JobStart and JobEnd when those differ from the
        /// default DateTime, otherwise from the current job. The stop picker falls back to
        /// DateTime.Now when the job's stopJob is the default value. A ValueChanged handler is
        /// attached only when its picker had no value, after the value is assigned. The first
        /// assignment therefore does not raise the handler, and later calls do not attach it twice.
        /// JobStart and JobEnd are then reset, so they apply only to the first fill.
        /// </summary>
        public void SetDtPickers()
        {
            bool selectValueNow = false;
            if (!dtpStartTime.Value.HasValue) selectValueNow = true;

            if (JobStart != new DateTime()) dtpStartTime.Value = JobStart;
            else dtpStartTime.Value = databaseList[currentDbIndex].jobList[currentJobIndex].startJob;
            if (selectValueNow)
            {
                dtpStartTime.ValueChanged += dtpStartTime_ValueChanged;
                JobStart = new DateTime();
            }
            selectValueNow = false;
            if (!dtpStopTime.Value.HasValue) selectValueNow = true;
            if (JobEnd != new DateTime()) dtpStopTime.Value = JobEnd;
            else if (databaseList[currentDbIndex].jobList[currentJobIndex].stopJob != new DateTime()) dtpStopTime.Value = databaseList[currentDbIndex].jobList[currentJobIndex].stopJob;
            else dtpStopTime.Value = DateTime.Now;
            if (selectValueNow)
            {
                dtpStopTime.ValueChanged += dtpStopTime_ValueChanged;
                JobEnd = new DateTime();
            }
        }

        /// <summary>
        /// Returns null unchanged when deserialization gives null. Files without title colors get
        /// four default colors. A title font size of 0 is replaced by the global default.
        /// </summary>
        public LDData LoadSettings(string filepath)
        {
            LDData lddata;
            lddata = DeserializeObject<LDData>(filepath);
            if (lddata != null)
            {
                if (lddata._titleColor == null) lddata._titleColor = new SerializedColor[] { Colors.Cyan, Colors.Black, Colors.DarkBlue, Colors.Black };
                if (lddata.titleFontSize == 0) lddata.titleFontSize = MyGlobals.defaultTitleFontSize;
            }

            return lddata;
        }

        /// <summary>
        /// Without a job report destination, the settings go to
        /// mainDirectoryPath/LSTempFolder/settingsFilename. They are also written as the default
        /// settings when no settings file path is current. Attributes such as read-only are cleared
        /// first so that the existing file can be overwritten.
        /// </summary>
        public void SaveSettings()
        {
            if (string.IsNullOrEmpty(jobReportDestinationSettingsFile))
            {
                string dstPath = Path.Combine(mainData.mainDirectoryPath, mainData.LSTempFolder, GetLSFilename());
                if (File.Exists(dstPath)) File.SetAttributes(dstPath, FileAttributes.Normal);
                SerializeObject(dstPath, ldData);
                if (string.IsNullOrEmpty(currentSettingsFilepath)) SaveDefaultSettings();
            }
            else
            {
                if (File.Exists(jobReportDestinationSettingsFile)) File.SetAttributes(jobReportDestinationSettingsFile, FileAttributes.Normal);
                SerializeObject(jobReportDestinationSettingsFile, ldData);
            }
        }
        /// <summary>
        /// Writes ldData as the default settings file in the config folder. Any failure is ignored.
        /// </summary>
        public void SaveDefaultSettings()
        {
            try
            {
                var path = Path.Combine(mainData.mainDirectoryPath, mainData.configFolder, MyGlobals.defaultSettingsFile);
                SerializeObject(path, ldData);
            }
            catch { }
        }
        /// <summary>
        /// Deletes only the temporary file that SaveSettings writes, and only when no job report
        /// destination is set and the directory, folder and view option are all non-empty.
        /// Attributes are reset first so that a read-only file can be deleted.
        /// </summary>
        private void RemoveTemporarySaveFile()
        {
            if (string.IsNullOrEmpty(jobReportDestinationSettingsFile))
            {
                if (!string.IsNullOrEmpty(mainData.mainDirectoryPath) && !string.IsNullOrEmpty(mainData.LSTempFolder))
                {
                    if (!string.IsNullOrWhiteSpace(dataViewerOption))
                    {

                        string dstPath = Path.Combine(mainData.mainDirectoryPath, mainData.LSTempFolder, GetLSFilename());
                        if (File.Exists(dstPath))
                        {
                            File.SetAttributes(dstPath, FileAttributes.Normal);
                            File.Delete(dstPath);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// SaveSettings and RemoveTemporarySaveFile both take the name from here, so they always
        /// refer to the same file.
        /// </summary>
        private string GetLSFilename()
        {
            return settingsFilename;
        }

        /// <summary>
        /// Only updates ldData in memory. SaveSettings must run to persist the new geometry.
        /// </summary>
        private void SaveWindowParameters()
        {
            if (ldData != null)
            {
                double left, top, height, width;
                ucResizeBar.GetWindowParameters(this, out left, out top, out width, out height);
                ldData.WindowHeight = height;
                ldData.WindowWidth = width;
                ldData.WindowX = left;
                ldData.WindowY = top;
            }
        }

        /// <summary>
        /// Frame style 1 gives the Windows frameless style and 2 the resize bar's own frameless
        /// style, and each shows the custom close button. Any other value restores the default
        /// frame and collapses that button. The color theme resources are applied next and the
        /// settings saved.
        /// </summary>
        public void ChangeWindowStyle()
        {
            if (ldData == null) return;
            if (ldData.WindowFrameStyle == 1)
                {
                ucResizeBar.ChangeWindowsFrameStyle(this, ResizeBar.WindowFrameStyle.WindowsNoFrame);
                ucCloseButton.Visibility = Visibility.Visible;
                ucCloseButton.ShowCloseButton();
                ucCloseButton.HideCloseButton(true);
            }

            else if (ldData.WindowFrameStyle == 2)
            {
                ucResizeBar.ChangeWindowsFrameStyle(this, ResizeBar.WindowFrameStyle.MyNoFrame);
                ucCloseButton.Visibility = Visibility.Visible;
                ucCloseButton.ShowCloseButton();
                ucCloseButton.HideCloseButton(true);
            }
            else
            {
                ucResizeBar.ChangeWindowsFrameStyle(this, ResizeBar.WindowFrameStyle.DefaultFrame);
                ucCloseButton.Visibility = Visibility.Collapsed;
                ucCloseButton.HideCloseButton(false);
            }
            myStyles.SetResource(ldData.colorTheme);
            SaveSettings();
        }

        private void LoadWindowParameters()
        {
            if (ldData != null)
            {
                ucResizeBar.LoadWindowParameters(this, ldData.WindowX, ldData.WindowY, ldData.WindowWidth, ldData.WindowHeight);
            }
        }

        public void SerializeObject(string dstFilepath, object obj)
        {
            Serialization.SerializeObject(dstFilepath, obj);
        }

        public static T DeserializeObject<T>(string filepath)
        {
            return Serialization.DeserializeObject<T>(filepath);
        }

        /// <summary>
        /// Themes 0 to 3 map to the dark, gray, blue and print-view background styles. Any other
        /// value leaves the current style in place. FindResource throws when a resource key is not
        /// found.
        /// </summary>
        public void SetBackgroundStyle()
        {
            var style = ldData.colorTheme;
            if (style == 1)
            {
                gdMainWindow.Style = this.FindResource("GrayBackgroundStyle") as Style;
            }
            else if (style == 0)
            {
                gdMainWindow.Style = this.FindResource("DarkBackgroundStyle") as Style;
            }
            else if (style == 2)
            {
                gdMainWindow.Style = this.FindResource("BlueBackgroundStyle") as Style;
            }
            else if (style == 3)
            {
                gdMainWindow.Style = this.FindResource("PrintViewBackgroundStyle") as Style;
            }
        }

        private void chart_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            ChartVisibleChanged();
        }

        /// <summary>
        /// Only the data table view handles mouse down here. The digital and chart views return
        /// without doing anything.
        /// </summary>
        private void gdMainWindow_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (dataViewerOption == Constants.DIGITALVIEW)
            {
            }
            else if (dataViewerOption == Constants.CHARTVIEW)
            {
                return;
            }
            else if (dataViewerOption == Constants.DATATABLEVIEW)
            {
                DataTableViewMouseDown(e);
            }
        }

        /// <summary>
        /// Only the chart view builds a context menu here.
        /// </summary>
        private void gdMainWindow_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            if (dataViewerOption == Constants.DIGITALVIEW)
            {
            }
            else if (dataViewerOption == Constants.CHARTVIEW)
            {
                ChartViewContextMenuOpening(e);
            }
            else if (dataViewerOption == Constants.DATATABLEVIEW)
            {
            }
        }

        /// <summary>
        /// Objects are compared by reference. For each element of ListA that is absent from ListB,
        /// the value -1 is added, so the result's Count is the number of missing elements.
        /// </summary>
        private List<int> FindElementsFromListANotExistingInListB(List<object> ListA, List<object> ListB)
        {
            List<int> notExisting = new List<int>();
            foreach (object obj in ListA)
            {
                int index = ListB.FindIndex(x => x == obj);
                if (index == -1) notExisting.Add(index);
            }
            return notExisting;
        }
        /// <summary>
        /// Rebuilds the digital panel from _ldData. It resets the digital settings to defaults when
        /// they are invalid, drops alarm and value box entries for channels that are gone, and adds
        /// defaults for new channels. It then adds one value box per channel, grouped under a
        /// header per unit, and saves the settings.
        /// </summary>
        public void RunDigitalView(LDData _ldData)
        {
            DigitalViewSettingsType settings;
            if (_ldData == null) return;
            digitalViewIsChanged = true;
            // The panel is cleared before the channel list is checked, so a null list leaves the
            // view empty.
            spDigitalView.Children.Clear();
            List<ChannelViewType> channels = _ldData.channelList;
            if (channels == null) return;

            bool removed = false;
            // Without a valid license, every channel after the first is removed from the ldData
            // field, whichever object was passed in.
            if (licStatus.valid == false)
            {
                while (ldData.channelList.Count > 1)
                {
                    ldData.channelList.RemoveAt(1);
                    removed = true;
                }
            }
            if (removed) MessageBox.Show(dictionary.Translate("RemovedSomeChannelsBecauseOfDemoMode"), dictionary.Translate("DemoMode"));

            // The flag is set when the settings are missing or their label font size is 0, and in
            // that case the settings are replaced with defaults.
            bool isAllSettingsCorrect = false;
            if (_ldData.digitalViewSettings == null)
            {
                isAllSettingsCorrect = true;
            }
            else
            {
                if (_ldData.digitalViewSettings.labelsFontSize == 0) isAllSettingsCorrect = true;
            }

            if (isAllSettingsCorrect)
            {
                _ldData.digitalViewSettings = new dravevo.DigitalViewSettingsType();
                settings = _ldData.digitalViewSettings;
                _ldData.colorTheme = 0;
                // Each pass overwrites the same fields, so after themes 0 to 3 the label color is
                // defaultLabelsColor[3]. The theme is then set to DefaultColorTheme.
                for (; _ldData.colorTheme < 4; _ldData.colorTheme++)
                {
                    settings.showLabels = MyGlobals.defaultShowLabels;
                    settings.labelsColor = MyGlobals.defaultLabelsColor[_ldData.colorTheme];
                    settings.labelsFontSize = MyGlobals.defaultLabelsFontSize;
                }
                _ldData.colorTheme = MyGlobals.DefaultColorTheme;
                settings.boxStyle = 1;
            }

            settings = _ldData.digitalViewSettings;
            string previousIdentifier = "";
            string previoseUnitConnection = "";
            List<WrapPanel> wrapPanels = new List<WrapPanel>();



            if (channels.Count > 0)
            {
                // Unit types are looked up through a converter that connects to the first
                // channel's server.
                var cs = DB.GetConnectionString(channels[0].serverIp, mainData);
                UnitConverter unitConverter = new UnitConverter(cs, mainData.SQLDatabaseName, "UnitConverter");

                if (string.IsNullOrEmpty(titleFromArguments)) this.Title = _ldData.WindowTitle + " - " + channels[0].jobName;
                else this.Title = titleFromArguments + " - " + channels[0].jobName;
                List<int> unitSeparationLine = new List<int>();

                //Validate alarm and valuebox settings --->
                if (settings.valueBoxes == null) settings.valueBoxes = new List<ValueBoxViewType>();    //Only in old settingsfiles this should happen
                        //vboxes to remove
                        for (int i = settings.valueBoxes.Count - 1; i >= 0; i = i - 1)
                {
                    // Entries are keyed by unit connection plus channel name, for example "U1" and
                    // "Temp" give "U1Temp". The loop runs backwards so that RemoveAt does not
                    // shift entries that have not been checked yet.
                    if (channels.FindIndex(x => (x.unitConnection + x.channelName) == settings.valueBoxes[i].tag) == -1)
                    {
                        settings.valueBoxes.RemoveAt(i);
                    }
                }
                //alarms to remove
                if (_ldData.alarms == null) _ldData.alarms = new List<AlarmSettingsType>();    //Only in old settingsfiles this should happen

                for (int i = _ldData.alarms.Count-1; i>=0; i=i-1)
                {
                    if (channels.FindIndex(x=>(x.unitConnection+x.channelName)==_ldData.alarms[i].tag) == -1)
                    {
                        _ldData.alarms.RemoveAt(i);
                    }
                }
                //Validate alarm and vbox settings - END<---

                List<object> objects = new List<object>();

                for (int i = 0; i < channels.Count; i++)
                {
                    //Puuttuvat alarmit heti alarmlistaan default valueilla !!
                    if (_ldData.alarms.FindIndex(x=>x.tag== (channels[i].unitConnection + channels[i].channelName)) == -1)
                    {
                        // A channel without an alarm entry gets one with both alarms off, both
                        // sounds on, and a range of 0 to 100.
                        _ldData.alarms.Add(new AlarmSettingsType()
                        {
                            tag = channels[i].unitConnection + channels[i].channelName,
                            minAlarmEnabled = false,
                            maxAlarmEnabled = false,
                            maxSoundEnabled = true,
                            minSoundEnabled = true,
                            valueMax = 100,
                            valueMin = 0
                        });
                    }

                    // A missing value box entry takes its background from the channel's Parameters
                    // when a color is found there, otherwise the global default. vboxTag then
                    // points at the entry just added.
                    var vboxTag = settings.valueBoxes.FindIndex(x => x.tag == (channels[i].unitConnection + channels[i].channelName));
                    if (vboxTag == -1)
                    {
                        var color = UnitList.GetColorFromParameters(channels[i].Parameters);
                        if (color != null)
                        {
                            Color c = (Color)color.GetValue(SolidColorBrush.ColorProperty);
                            settings.valueBoxes.Add(new ValueBoxViewType() { tag = channels[i].unitConnection + channels[i].channelName, backgroundColor = c });
                        }
                        else
                        {
                            settings.valueBoxes.Add(new ValueBoxViewType() { tag = channels[i].unitConnection + channels[i].channelName, backgroundColor = MyGlobals.defaultValueBoxBackgroundColor });
                        }
                        vboxTag = settings.valueBoxes.Count - 1;
                    }


                    // A new group starts whenever the identifier or unit connection differs from
                    // the previous channel. The first channel starts one unless both of its values
                    // are empty strings.
                    if (((channels[i].identifier != previousIdentifier || channels[i].unitConnection != previoseUnitConnection)))
                    {

                        unitSeparationLine.Add(channels.IndexOf(channels[i]));
                        StackPanel sp = new StackPanel();
                        sp.Orientation = System.Windows.Controls.Orientation.Horizontal;
                        sp.VerticalAlignment = VerticalAlignment.Center;
                        sp.HorizontalAlignment = HorizontalAlignment.Center;
                        Label label = new Label();
                        label.FontWeight = FontWeights.Bold;
                        label.Content = channels[i].unitNameUser;
                        label.FontSize = (double)settings.labelsFontSize;
                        label.Foreground = new SolidColorBrush(settings.labelsColor);
                        label.VerticalAlignment = VerticalAlignment.Center;
                        Label label2 = new Label();
                        label2.Content = "(" + channels[i].unitConnection + ")";
                        label2.FontSize = (double)settings.labelsFontSize;
                        label2.Foreground = new SolidColorBrush(settings.labelsColor);
                        label2.VerticalAlignment = VerticalAlignment.Center;
                        sp.Children.Add(label);
                        sp.Children.Add(label2);
                        if (settings.showLabels) sp.Visibility = Visibility.Visible;
                        else sp.Visibility = Visibility.Collapsed;
                        // When labels are hidden, only the first header is added, and it is
                        // collapsed. Only one wrap panel is created, so all value boxes flow into
                        // it. With labels shown, each unit gets its own header and wrap panel.
                        if (spDigitalView.Children.Count == 0 || ldData.digitalViewSettings.showLabels)
                        {
                            this.Dispatcher.Invoke((Action)(() =>
                            {
                                spDigitalView.Children.Add(sp);
                            }));
                        }
                        if (wrapPanels.Count == 0 || ldData.digitalViewSettings.showLabels)
                        {
                            wrapPanels.Add(new WrapPanel());
                            wrapPanels.Last().Tag = channels[i].unitConnection;
                            wrapPanels.Last().Style = this.FindResource("MainViewWrapPanelStyle") as Style;
                            spDigitalView.Children.Add(wrapPanels.Last() as WrapPanel);
                        }
                    }
                    bool isText = false;
                    UnitConverter.unitType unitParameters = new UnitConverter.unitType();
                    if (unitConverter.TryGetUnitParameters(channels[i].channelUnitName, out unitParameters))
                    {
                        // Channels whose unit has the physical size "text list" are shown as text
                        // boxes.
                        if (unitParameters.physicalSize == "text list") isText = true;
                    }



                    // The box reads the job at currentDbIndex and currentJobIndex, so databaseList
                    // must already hold that job.
                    ucValueBox vb = new ucValueBox(databaseList[currentDbIndex].jobList[currentJobIndex], channels[i], dictionary, isText);
                    vb.ChannelColor(new SolidColorBrush(Color.FromArgb(settings.valueBoxes[vboxTag].backgroundColor.A, settings.valueBoxes[vboxTag].backgroundColor.R, settings.valueBoxes[vboxTag].backgroundColor.G, settings.valueBoxes[vboxTag].backgroundColor.B)));
                    // The tag uses the same key as the alarm and value box entries, and
                    // vb_MouseLeave matches on it.
                    vb.Tag = channels[i].unitConnection + channels[i].channelName;

                    vb.MouseLeftButtonDown += vb_MouseLeftButtonDown;
                    vb.MouseEnter += vb_MouseEnter;
                    vb.MouseLeave += vb_MouseLeave;

                    wrapPanels.Last().Children.Add(vb);

                    previousIdentifier = channels[i].identifier;
                    previoseUnitConnection = channels[i].unitConnection;

                }


                UpdateDigitalView(_ldData);

                // Data is read here only in digital view and only when no read thread exists yet.
                // The alarm routine starts only when alarmsThread is null.
                if (dataViewerOption == Constants.DIGITALVIEW)
                {
                    if (digitalViewGetDataThread == null)
                    DigitalViewGetData(_ldData.channelList);
                }

                if (alarmsThread == null)
                {
                    AlarmSound();
                }
            }
            // Settings are saved only when there was at least one channel.
            if (channels.Count > 0)
            {
                SaveSettings();
            }
        }

        /// <summary>
        /// Acts only in chart view with a chart present. It finds the channel whose key equals the
        /// box tag and clears the highlight of the series at that same index, so series i must
        /// belong to channel i.
        /// </summary>
        private void vb_MouseLeave(object sender, MouseEventArgs e)
        {
            if (dataViewerOption != Constants.CHARTVIEW) return;
            if (chart == null) return;
            if (ldData.channelList == null) return;
            ucValueBox vb = (sender as ucValueBox);
            for (int i = 0; i < ldData.channelList.Count; i++)
            {

                if ((string)vb.Tag == ldData.channelList[i].unitConnection + ldData.channelList[i].channelName)
                {
                    chart.ViewXY.PointLineSeries[i].RemoveHighlight();
                    break;
                }
            }
        }
    }
}
