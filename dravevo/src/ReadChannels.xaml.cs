/*
 * Runs a modal dialog for choosing channels from the units of one job on one database server,
 * picking a display unit and Y-axis number for each, and watching live values of the selected
 * unit. The caller builds the dialog with its database list and indexes, then calls a ShowWindow
 * overload, which stores the display options and blocks in ShowDialog. The same list object is
 * returned, with isSelected, unit, unitUser and the A0/B0/A1/B1 coefficients changed in place.
 * Window_Loaded reads unit metadata, fills the unit list and starts a background thread that polls
 * the newest data row every 500 ms until Window_Closing clears startReadingData. Row controls
 * register themselves through Loaded handlers, and edits that add selections or axis labels pass
 * through CheckNumberOfAxes, which rejects more than ten distinct axis labels among selected
 * channels.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace dravevo
{
    public partial class ReadChannels : Window
    {

        /// <summary>
        /// When true the axes panel and axis-number column are shown, and CheckNumberOfAxes
        /// enforces its axis limit; when false that check always passes.
        /// </summary>
        private bool axesListVisible = false;
        /// <summary>
        /// Held by reference, not copied, so every change to jobs, units and channels here is seen
        /// by the caller through the list ShowWindow returns.
        /// </summary>
        private List<DatabaseType> databaseList;
        /// <summary>
        /// Together with currentJobIndex this picks the one job whose units and channels the dialog
        /// shows and edits; both are fixed for the dialog's lifetime.
        /// </summary>
        private int currentDbIndex = 0;
        private int currentJobIndex = 0;
        /// <summary>
        /// Header "select all" checkbox, captured by cbSelectAll_Loaded; it stays null until that
        /// handler runs, and RefreshChannelListView checks for this.
        /// </summary>
        private CheckBox cbHeaderSelectAll;    
        /// <summary>
        /// One axis-number combo per channel id, matched through the combo's Tag;
        /// cbUnit_SelectionChanged reads the chosen axis from here.
        /// </summary>
        private List<ComboBox> cblAxisNumber = new List<ComboBox>();
        /// <summary>
        /// Axis digit parsed from a channel's unitUser suffix by cbUnit_Loaded; cbAxisNumber_Loaded
        /// gives the latest stored value to a combo it registers.
        /// </summary>
        private int prevoiusIndex = 0;
        private UnitConverter unitConverter;
        private dct.LngDictionary dictionary;
        /// <summary>
        /// Value labels currently loaded in channel rows, kept by the Loaded and Unloaded handlers;
        /// the polling thread writes into them through the dispatcher.
        /// </summary>
        private List<Label> actualValuesLabels = new List<Label>();
        /// <summary>
        /// Loop flag of the polling thread started by ReadData; set to false on closing, and also
        /// by the thread itself when the job has a stop time.
        /// </summary>
        private bool startReadingData = false;
        private bool onlyOneChannel = false;
        private bool disableChannelUnit = false;
        private string DBdatabaseName;
        private string DBusername;
        private string DBpassword;
        /// <summary>
        /// An empty string means no physical-size filter; otherwise only channels whose unitOrigin
        /// has this physical size are listed.
        /// </summary>
        private string physicalSizeFilter = "";
        /// <summary>
        /// Rows from UnitConverter.GetPhysicalSizes; column 0 is compared with a unit's
        /// physicalSize, and row k sits at combo index k + 1 because "All" takes index 0.
        /// </summary>
        List<string[]> physicalSizes = null;
        MainData mainData = null;

        /// <summary>
        /// Stores the shared list, the indexes and the SQL database name and credentials taken from
        /// mainData; no database is opened until Window_Loaded.
        /// </summary>
        public ReadChannels(List<DatabaseType> databaseList, int currentDbIndex, int currentJobIndex, MainData mainData, dct.LngDictionary dictionary)
        {
            InitializeComponent();
            // The dictionary's resources replace the window's own, so text bound to those
            // resources shows in the chosen language.
            this.Resources = dictionary.SetLanguage();
            this.databaseList = databaseList;
            this.currentDbIndex = currentDbIndex;
            this.currentJobIndex = currentJobIndex;
            this.mainData = mainData;
            this.DBdatabaseName = mainData.SQLDatabaseName;
            this.DBusername = mainData.SQLAdminName;
            this.DBpassword = mainData.SQLAdminPassword;
            this.dictionary = dictionary;
        }
        /// <summary>
        /// Overload that also fixes a physical-size filter; a non-empty filter makes Window_Loaded
        /// show it as the only, disabled choice.
        /// </summary>
        public List<DatabaseType> ShowWindow(Window owner, bool axesListVisible, bool onlyOneChannel, bool disableChannelUnit, string physicalSizeFilter)
        {
            Owner = owner;
            this.axesListVisible = axesListVisible;
            this.onlyOneChannel = onlyOneChannel;
            this.disableChannelUnit = disableChannelUnit;
            this.physicalSizeFilter = physicalSizeFilter;
            return ShowWindow();
        }

        public List<DatabaseType> ShowWindow(Window owner, bool axesListVisible, bool onlyOneChannel, bool disableChannelUnit)
        {
            Owner = owner;
            this.axesListVisible = axesListVisible;
            this.onlyOneChannel = onlyOneChannel;
            this.disableChannelUnit = disableChannelUnit;
            return ShowWindow();
        }

        public List<DatabaseType> ShowWindow(Window owner, bool axesListVisible)
        {
            Owner = owner;
            this.axesListVisible = axesListVisible;
            return ShowWindow();
        }

        /// <summary>
        /// Sizes the window for the axes option, then blocks until the dialog closes and returns
        /// the shared list with the user's edits.
        /// </summary>
        private List<DatabaseType> ShowWindow()
        {
            if (!axesListVisible)
            {
                // Without the axes panel the axis column collapses to zero width and loses its
                // header, and the window is made 80 pixels narrower.
                gvcAxisNumber.Width = 0;
                this.Width = 990;
                gvcAxisNumber.Header = "";
            }
            else
            {
                this.MinWidth = 1070;
                this.Width = 1070;
            }
                       
            ShowDialog();

            return databaseList;
        }

        /// <summary>
        /// Unlike the other overloads, this one skips the width setup and sets no onlyOneChannel or
        /// unit options, so those keep their current values.
        /// </summary>
        public List<DatabaseType> ShowWindow(Window owner)
        {
            Owner = owner;
            axesListVisible = false;
            ShowDialog();

            return databaseList;
        }

        /// <summary>
        /// The channel grid fills the remaining height; the axes group box takes an extra 200
        /// pixels, hence 355 instead of 155.
        /// </summary>
        private void Window_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (axesListVisible) gdDatabases.Height = ActualHeight - 355;
            else gdDatabases.Height = ActualHeight - 155;
        }


        /// <summary>
        /// Order matters here: units and physical sizes must be loaded before the unit list is
        /// filled, and the first unit selected before polling starts.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // nacitani UnitConvertor z databaze
            string connString = string.Format("Server={0}\\{1};Initial Catalog={2};User={3};Password={4};Integrated Security=False",
                databaseList[currentDbIndex].ip,
                databaseList[currentDbIndex].port,
                DBdatabaseName,
                DBusername,
                DBpassword);
            unitConverter = new UnitConverter(connString, DBdatabaseName, "UnitConverter");
            unitConverter.ReadDefaultUnitsAndUpdate(mainData);

            // An empty filter lets the user choose; "All" is added first, so combo index k > 0
            // maps to physicalSizes[k - 1].
            if (physicalSizeFilter == "")
            {
                cbPhysicalSizeFilter.IsEnabled = true;
                physicalSizes = unitConverter.GetPhysicalSizes();
                cbPhysicalSizeFilter.Items.Add(dictionary.Translate("All"));

                foreach (string[] item in physicalSizes)
                {                  
                    cbPhysicalSizeFilter.Items.Add(dictionary.ExcludeTranslation(item[1],item[0]));
                }
                cbPhysicalSizeFilter.SelectedIndex = 0;
                // The handler is attached only after SelectedIndex is set to 0, so the initial
                // selection does not trigger a channel list refresh.
                cbPhysicalSizeFilter.SelectionChanged += cbPhysicalSizeFilter_SelectionChanged;
            }
            else
            {
                // A fixed filter is shown as its raw value and cannot be changed; no handler is
                // attached, so physicalSizeFilter stays as given.
                cbPhysicalSizeFilter.Items.Add(physicalSizeFilter);
                cbPhysicalSizeFilter.IsEnabled = false;
                cbPhysicalSizeFilter.SelectedIndex = 0;
            }

            if (axesListVisible)
            {
                gbAxesConfig.Visibility = Visibility.Visible;
                this.Height = 680d;
                MinHeight = 600d;
            }
            else
            {
                this.Height = 500;
                MinHeight = 400d;
                // The shorter window is moved down 85 pixels.
                this.Top += 85;
                gbAxesConfig.Visibility = Visibility.Hidden;
            }

            // A database with no jobs leaves the lists empty and never starts polling.
            if (databaseList[currentDbIndex].jobList.Count == 0) return;

            ReadUnitListData();
            RefreshUnitListView();
            // Selecting the first unit raises lvUnitList_SelectionChanged, which loads and shows
            // that unit's channels.
            if (lvUnitList.Items.Count > 0) lvUnitList.SelectedIndex = 0;

            // Fills the axes list from the selections already present, without a warning even if
            // there are too many axes.
            CheckNumberOfAxes(false);
            startReadingData = true;
            ReadData();
        }

        /// <summary>
        /// Index 0 is "All" and clears the filter; any other index selects column 0 of the matching
        /// physicalSizes row, offset by one.
        /// </summary>
        private void cbPhysicalSizeFilter_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (cbPhysicalSizeFilter.SelectedIndex == 0) physicalSizeFilter = "";
            else physicalSizeFilter = physicalSizes[cbPhysicalSizeFilter.SelectedIndex-1][0];
            RefreshChannelListView();
            ChannelListScrollOnTop();
        }

        /// <summary>
        /// Clearing the flag ends the polling loop at its next check, within about 500 ms; the
        /// thread is a background thread and does not keep the process alive.
        /// </summary>
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {           
            startReadingData = false;
        }

        /// <summary>
        /// Starts a background thread that polls the newest row of the selected unit's data table
        /// every 500 ms and shows its values in the row labels.
        /// </summary>
        private void ReadData()
        {
            System.Threading.Thread oThread = new System.Threading.Thread(() =>
            {


                // The thread opens its own DB object with a connection string built from the same
                // server, database name and credentials.
                DB db = new DB(DB.GetConnectionString(
                    databaseList[currentDbIndex].ip,
                    databaseList[currentDbIndex].port,
                    DBdatabaseName,
                    DBusername,
                    DBpassword),mainData);

                // A job with a stop time set is treated as finished, so the loop never runs and
                // the labels are left unchanged.
                if (databaseList[currentDbIndex].jobList[currentJobIndex].stopJob != default(DateTime)) startReadingData = false;
                while (startReadingData)
                {
                    bool valueFilled = false;
                    int id = -1;
                    try
                    {
                        int selectedUnit = -1;
                        // SelectedIndex belongs to the UI thread, so it is read through a
                        // synchronous Dispatcher.Invoke before the model is indexed.
                        lvUnitList.Dispatcher.Invoke(new Action(() =>
                        {
                            selectedUnit = lvUnitList.SelectedIndex;
                        }), null);

                        if (selectedUnit != -1)
                        {
                            // Channels of the selected unit are turned into view objects so
                            // DB.ReadDataLine gets each name and the A0/B0/A1/B1 coefficients.
                            List<ChannelViewType> channels = ConvertChannelList(databaseList[currentDbIndex].jobList[currentJobIndex].unitList[selectedUnit].channelList);
                            if (channels.Count > 0)
                            {
                                // The table name is built from the job identifier and the unit's
                                // connection, so each unit reads its own data table.
                                string dataTableName =
                                    DB.GetDataTableName(databaseList[currentDbIndex].jobList[currentJobIndex].identifier, databaseList[currentDbIndex].jobList[currentJobIndex].unitList[selectedUnit].connection);

                                int _Id;
                                if (db.ReadTopId(dataTableName, out _Id))
                                {
                                    // A top id of -1 or a failed read leaves valueFilled false,
                                    // and every label then shows "-".
                                    if (_Id != -1 && _Id != id)
                                    {
                                        DateTime timeValue;
                                        float[] actualData = db.ReadDataLine(dataTableName, _Id, channels, out timeValue);
                                        if (actualData != null)
                                        {
                                            RefreshActualData(channels, actualData);
                                            valueFilled = true;
                                        }
                                    }
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // A failure is logged and shown, and the loop keeps running, so a lasting
                        // error repeats every 500 ms.
                        MyLog.Write(mainData, "ReadData: " + ex.Message);
                        MessageBox.Show(ex.Message);
                    }

                    if (!valueFilled)
                    {
                        RefreshActualData(null, null);
                    }

                    System.Threading.Thread.Sleep(500);
                }
            });
            oThread.IsBackground = true;
            oThread.Start();
        }

        /// <summary>
        /// Null input resets every loaded label to "-"; otherwise data[i] belongs to channels[i]
        /// and goes to the label whose Tag equals that channel's name.
        /// </summary>
        private void RefreshActualData(List<ChannelViewType> channels, float[] data)
        {
            if (channels == null || data == null)
            {
                lvUnitList.Dispatcher.Invoke(new Action(() =>
                {
                    foreach (Label lbl in actualValuesLabels)
                    {
                        lbl.Content = "-";
                    }
                }), null);
            }
            else
            {
                for (int i = 0; i < channels.Count; i++)
                {
                    // Invoke is synchronous, so the lambda reads i before the loop moves on;
                    // labels of channels not in the list keep their old content.
                    lvUnitList.Dispatcher.Invoke(new Action(() =>
                    {
                        int id = actualValuesLabels.FindIndex(x => x.Tag.ToString() == channels[i].channelName);
                        if (id != -1)
                        {
                            // If the data line is shorter than the channel list, the channels past
                            // its end show "-" instead of a number.
                            if (data.Length > i)
                            {
                                actualValuesLabels[id].Content = ConvertDouble.ToString(data[i], 4);
                            }
                            else
                            {
                                actualValuesLabels[id].Content = "-";
                            }
                        }
                    }),null);
                }
            }            
        }

        /// <summary>
        /// Builds new view objects with the axis id, names, units and coefficients of each channel,
        /// in the same order as the input list.
        /// </summary>
        private List<ChannelViewType> ConvertChannelList(List<ChannelType> channels)
        {
            List<ChannelViewType> newChannels = new List<ChannelViewType>();
            foreach (ChannelType channel in channels)
            {
                ChannelViewType newChannel = new ChannelViewType()
                {
                    yAxisId = channel.AxisId,
                    channelName = channel.name,
                    channelUnitName = channel.unit,
                    channelNameUser = channel.nameUser,
                    channelUnitNameUser = channel.unitUser,
                    A0 = channel.A0,
                    B0 = channel.B0,
                    A1 = channel.A1,
                    B1 = channel.B1
                };
                newChannels.Add(newChannel);
            }
            return newChannels;
        }

        /// <summary>
        /// Fills one row's unit combo; Tag holds the channel id, which is looked up in the channel
        /// list of the selected unit.
        /// </summary>
        private void cbUnit_Loaded(object sender, RoutedEventArgs e)
        {
            ComboBox cb = sender as ComboBox;
            if (disableChannelUnit) cb.IsEnabled = false;
            int i = databaseList[currentDbIndex].jobList[currentJobIndex].unitList[lvUnitList.SelectedIndex].channelList.FindIndex(x => x.id == (int)cb.Tag);
            string originalUnit = databaseList[currentDbIndex].jobList[currentJobIndex].unitList[lvUnitList.SelectedIndex].channelList[i].unit;
            ChannelType channel = databaseList[currentDbIndex].jobList[currentJobIndex].unitList[lvUnitList.SelectedIndex].channelList[i];
            prevoiusIndex = 0;
            // An axis suffix is " (d)" with one digit after at least one other character; for "mm
            // (2)" (length 6) index 3 is '(', and 2 is parsed from index 4.
            if (channel.unitUser.Length > 4)
            {
                if (channel.unitUser.EndsWith(")") && channel.unitUser[channel.unitUser.Length - 3] == '(')
                {
                    prevoiusIndex = Convert.ToInt32(channel.unitUser[channel.unitUser.Length - 2].ToString());
                }
            }

            UnitConverter.unitType unitType = new UnitConverter.unitType();
            // For a known unit, every unit of the same physical size is offered; a selected
            // channel keeps its current unit, others preselect the name in the returned unit
            // parameters.
            if (unitConverter.TryGetUnitParameters(originalUnit, out unitType))
            {
                int index = 0;
                string unitDefault = unitType.name;
                foreach (var item in unitConverter.GetFilteredUnitList(UnitConverter.FilterType.physicalSize, unitType.physicalSize))
                {
                    cb.Items.Add(new unitViewType()
                    {
                        unitName = item.name,
                        translation = dictionary.ExcludeTranslation(item.nameUser, item.name)
                    });

                    if (channel.isSelected)
                    {
                        if (item.name == originalUnit) cb.SelectedIndex = index;
                    }
                    else
                    {
                        if (item.name == unitDefault) cb.SelectedIndex = index;
                    }

                    index++;
                }
            }
            else
            {
                // An unknown unit offers only itself, untranslated, so the channel's unit cannot
                // be changed.
                cb.Items.Add(new unitViewType() { unitName = originalUnit, translation = originalUnit});
                cb.SelectedIndex = 0;
            }
            
        }

        /// <summary>
        /// Changing a channel's unit changes its axis label (unitUser), so the new state goes
        /// through the axis limit before the conversion coefficients are taken.
        /// </summary>
        private void cbUnit_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ComboBox cb = sender as ComboBox;
            int i = databaseList[currentDbIndex].jobList[currentJobIndex].unitList[lvUnitList.SelectedIndex].channelList.FindIndex(x => x.id == (int)cb.Tag);
            unitViewType unit = (unitViewType)cb.SelectedItem;
            ChannelType channel = databaseList[currentDbIndex].jobList[currentJobIndex].unitList[lvUnitList.SelectedIndex].channelList[i];
            UnitConverter.unitType unitOrigin;
            UnitConverter.unitType unitNow;
            string previousUnitUser = channel.unitUser;
            string previousUnit = channel.unit;

            if (channel.unitUser.Length > 4)
            {
                // The old " (d)" suffix is removed, and the chosen axis number is added again
                // after the new unit's text.
                if (channel.unitUser.EndsWith(")") && channel.unitUser[channel.unitUser.Length - 3] == '(') channel.unitUser = channel.unitUser.Remove(channel.unitUser.Length - 4);
            }

            int id = cblAxisNumber.FindIndex(x => (int)x.Tag == channel.id);
            // An axis combo index of 0 means no axis number, so unitUser is just the translated
            // unit; index 2 with "V" gives "V (2)".
            if (id != -1 && cblAxisNumber[id].SelectedIndex > 0) channel.unitUser = unit.translation + " (" + cblAxisNumber[id].SelectedIndex + ")";
            else channel.unitUser = unit.translation;
            channel.unit = unit.unitName;
            if (CheckNumberOfAxes(true))
            {
                // A0/B0 come from the channel's origin unit and A1/B1 from the new unit, as factor
                // and offset; if either unit is unknown the old coefficients stay.
                if (unitConverter.TryGetUnitParameters(unit.unitName, out unitNow) && unitConverter.TryGetUnitParameters(channel.unitOrigin, out unitOrigin))
                {
                    channel.A0 = unitOrigin.factor;
                    channel.B0 = unitOrigin.offset;
                    channel.A1 = unitNow.factor;
                    channel.B1 = unitNow.offset;
                }
            }
            else
            {
                // The change is rolled back by restoring the previous unit and display text, and
                // reselecting the item whose unitName equals the previous unit.
                channel.unit = previousUnit;
                channel.unitUser = previousUnitUser;
                for (int k = 0; k < cb.Items.Count; k++)
                {
                    unitViewType u = cb.Items[k] as unitViewType;
                    if (u.unitName == previousUnit)
                    {
                        cb.SelectedIndex = k;
                        break;
                    }
                }                
            }
        }

        /// <summary>
        /// Loads the job's unit list from the server; a job that already has units only gains the
        /// unit with connection "DC" when the server has one and the job does not.
        /// </summary>
        private void ReadUnitListData()
        {
            List<UnitType> unitListDc = new List<UnitType>();

            // This connection string has no Initial Catalog, unlike the one built in Window_Loaded
            // and the polling thread.
            string connString = string.Format("Server={0}\\{1};User={2};Password={3};Integrated Security=False",
                databaseList[currentDbIndex].ip,
                databaseList[currentDbIndex].port,
                DBusername,
                DBpassword);

            DB db = new DB(connString, mainData);
            unitListDc = db.ReadUnitList(databaseList[currentDbIndex].jobList[currentJobIndex].identifier, dictionary);

            if (databaseList[currentDbIndex].jobList[currentJobIndex].unitList.Count > 0)
            {
                int id = unitListDc.FindIndex(x => x.connection == "DC");
                if (id != -1)
                {
                    if (!databaseList[currentDbIndex].jobList[currentJobIndex].unitList.Exists(x => x.connection == "DC"))
                    {
                        databaseList[currentDbIndex].jobList[currentJobIndex].unitList.Add(unitListDc[id]);
                    }
                }
            }
            else
            {
                // A job with no units takes the server list as a whole, replacing the empty list
                // object.
                databaseList[currentDbIndex].jobList[currentJobIndex].unitList = unitListDc;
            }
        }

        /// <summary>
        /// Clearing and refilling resets the list's selection, so the caller selects a unit again
        /// afterwards.
        /// </summary>
        private void RefreshUnitListView()
        {
            lvUnitList.Items.Clear();
            foreach (UnitType unit in databaseList[currentDbIndex].jobList[currentJobIndex].unitList)
            {
                lvUnitList.Items.Add(unit);
            }
         
        }

        /// <summary>
        /// Reloads the selected unit's channels from the server and keeps the settings of channels
        /// that were selected, matching them by name.
        /// </summary>
        private void ReadChannelListData()
        {
            if (lvUnitList.SelectedIndex == -1) return;

            string connString = string.Format("Server={0}\\{1};User={2};Password={3};Integrated Security=False",
                databaseList[currentDbIndex].ip,
                databaseList[currentDbIndex].port,
                DBusername,
                DBpassword);

            DB db = new DB(connString, mainData);
            List<ChannelType> localChannelList = new List<ChannelType>();
            localChannelList = db.ReadChannelList(databaseList[currentDbIndex].jobList[currentJobIndex].identifier, databaseList[currentDbIndex].jobList[currentJobIndex].unitList[lvUnitList.SelectedIndex].connection, dictionary);

            // Copies are made of the selected channels only, so unselected channels end up with
            // the values just read from the server.
            List<ChannelType> localChannelListBackup = new List<ChannelType>();

            foreach (ChannelType ch in databaseList[currentDbIndex].jobList[currentJobIndex].unitList[lvUnitList.SelectedIndex].channelList)
            {
                if (ch.isSelected)
                {
                    localChannelListBackup.Add(new ChannelType()
                    {
                        A0 = ch.A0,
                        A1 = ch.A1,
                        AxisId = ch.AxisId,
                        B0 = ch.B0,
                        B1 = ch.B1,
                        id = ch.id,
                        isSelected = ch.isSelected,
                        name = ch.name,
                        nameUser = ch.nameUser,
                        orderIndex = ch.orderIndex,
                        unit = ch.unit,
                        unitOrigin = ch.unitOrigin,
                        unitUser = ch.unitUser
                    });
                }
            }

            // The fresh list replaces the old one; only channels whose name matches a backup get
            // its settings back, while nameUser and Parameters stay as read.
            databaseList[currentDbIndex].jobList[currentJobIndex].unitList[lvUnitList.SelectedIndex].channelList = localChannelList;

            foreach (ChannelType channel in databaseList[currentDbIndex].jobList[currentJobIndex].unitList[lvUnitList.SelectedIndex].channelList)
            {
                int index = localChannelListBackup.FindIndex(x => x.name == channel.name);
                if (index != -1)
                {
                    channel.A0 = localChannelListBackup[index].A0;
                    channel.A1 = localChannelListBackup[index].A1;
                    channel.AxisId = localChannelListBackup[index].AxisId;
                    channel.B0 = localChannelListBackup[index].B0;
                    channel.B1 = localChannelListBackup[index].B1;
                    channel.id = localChannelListBackup[index].id;
                    channel.isSelected = localChannelListBackup[index].isSelected;
                    channel.name = localChannelListBackup[index].name;
                    channel.orderIndex = localChannelListBackup[index].orderIndex;
                    channel.unit = localChannelListBackup[index].unit;
                    channel.unitOrigin = localChannelListBackup[index].unitOrigin;
                    channel.unitUser = localChannelListBackup[index].unitUser;
                }
            }

        }

        /// <summary>
        /// Rebuilds the channel grid from the model and sets the header checkbox from the channels
        /// actually listed.
        /// </summary>
        private void RefreshChannelListView()
        {
            lvChannelList.Items.Clear();

            bool allSelected = true;
            // Sorting changes the model list's order in place; unchecking the sort in
            // cbSortByChannelName_Click reloads the list to restore the server order.
            if (cbSortByChannelName.IsChecked == true)
            {
                databaseList[currentDbIndex].jobList[currentJobIndex].unitList[lvUnitList.SelectedIndex].channelList.Sort((s1, s2) =>
                {
                    return s1.nameUser.CompareTo(s2.nameUser);
                });
            }

            foreach (ChannelType channel in databaseList[currentDbIndex].jobList[currentJobIndex].unitList[lvUnitList.SelectedIndex].channelList)
            {
                // A channel is listed when its Parameters make it visible or Show All is checked,
                // then when it passes the selected-only and physical-size filters.
                if (UnitList.GetVisibilityFromParameters(channel.Parameters) || cbShowAll.IsChecked == true)
                {
                    if (cbShowOnlySelected.IsChecked == false || (cbShowOnlySelected.IsChecked == true && channel.isSelected))
                    {
                        if (string.IsNullOrWhiteSpace(physicalSizeFilter))
                        {
                            lvChannelList.Items.Add(channel);
                            if (!channel.isSelected) allSelected = false;
                        }
                        else
                        {
                            if (physicalSizeFilter != "")
                            {
                                UnitConverter.unitType unit;
                                // With a filter set, a channel whose unitOrigin is unknown to the
                                // converter is never listed.
                                if (unitConverter.TryGetUnitParameters(channel.unitOrigin, out unit))
                                {
                                    if (unit.physicalSize == physicalSizeFilter)
                                    {
                                        lvChannelList.Items.Add(channel);
                                        if (!channel.isSelected) allSelected = false;
                                    }
                                }
                            }
                            else
                            {
                                lvChannelList.Items.Add(channel);
                                if (!channel.isSelected) allSelected = false;
                            }
                        }
                    }
                }
            }

            if (cbHeaderSelectAll != null)
            {
                // The header is checked only when at least one channel is listed and every listed
                // channel is selected; an empty list leaves it unchecked.
                if (lvChannelList.Items.Count > 0 && allSelected) cbHeaderSelectAll.IsChecked = true;
                else cbHeaderSelectAll.IsChecked = false;
            }
        }

        /// <summary>
        /// Scrolls back to the first row after a refresh; an empty or missing list is skipped.
        /// </summary>
        private void ChannelListScrollOnTop()
        {
            if (lvChannelList == null) return;
            if (lvChannelList.Items.Count == 0) return;

            lvChannelList.ScrollIntoView(lvChannelList.Items[0]);
        }

        /// <summary>
        /// Reading must come before the refresh, since the grid is filled from the channel list
        /// that ReadChannelListData just replaced.
        /// </summary>
        private void lvUnitList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ReadChannelListData();
            RefreshChannelListView();
            ChannelListScrollOnTop();
        }

        /// <summary>
        /// Applies the header state only to channels now listed; the grid items are the model
        /// objects, so FindIndex matches them by reference.
        /// </summary>
        private void cbSelectAll_Click(object sender, RoutedEventArgs e)
        {
            CheckBox cb = sender as CheckBox;

            if (lvChannelList == null) return;
            foreach (ChannelType ch in lvChannelList.Items)
            {
                int index = databaseList[currentDbIndex].jobList[currentJobIndex].unitList[lvUnitList.SelectedIndex].channelList.FindIndex(x => x == ch);
                if (index != -1)
                {
                    if (cb.IsChecked == true) databaseList[currentDbIndex].jobList[currentJobIndex].unitList[lvUnitList.SelectedIndex].channelList[index].isSelected = true;
                    else databaseList[currentDbIndex].jobList[currentJobIndex].unitList[lvUnitList.SelectedIndex].channelList[index].isSelected = false;
                }
            }
            RefreshChannelListView();
        }

        /// <summary>
        /// Stores the header checkbox for the other handlers; with the axes list shown it is
        /// disabled, and with onlyOneChannel its enabled state is left as it is.
        /// </summary>
        private void cbSelectAll_Loaded(object sender, RoutedEventArgs e)
        {
            cbHeaderSelectAll = sender as CheckBox;
            if (axesListVisible) cbHeaderSelectAll.IsEnabled = false;
            else if (!onlyOneChannel) cbHeaderSelectAll.IsEnabled = true;
            if (lvUnitList.SelectedIndex == -1) return;

            bool allSelected = true;
            // Unlike RefreshChannelListView, this scan ignores the selected-only and physical-size
            // filters and checks every visible channel.
            foreach (ChannelType channel in databaseList[currentDbIndex].jobList[currentJobIndex].unitList[lvUnitList.SelectedIndex].channelList)
            {
                if (UnitList.GetVisibilityFromParameters(channel.Parameters) || cbShowAll.IsChecked == true)
                {
                    if (!channel.isSelected) allSelected = false;
                }    
            }
            if (allSelected) cbHeaderSelectAll.IsChecked = true;
            else cbHeaderSelectAll.IsChecked = false;
        }

        private void cbChannelSelected_Checked(object sender, RoutedEventArgs e)
        {
            CheckBox cb = sender as CheckBox;

            // In single-channel mode every channel of every unit in the job is deselected except
            // the one with this id in the selected unit.
            if (onlyOneChannel)
            {
                for (int j = 0; j < databaseList[currentDbIndex].jobList[currentJobIndex].unitList.Count; j++)
                {
                    foreach (ChannelType ch in databaseList[currentDbIndex].jobList[currentJobIndex].unitList[j].channelList)
                    {
                        if ((int)cb.Tag == ch.id && j == lvUnitList.SelectedIndex)
                        {
                            ch.isSelected = true;
                        }
                        else
                        {
                            ch.isSelected = false;
                        }
                    }
                }
            }

            bool allSelected = true;
            // When the axis check fails the checkbox is unchecked again, which raises the
            // Unchecked handler for the same channel.
            if (CheckNumberOfAxes(true))
            {
                // Marks the channel with this id as selected and checks whether every visible
                // channel of the unit is now selected.
                for (int j = 0; j < databaseList[currentDbIndex].jobList[currentJobIndex].unitList[lvUnitList.SelectedIndex].channelList.Count; j++)
                {
                    if ((int)cb.Tag == databaseList[currentDbIndex].jobList[currentJobIndex].unitList[lvUnitList.SelectedIndex].channelList[j].id)
                    {
                        databaseList[currentDbIndex].jobList[currentJobIndex].unitList[lvUnitList.SelectedIndex].channelList[j].isSelected = true;
                    }
                    if (UnitList.GetVisibilityFromParameters(databaseList[currentDbIndex].jobList[currentJobIndex].unitList[lvUnitList.SelectedIndex].channelList[j].Parameters) || cbShowAll.IsChecked == true)
                    {
                        if (!databaseList[currentDbIndex].jobList[currentJobIndex].unitList[lvUnitList.SelectedIndex].channelList[j].isSelected) allSelected = false;
                    }
                }
            }
            else
            {
                cb.IsChecked = false;
            }
            if (allSelected) cbHeaderSelectAll.IsChecked = true;
        }
        
        /// <summary>
        /// Refreshes the axes list without a warning, deselects the channel whose id is in the
        /// checkbox Tag and clears the header checkbox.
        /// </summary>
        private void cbChannelSelected_Unchecked(object sender, RoutedEventArgs e)        
        {
            CheckBox cb = sender as CheckBox;

            CheckNumberOfAxes(false);
            foreach (ChannelType ch in databaseList[currentDbIndex].jobList[currentJobIndex].unitList[lvUnitList.SelectedIndex].channelList)
            {
                if ((int)cb.Tag == ch.id) ch.isSelected = false;
            }
            cbHeaderSelectAll.IsChecked = false;
        }

        /// <summary>
        /// Groups the selected channels of every database, job and unit by their unitUser text, so
        /// each distinct text is one axis; "V" and "V (1)" count as two.
        /// </summary>
        private bool CheckNumberOfAxes(bool showMessage)
        {            
            if (axesListVisible)
            {
                List<AxisType> axes = new List<AxisType>(); 
                foreach (var dt in databaseList)
                {
                    foreach (var jt in dt.jobList)
                    {
                        foreach (var ut in jt.unitList)
                        {
                            foreach (var cl in ut.channelList)
                            {
                                if (cl.isSelected)
                                {                                    
                                    int index = axes.FindIndex(x => x.axisUnit == cl.unitUser);
                                    if (index == -1)
                                    {
                                        axes.Add(new AxisType() { axisUnit = cl.unitUser, channels = new List<ChannelSmallType>()});
                                        axes.Last().channels.Add(new ChannelSmallType() { unitName = ut.nameUser, channelName = cl.nameUser});
                                    }
                                    else
                                    {                                        
                                        axes[index].channels.Add(new ChannelSmallType() { unitName = ut.nameUser, channelName = cl.nameUser});
                                    }
                                }
                            }
                            
                        }
                    }
                }

                // Up to ten axes rebuild the axes list and return true; more return false,
                // optionally with a warning, and leave the list as it was.
                if (axes.Count <= 10)
                {
                    lvAxes.Items.Clear();
                    foreach (AxisType axes2 in axes)
                    {
                        axisViewType axis = new axisViewType();
                        string lastUnitname = "";
                        axis.axisUnit = axes2.axisUnit;
                        // Consecutive channels of the same unit are joined with commas, a new unit
                        // starts after ";   ", as in "U1: a, b;   U2: c".
                        foreach (ChannelSmallType cs in axes2.channels)
                        {
                            if (lastUnitname != cs.unitName)
                            {
                                if (string.IsNullOrEmpty(axis.channelNames)) axis.channelNames += cs.unitName + ": " + cs.channelName;
                                else axis.channelNames += ";   " + cs.unitName + ": " + cs.channelName;
                            }
                            else axis.channelNames += ", " + cs.channelName;
                            lastUnitname = cs.unitName;
                        }
                        lvAxes.Items.Add(axis);
                    }

                    return true;
                }
                else
                {
                    if (showMessage) MessageBox.Show(dictionary.Translate("NoMoreYAxisAvailable!"), dictionary.Translate("Warning!"));
                    return false;
                }               
            }
            // With the axes panel hidden there is no limit, so this always returns true.
            return true;
        }

        /// <summary>
        /// Toggles the selection of the clicked row's channel by id; selecting needs the axis check
        /// to pass, while deselecting is always allowed.
        /// </summary>
        private void tbNameUser_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (lvChannelList.SelectedIndex == -1) return;
            ChannelType channel = lvChannelList.SelectedItem as ChannelType;
            int index = -1;
            index = 0;
            for (; index < databaseList[currentDbIndex].jobList[currentJobIndex].unitList[lvUnitList.SelectedIndex].channelList.Count; index++)
            {
                if (channel.id == databaseList[currentDbIndex].jobList[currentJobIndex].unitList[lvUnitList.SelectedIndex].channelList[index].id)
                {
                    if (databaseList[currentDbIndex].jobList[currentJobIndex].unitList[lvUnitList.SelectedIndex].channelList[index].isSelected == false)
                    {
                        if (CheckNumberOfAxes(true))
                        {
                            databaseList[currentDbIndex].jobList[currentJobIndex].unitList[lvUnitList.SelectedIndex].channelList[index].isSelected = true;
                        }
                    }
                    else databaseList[currentDbIndex].jobList[currentJobIndex].unitList[lvUnitList.SelectedIndex].channelList[index].isSelected = false;

                    break;
                }
            }            
        }  

        /// <summary>
        /// Closing raises Window_Closing, which stops polling, and then the blocked ShowWindow call
        /// returns the edited list.
        /// </summary>
        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// The axis combo collapses to zero width when axes are hidden, but it is still registered
        /// and applied to unitUser.
        /// </summary>
        private void cbAxisNumber_Loaded(object sender, RoutedEventArgs e)
        {
            ComboBox cb = sender as ComboBox;
            if (!axesListVisible)
            {                
                cb.Width = 0;
            }
            // Row containers are made anew and reloaded, so each channel id (the Tag, a boxed
            // int compared by value) keeps only its newest combo, which is given the remembered
            // axis; a combo that loads again keeps its own choice.
            int registered = cblAxisNumber.FindIndex(x => Equals(x.Tag, cb.Tag));
            if (registered == -1 || cblAxisNumber[registered] != cb)
            {
                cb.SelectedIndex = prevoiusIndex;
                if (registered != -1) cblAxisNumber.RemoveAt(registered);
                cblAxisNumber.Add(cb);
            }

            ChannelType channel = null;
            int i = databaseList[currentDbIndex].jobList[currentJobIndex].unitList[lvUnitList.SelectedIndex].channelList.FindIndex(x => x.id == (int)cb.Tag);

            if (i == -1)
            {
                return;
            }
            else
            {
                channel = databaseList[currentDbIndex].jobList[currentJobIndex].unitList[lvUnitList.SelectedIndex].channelList[i];
                // The old suffix is removed and the combo's index is added back; index 0 leaves no
                // suffix, index 3 turns "mm" into "mm (3)".
                if (channel.unitUser.Length > 4)
                {
                    if (channel.unitUser.EndsWith(")") && channel.unitUser[channel.unitUser.Length - 3] == '(') channel.unitUser = channel.unitUser.Remove(channel.unitUser.Length - 4);
                }
                if (cb.SelectedIndex > 0) channel.unitUser = channel.unitUser + " (" + cb.SelectedIndex + ")";                
                // Only refreshes the axes list and may warn; this handler rolls nothing back when
                // the limit is exceeded.
                CheckNumberOfAxes(true);
            }            
        }

        /// <summary>
        /// Applies the chosen axis number to the channel's unitUser when the drop-down closes, and
        /// rolls back when the new axis label would exceed the limit.
        /// </summary>
        private void cbAxisNumber_DropDownClosed(object sender, EventArgs e)
        {
            ComboBox cb = sender as ComboBox;
            ChannelType channel = null;
            int i = databaseList[currentDbIndex].jobList[currentJobIndex].unitList[lvUnitList.SelectedIndex].channelList.FindIndex(x => x.id == (int)cb.Tag);
            if (i == -1)
            {
                return;
            }
            else
            {
                int previousValue = 0;
                channel = databaseList[currentDbIndex].jobList[currentJobIndex].unitList[lvUnitList.SelectedIndex].channelList[i];
                string previousUnitUser = channel.unitUser;
                if (channel.unitUser.Length > 4)
                {
                    if (channel.unitUser.EndsWith(")") && channel.unitUser[channel.unitUser.Length - 3] == '(')
                    {
                        // The old axis digit is read from the suffix, or stays 0 when there is
                        // none, so a rejected choice can be undone.
                        previousValue = Convert.ToInt32(channel.unitUser[channel.unitUser.Length - 2].ToString());
                        channel.unitUser = channel.unitUser.Remove(channel.unitUser.Length - 4);
                    }
                }
                if (cb.SelectedIndex > 0) channel.unitUser = channel.unitUser + " (" + cb.SelectedIndex + ")";

                if (CheckNumberOfAxes(true))
                {
                    return;
                }
                else
                {
                    // The combo and channel.unitUser are both restored to the previous axis.
                    cb.SelectedIndex = previousValue;
                    channel.unitUser = previousUnitUser;
                }
            }
        }     

        /// <summary>
        /// Show All changes which channels pass the visibility test, so the grid is rebuilt and
        /// scrolled to the top.
        /// </summary>
        private void cbShowAll_Click(object sender, RoutedEventArgs e)
        {            
            RefreshChannelListView();
            ChannelListScrollOnTop();
        }

        private void cbShowOnlySelected_Click(object sender, RoutedEventArgs e)
        {           
            RefreshChannelListView();
            ChannelListScrollOnTop();
        }

        /// <summary>
        /// Unchecking reloads the channels to restore the server order, keeping selected channels'
        /// settings; checking just sorts during the refresh.
        /// </summary>
        private void cbSortByChannelName_Click(object sender, RoutedEventArgs e)
        {  
            if (cbSortByChannelName.IsChecked == false) ReadChannelListData();
            RefreshChannelListView();
            ChannelListScrollOnTop();
        }
        /// <summary>
        /// Each label is added once, so a row that loads again does not add a duplicate for the
        /// polling thread to update.
        /// </summary>
        private void lblActualValue_Loaded(object sender, RoutedEventArgs e)
        {
            Label label = sender as Label;
            if (!actualValuesLabels.Exists(x => x == label)) actualValuesLabels.Add(label);
        }

        /// <summary>
        /// Removing unloaded labels keeps the polling thread from writing to rows no longer shown.
        /// </summary>
        private void lblActualValue_Unloaded(object sender, RoutedEventArgs e)
        {
            Label label = sender as Label;
            if (actualValuesLabels.Exists(x => x == label)) actualValuesLabels.Remove(label);
        }
    }
}
