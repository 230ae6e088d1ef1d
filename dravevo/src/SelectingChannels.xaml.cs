/*
 * Dialog for choosing which channels of a database job to chart, returning them in
 * ldData.channelList when OK is pressed. databaseList is a tree of servers, jobs, units and
 * channels, and each ChannelType's isSelected and orderIndex are what count: ReadDatabases and
 * ReadChannels change the tree, and RefreshChannelListView then brings lvSelectedChannels into
 * line with it. Callers construct the window and then call ShowWindow, which blocks in ShowDialog
 * and reads the out values once the window closes. Window_Loaded records which channels were
 * selected so that Cancel can put those flags back. Each listed channel gets a Y axis number from
 * the order in which its unit name first appears in the list.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using System.Windows.Data;
using dct;
using System.ComponentModel;
using System.Windows.Documents;

namespace dravevo
{
	public partial class SelectingChannels : Window
	{
		/// <summary>
		/// Tree of servers, jobs, units and channels; it is replaced by the list that ReadDatabases
		/// or ReadChannels returns.
		/// </summary>
		private List<DatabaseType> databaseList;

		/// <summary>
		/// Points at the most recently constructed window; both constructors set it.
		/// </summary>
		public static SelectingChannels Instance;
		private LngDictionary dictionary;
		/// <summary>
		/// Index into databaseList and into that database's jobList; -1 for either means no job is
		/// chosen, and btnAdd stays disabled.
		/// </summary>
		private int currentDbIndex = -1;
		/// <summary>
		/// Reset to -1 before each ReadChannels dialog opens.
		/// </summary>
		public int currentUnitIndex = -1;
		private int currentJobIndex = -1;
		string primaryServer = "";
		private LDData ldData;
		private MainData mainData;
		private List<ServerIpAndPortType> serverList;
		/// <summary>
		/// Set only by btnOK_Click and returned by ShowWindow, so closing the window any other way
		/// reports false.
		/// </summary>
		private bool isBtnOkPressed = false;
		string previousJobName = "";
		MyLog myLog = null;
		private bool showModifiedData = false;
		private bool cbShowModifiedDataIsVisibly;
		private bool tbTitleIsVisibly;
		private bool axesListIsVisibly;
		private bool saveSettings = false;
		/// <summary>
		/// Highest yAxisId found by RefreshAxisIds, passed to every ChoosenAxisImage;
		/// RefreshChannelListView resets it to 0 before recounting.
		/// </summary>
		private int numberOfAxes = 0;
		/// <summary>
		/// Holds keys of the form ip + job identifier + unit connection + channel name, joined with
		/// no separator, for each channel selected at load time.
		/// </summary>
		private List<string> selectedChannelList = new List<string>(); // za spremljanje na gumbu Cancel
		/// <summary>
		/// When true, OK stays enabled even with no channels listed; only the second constructor
		/// can set it.
		/// </summary>
		private bool acceptZeroChannels = false;

		/// <summary>
		/// Set for an XY chart, where the first channel gives the X values of the others.
		/// </summary>
		public bool XYMode { get; set; }

		/// <summary>
		/// Leaves acceptZeroChannels false. The fields are stored before InitializeComponent, and
		/// the language resources replace the window's Resources afterwards.
		/// </summary>
		public SelectingChannels(List<DatabaseType> _currentdatabaseList, bool cbShowModifiedDataIsVisibly, bool showModifiedData, bool tbTitleIsVisibly, bool axesListIsVisibly, LDData ldData, MainData mainData, int currentDbIndex, int currentJobIndex, string primaryServer, List<ServerIpAndPortType> serverList, string previousJobName, LngDictionary dictionary, MyLog myLog)
		{
			this.dictionary = dictionary;
			this.ldData = ldData;
			this.currentDbIndex = currentDbIndex;
			this.currentJobIndex = currentJobIndex;
			this.mainData = mainData;
			this.primaryServer = primaryServer;
			this.cbShowModifiedDataIsVisibly = cbShowModifiedDataIsVisibly;
			this.tbTitleIsVisibly = tbTitleIsVisibly;
			this.axesListIsVisibly = axesListIsVisibly;
			this.previousJobName = previousJobName;
			this.myLog = myLog;
			this.serverList = serverList;
			this.showModifiedData = showModifiedData;
			InitializeComponent();
			Resources = dictionary.SetLanguage();
			Instance = this;
			// The field refers to the caller's list object, so changes to isSelected made here
			// reach that list until the field is reassigned.
			databaseList = _currentdatabaseList;
		}

		/// <summary>
		/// Same as the first constructor, but also takes acceptZeroChannels.
		/// </summary>
		public SelectingChannels(List<DatabaseType> _currentdatabaseList, bool acceptZeroChannels, bool cbShowModifiedDataIsVisibly, bool showModifiedData, bool tbTitleIsVisibly, bool axesListIsVisibly, LDData ldData, MainData mainData, int currentDbIndex, int currentJobIndex, string primaryServer, List<ServerIpAndPortType> serverList, string previousJobName, LngDictionary dictionary, MyLog myLog)
		{
			this.acceptZeroChannels = acceptZeroChannels;
			this.dictionary = dictionary;
			this.ldData = ldData;
			this.currentDbIndex = currentDbIndex;
			this.currentJobIndex = currentJobIndex;
			this.mainData = mainData;
			this.primaryServer = primaryServer;
			this.cbShowModifiedDataIsVisibly = cbShowModifiedDataIsVisibly;
			this.tbTitleIsVisibly = tbTitleIsVisibly;
			this.axesListIsVisibly = axesListIsVisibly;
			this.previousJobName = previousJobName;
			this.myLog = myLog;
			this.serverList = serverList;
			this.showModifiedData = showModifiedData;
			InitializeComponent();
			Resources = dictionary.SetLanguage();
			Instance = this;
			databaseList = _currentdatabaseList;
		}

		/// <summary>
		/// Sets up the optional title and checkbox, builds the list columns, loads jobs from the
		/// primary server when no job was passed in, fills the list and records the current
		/// selection for Cancel.
		/// </summary>
		private void Window_Loaded(object sender, RoutedEventArgs e)
		{
			if (tbTitleIsVisibly)
			{
				tbWindowTitle.Text = ldData.WindowTitle;
				spWindowTitle.Visibility = Visibility.Visible;
			}
			else
				spWindowTitle.Visibility = Visibility.Collapsed;

			if (cbShowModifiedDataIsVisibly)
			{
				cbShowModifiedData.Visibility = Visibility.Visible;
				cbShowModifiedData.IsChecked = showModifiedData;
			}
			else
				cbShowModifiedData.Visibility = Visibility.Collapsed;

			// A job passed in by index is shown at once and becomes previousJobName.
			if (currentDbIndex != -1 && currentJobIndex != -1)
			{
				ucJobName.tbBox.Text = databaseList[currentDbIndex].jobList[currentJobIndex].name;
				btnAdd.IsEnabled = true;
				previousJobName = ucJobName.tbBox.Text;
			}

			// With the axis column shown, the text columns are narrower and a fifth column draws a
			// ChoosenAxisImage for each row.
			if (axesListIsVisibly)
			{
				GridViewColumn gvc2 = new GridViewColumn();
				gvc2.Header = dictionary.Translate("UnitConnection");
				gvc2.DisplayMemberBinding = new Binding("unitConnection");
				gvc2.Width = 100;
				gvSelectedChannels.Columns.Add(gvc2);

				GridViewColumn gvc3 = new GridViewColumn();
				gvc3.Header = dictionary.Translate("UnitName");
				gvc3.DisplayMemberBinding = new Binding("unitNameUser");
				gvc3.Width = 180;
				gvSelectedChannels.Columns.Add(gvc3);

				GridViewColumn gvc4 = new GridViewColumn();
				gvc4.Header = dictionary.Translate("ChannelName2");
				gvc4.DisplayMemberBinding = new Binding("channelNameUser");
				gvc4.Width = 200;
				gvSelectedChannels.Columns.Add(gvc4);

				GridViewColumn gvc5 = new GridViewColumn();
				gvc5.Header = dictionary.Translate("ChannelUnit2");
				gvc5.DisplayMemberBinding = new Binding("channelUnitNameUser");
				gvc5.Width = 120;
				gvSelectedChannels.Columns.Add(gvc5);

				GridViewColumn gvc6 = new GridViewColumn();
				gvc6.Header = dictionary.Translate("Axis");
				gvc6.Width = 120;

				// The cell template is built in code: each cell's Tag is bound to yAxisId, and
				// cai_Loaded reads that Tag when the element loads.
				DataTemplate dataTemplate = new DataTemplate();
				FrameworkElementFactory factory = new FrameworkElementFactory(typeof(ChoosenAxisImage));
				dataTemplate.VisualTree = factory;
				Binding binding = new Binding("yAxisId");
				factory.SetBinding(FrameworkElement.TagProperty, binding);
				factory.AddHandler(FrameworkElement.LoadedEvent, new RoutedEventHandler(cai_Loaded));
				gvc6.CellTemplate = dataTemplate;
				gvSelectedChannels.Columns.Add(gvc6);
			}
			else
			{

				GridViewColumn gvc1 = new GridViewColumn();
				gvc1.Header = dictionary.Translate("UnitConnection");
				gvc1.DisplayMemberBinding = new Binding("unitConnection");
				gvc1.Width = 100;
				gvSelectedChannels.Columns.Add(gvc1);

				GridViewColumn gvc2 = new GridViewColumn();
				gvc2.Header = dictionary.Translate("UnitName");
				gvc2.DisplayMemberBinding = new Binding("unitNameUser");
				gvc2.Width = 200;
				gvSelectedChannels.Columns.Add(gvc2);

				GridViewColumn gvc3 = new GridViewColumn();
				gvc3.Header = dictionary.Translate("ChannelName2");
				gvc3.DisplayMemberBinding = new Binding("channelNameUser");
				gvc3.Width = 240;
				gvSelectedChannels.Columns.Add(gvc3);

				GridViewColumn gvc4 = new GridViewColumn();
				gvc4.Header = dictionary.Translate("ChannelUnit2");
				gvc4.DisplayMemberBinding = new Binding("channelUnitNameUser");
				gvc4.Width = 120;
				gvSelectedChannels.Columns.Add(gvc4);
			}

			// With no job given but a primary server named, a database entry is built for that
			// server and the indexes are set to 0. The port field carries SQLServerName, which
			// becomes the instance part of "Server=ip\instance".
			if (currentDbIndex == -1 && currentJobIndex == -1 && !string.IsNullOrEmpty(primaryServer))
			{
				currentDbIndex = 0;
				currentJobIndex = 0;
				DatabaseType _database = new DatabaseType();
				_database.ip = primaryServer;
				_database.port = mainData.SQLServerName;
				string connectionString = string.Format("Server={0}\\{1};User={2};Password={3};Integrated Security=False", _database.ip, _database.port, mainData.SQLAdminName, mainData.SQLAdminPassword);
				try
				{
					DB db = new DB(connectionString, mainData);
					_database.jobList = db.ReadJobList();
					if (myLog != null) myLog.Save(string.Format("ReadJobList from {0}; count: {1}", primaryServer, _database.jobList.Count));
				}
				catch (Exception ex)
				{
					_database.jobList = new List<JobType>();
					if (myLog != null) myLog.Save("ReadJobList error: " + ex.Message);
				}
				databaseList.Add(_database);
			}

			// Checked again because the block above may have just set both indexes to 0; an empty
			// job list leaves btnAdd as it was.
			if (currentDbIndex != -1 && currentJobIndex != -1)
			{
				if (databaseList[currentDbIndex].jobList.Count > 0)
				{
					ucJobName.tbBox.Text = databaseList[currentDbIndex].jobList[currentJobIndex].name;
					btnAdd.IsEnabled = true;
				}
			}
			else
			{
				btnAdd.IsEnabled = false;
			}

			RefreshChannelListView();

			// Builds the keys that btnCancel_Click later compares against, using the same
			// concatenation.
			foreach (DatabaseType db in databaseList)
			{
				foreach (JobType job in db.jobList)
				{
					foreach (UnitType unit in job.unitList)
					{
						foreach (ChannelType channel in unit.channelList)
						{
							if (channel.isSelected)
							{
								string channelIdentifier = db.ip + job.identifier + unit.connection + channel.name;
								selectedChannelList.Add(channelIdentifier);
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Blocks until the window closes, then copies the out values. nothingSelected is true when
		/// the list is empty. Returns true only after OK.
		/// </summary>
		public bool ShowWindow(Window owner, out int currentDbIndex, out int currentJobIndex, out bool showModifiedData, out bool saveSettings, out bool nothingSelected)
		{
			Owner = owner;
			ShowDialog();
			currentDbIndex = this.currentDbIndex;
			currentJobIndex = this.currentJobIndex;
			showModifiedData = this.showModifiedData;
			saveSettings = this.saveSettings;
			if (lvSelectedChannels.Items.Count == 0)
				nothingSelected = true;
			else
				nothingSelected = false;
			return isBtnOkPressed;
		}

		void Window_Closing(object sender, CancelEventArgs e)
		{
		}

		/// <summary>
		/// Sizes the list to fill the rest of the window, e.g. a 600-pixel window with both the
		/// checkbox and the title shown gives 600 - (222 + 20 + 40) = 318.
		/// </summary>
		private void Window_SizeChanged(object sender, SizeChangedEventArgs e)
		{
			double reservedHeight = 222;

			if (cbShowModifiedDataIsVisibly) reservedHeight += 20;
			if (tbTitleIsVisibly) reservedHeight += 40;

			lvSelectedChannels.Height = this.ActualHeight - reservedHeight;
		}

		/// <summary>
		/// The Tag holds the row's yAxisId. Placement mode 0 means all left, 1 means all right, and
		/// any other value except -1 means left and right; missing settings or -1 also give left
		/// and right.
		/// </summary>
		private void cai_Loaded(object sender, RoutedEventArgs e)
		{
			ChoosenAxisImage cai = sender as ChoosenAxisImage;
			int AxisId = Convert.ToInt32(cai.Tag);

			if (ldData.chartViewSettings != null)
			{
				if (ldData.chartViewSettings.axesAutoPlacementMode != -1)
				{
					if (ldData.chartViewSettings.axesAutoPlacementMode == 0) // axesAllLeft
						cai.RefreshView(numberOfAxes, AxisId, ChoosenAxisImage.AxesPlacementMode.allLeft);

					else if (ldData.chartViewSettings.axesAutoPlacementMode == 1) // axesAllRight
						cai.RefreshView(numberOfAxes, AxisId, ChoosenAxisImage.AxesPlacementMode.allRight);

					else // axesLeftAndRight
						cai.RefreshView(numberOfAxes, AxisId, ChoosenAxisImage.AxesPlacementMode.leftAndRight);

					return;
				}
			}
			cai.RefreshView(numberOfAxes, AxisId, ChoosenAxisImage.AxesPlacementMode.leftAndRight);
		}

		/// <summary>
		/// Looks up the server by ip, the job by identifier, the unit by connection and the channel
		/// by name; if any level is not found the result is false, so RefreshChannelListView drops
		/// the row.
		/// </summary>
		private bool CheckIfChannelIsSelected(ChannelViewType channel)
		{
			int dbIndex = -1;
			dbIndex = databaseList.FindIndex(x => x.ip == channel.serverIp);
			if (dbIndex == -1) return false;
			int jobIndex = -1;
			jobIndex = databaseList[dbIndex].jobList.FindIndex(x => x.identifier == channel.identifier);
			if (jobIndex == -1) return false;
			int unitIndex = -1;
			unitIndex = databaseList[dbIndex].jobList[jobIndex].unitList.FindIndex(x => x.connection == channel.unitConnection);
			if (unitIndex == -1) return false;
			int channelIndex = -1;
			channelIndex = databaseList[dbIndex].jobList[jobIndex].unitList[unitIndex].channelList.FindIndex(x => x.name == channel.channelName);
			if (channelIndex == -1) return false;

			if (databaseList[dbIndex].jobList[jobIndex].unitList[unitIndex].channelList[channelIndex].isSelected)
				return true;
			else
				return false;
		}

		/// <summary>
		/// Matches on the same four keys as the lookup above and hands back the existing row so the
		/// caller can update it instead of adding a copy.
		/// </summary>
		private bool CheckIfChannelExists(ChannelViewType channel, out ChannelViewType existingChannel)
		{
			foreach (ChannelViewType cw in lvSelectedChannels.Items)
			{
				if (cw.serverIp == channel.serverIp && cw.identifier == channel.identifier && cw.unitConnection == channel.unitConnection && cw.channelName == channel.channelName)
				{
					existingChannel = cw;
					return true;
				}
			}
			existingChannel = null;
			return false;
		}

		/// <summary>
		/// Keeps at most 100 characters by removing everything from position 100 on and moving the
		/// caret to the end, e.g. pasting 130 characters keeps the first 100.
		/// </summary>
		private void tbWindowTitle_TextChanged(object sender, TextChangedEventArgs e)
		{
			string backup = tbWindowTitle.Text;
			if (tbWindowTitle.Text.Length > 100)
			{
				tbWindowTitle.Text = tbWindowTitle.Text.Remove(100, backup.Length - 100);
				tbWindowTitle.CaretIndex = tbWindowTitle.Text.Length;
			}
		}

		/// <summary>
		/// Clears the tree and reopens server and job selection. If the dialog returns without a
		/// job, the old database index is restored when it still fits the new list, and then the
		/// old job index when it fits that database's jobs.
		/// </summary>
		private void ucJobName_MouseDown(object sender, MouseButtonEventArgs e)
		{
			databaseList.Clear();
			lvSelectedChannels.SelectedIndex = -1;
			btnRemove.IsEnabled = false;

			try
			{
				ReadDatabases readDatabases = new ReadDatabases(databaseList, serverList, mainData, dictionary);
				int oldCurrentDbIndex = currentDbIndex;
				int oldCurrentJobIndex = currentJobIndex;
				databaseList = readDatabases.ShowWindow(this, ref currentDbIndex, ref currentJobIndex);
				if (currentDbIndex == -1 || currentJobIndex == -1)
				{
					if(oldCurrentDbIndex < databaseList.Count){
						currentDbIndex = oldCurrentDbIndex;
						if (oldCurrentJobIndex < databaseList[currentDbIndex].jobList.Count)
							currentJobIndex = oldCurrentJobIndex;
					}
				}
			}
			catch (Exception ex)
			{
				if (myLog != null) myLog.Save("ReadDatabases error: " + ex.Message);
				currentDbIndex = -1;
				currentJobIndex = -1;
			}

			if (currentDbIndex != -1 && currentJobIndex != -1)
			{
				ucJobName.tbBox.Text = databaseList[currentDbIndex].jobList[currentJobIndex].name;
				btnAdd.IsEnabled = true;
			}
			else
			{
				btnAdd.IsEnabled = false;
			}

			// Rows whose channels are not selected in the newly read tree are removed here.
			RefreshChannelListView();
		}

		/// <summary>
		/// Move Up is enabled only when the selected row is not the first, and Move Down only when
		/// it is not the last; losing the selection leaves the buttons as they are.
		/// </summary>
		private void lvSelectedChannels_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			if (lvSelectedChannels.SelectedIndex != -1)
			{
				btnRemove.IsEnabled = true;

				if (lvSelectedChannels.SelectedIndex > 0)
					btnMoveUp.IsEnabled = true;
				else
					btnMoveUp.IsEnabled = false;

				if (lvSelectedChannels.SelectedIndex < lvSelectedChannels.Items.Count - 1)
					btnMoveDown.IsEnabled = true;
				else
					btnMoveDown.IsEnabled = false;
			}
		}

		/// <summary>
		/// Needs a chosen job that has jobs loaded. ReadChannels edits isSelected in the tree and
		/// returns it; on error the old tree is kept, and the list is refreshed either way.
		/// </summary>
		private void btnAdd_Click(object sender, RoutedEventArgs e)
		{
			if (currentDbIndex == -1 || currentJobIndex == -1) return;
			if (databaseList[currentDbIndex].jobList.Count == 0) return;
			
			currentUnitIndex = -1;
			try
			{
				ReadChannels readChannels = new ReadChannels(databaseList, currentDbIndex, currentJobIndex, mainData, dictionary);
				readChannels.Owner = this;
				if (axesListIsVisibly)
					databaseList = readChannels.ShowWindow(this, true);
				else
					databaseList = readChannels.ShowWindow(this, false);
			}
			catch (Exception ex)
			{
				if (myLog != null) myLog.Save("ReadChannels error: " + ex.Message);
			}

			RefreshChannelListView();
		}

		/// <summary>
		/// The selection is gone after removal, so all three row buttons are disabled.
		/// </summary>
		private void btnRemove_Click(object sender, RoutedEventArgs e)
		{
			if (lvSelectedChannels.SelectedIndex == -1) return;

			ChannelViewType channel = lvSelectedChannels.SelectedItem as ChannelViewType;
			RemoveChannel(channel);
			RefreshChannelListView();
			btnRemove.IsEnabled = false;
			btnMoveUp.IsEnabled = false;
			btnMoveDown.IsEnabled = false;
		}

		/// <summary>
		/// Clears isSelected on the first match, matching the job by jobName, then stops searching
		/// at each level. The row is removed from the list whether or not a match was found.
		/// </summary>
		private void RemoveChannel(ChannelViewType channel)
		{
			foreach (DatabaseType db in databaseList)
			{
				if (db.ip == channel.serverIp)
				{
					foreach (JobType job in db.jobList)
					{
						if (job.name == channel.jobName)
						{
							foreach (UnitType unit in job.unitList)
							{
								if (unit.connection == channel.unitConnection)
								{
									foreach (ChannelType _channel in unit.channelList)
									{
										if (_channel.name == channel.channelName)
										{
											_channel.isSelected = false;
											break;
										}
									}
									break;
								}
							}
							break;
						}
					}
					break;
				}
			}

			lvSelectedChannels.Items.Remove(channel);
		}

		/// <summary>
		/// RefreshIds first makes each orderIndex equal its row position, then the selected row
		/// swaps indexes with the row above, e.g. from row 2 the row above gets 2 and the moved row
		/// gets 1. The second RefreshIds writes the new positions back into the tree.
		/// </summary>
		private void btnMoveUp_Click(object sender, RoutedEventArgs e)
		{
			if (lvSelectedChannels.SelectedIndex == -1) return;

			ChannelViewType channel = lvSelectedChannels.SelectedItem as ChannelViewType;
			int oldIndex = lvSelectedChannels.SelectedIndex;

			if (lvSelectedChannels.SelectedIndex > 0)
			{
				RefreshIds();
				((ChannelViewType)lvSelectedChannels.Items[oldIndex - 1]).orderIndex = oldIndex;
				channel.orderIndex = oldIndex - 1;
				lvSelectedChannels.Items.Remove(lvSelectedChannels.SelectedItem);
				lvSelectedChannels.Items.Insert(oldIndex - 1, channel);

				RefreshIds();
				RefreshAxisIds();
				RefreshChannelListView();

				lvSelectedChannels.SelectedIndex = oldIndex - 1;
			}
		}

		/// <summary>
		/// Mirror of btnMoveUp_Click: from row 2 the row below gets 2 and the moved row gets 3.
		/// </summary>
		private void btnMoveDown_Click(object sender, RoutedEventArgs e)
		{
			if (lvSelectedChannels.SelectedIndex == -1) return;

			ChannelViewType channel = lvSelectedChannels.SelectedItem as ChannelViewType;
			int oldIndex = lvSelectedChannels.SelectedIndex;

			if (lvSelectedChannels.SelectedIndex < lvSelectedChannels.Items.Count - 1)
			{
				RefreshIds();
				((ChannelViewType)lvSelectedChannels.Items[oldIndex + 1]).orderIndex = oldIndex;
				channel.orderIndex = oldIndex + 1;
				lvSelectedChannels.Items.Remove(lvSelectedChannels.SelectedItem);
				lvSelectedChannels.Items.Insert(oldIndex + 1, channel);

				RefreshIds();
				RefreshAxisIds();
				RefreshChannelListView();

				lvSelectedChannels.SelectedIndex = oldIndex + 1;
			}
		}

		/// <summary>
		/// First drops rows whose channels are no longer selected, going backwards so that RemoveAt
		/// does not shift rows still to be checked. It then renumbers the rows and walks the tree,
		/// adding selected channels that are not listed yet and updating the units and coefficients
		/// of those that are.
		/// </summary>
		private void RefreshChannelListView()
		{
			for (int i = lvSelectedChannels.Items.Count - 1; i >= 0; i--)
			{
				ChannelViewType channel = lvSelectedChannels.Items[i] as ChannelViewType;
				if (!CheckIfChannelIsSelected(channel)) lvSelectedChannels.Items.RemoveAt(i);
			}

			RefreshIds();
			numberOfAxes = 0;

			int servOrderIndex = -1;

			foreach (DatabaseType db in databaseList)
			{
				foreach (JobType job in db.jobList)
				{
					foreach (UnitType unit in job.unitList)
					{
						foreach (ChannelType channel in unit.channelList)
						{
							if (channel.isSelected)
							{
								// A channel that keeps its orderIndex returns to its place; a
								// newly selected one (-1) goes to the end, e.g. with 3 rows it
								// gets 3.
								if (channel.orderIndex != -1)
									servOrderIndex = channel.orderIndex;
								else
									servOrderIndex = lvSelectedChannels.Items.Count;

								channel.orderIndex = servOrderIndex;
								ChannelViewType newItem = new ChannelViewType
								{
									yAxisId = channel.AxisId,
									orderIndex = servOrderIndex,
									serverIp = db.ip,
									serverPort = db.port,
									serverRoleInSystem = job.roleInSystem,
									jobName = job.name,
									identifier = job.identifier,
									unitConnection = unit.connection,
									unitName = unit.name,
									unitNameUser = unit.nameUser,
									channelName = channel.name,
									channelUnitName = channel.unit,
									channelNameUser = channel.nameUser,
									channelUnitNameUser = channel.unitUser,
									A0 = channel.A0,
									B0 = channel.B0,
									A1 = channel.A1,
									B1 = channel.B1,
									Parameters = channel.Parameters
								};

								ChannelViewType existingChannel = null;
								if (!CheckIfChannelExists(newItem, out existingChannel)) 
									lvSelectedChannels.Items.Add(newItem);
								else
								{//Just sync units in units view dialog with Units view manually from units manager
									existingChannel.channelUnitName = channel.unit;
									existingChannel.channelUnitNameUser = channel.unitUser;
									existingChannel.A0 = channel.A0;
									existingChannel.B0 = channel.B0;
									existingChannel.A1 = channel.A1;
									existingChannel.B1 = channel.B1;
								}
							}
							else
							{
								// Resetting unselected channels means one selected again later is
								// appended at the end.
								channel.orderIndex = -1;
							}
						}
					}
				}
			}

			if (lvSelectedChannels.Items.Count == 0)
			{
				btnOK.IsEnabled = false;
			}
			else
			{
				// Sorting the items view by orderIndex makes the display order follow the indexes
				// assigned above.
				lvSelectedChannels.Items.SortDescriptions.Add(new SortDescription("orderIndex", ListSortDirection.Ascending));
				RefreshAxisIds();
				btnOK.IsEnabled = true;
			}
			
			// An XY chart plots the other channels against the first, so it needs two.
			if (XYMode && lvSelectedChannels.Items.Count < 2) btnOK.IsEnabled = false;

  			// Applied last, so it overrides both the empty-list rule and the XY rule.
  			if (acceptZeroChannels) btnOK.IsEnabled = true;

		}

		/// <summary>
		/// Writes each row's position into its orderIndex and into the tree. yAxisId is the 1-based
		/// position of the row's unit name among the unit names seen so far, e.g. units V, A, V
		/// give axes 1, 2, 1.
		/// </summary>
		private void RefreshIds()
		{
			List<string> allUnits = new List<string>();
			for (int i = 0; i < lvSelectedChannels.Items.Count; i++)
			{
				ChannelViewType channel = lvSelectedChannels.Items[i] as ChannelViewType;
				channel.orderIndex = i;
				ChangeIdInChannel(channel, i, databaseList);

				if (allUnits.FindIndex(x => x == channel.channelUnitNameUser) == -1)
				{
					allUnits.Add(channel.channelUnitNameUser);
				}
				int FoundAt = allUnits.FindIndex(x => x == channel.channelUnitNameUser);
				channel.yAxisId = FoundAt + 1;
			}
		}

		/// <summary>
		/// Uses the same matching and first-match stopping as RemoveChannel; it is static and takes
		/// the tree as an argument.
		/// </summary>
		public static void ChangeIdInChannel(ChannelViewType channel, int orderIndex, List<DatabaseType> databaseList)
		{
			foreach (DatabaseType db in databaseList)
			{
				if (db.ip == channel.serverIp)
				{
					foreach (JobType job in db.jobList)
					{
						if (job.name == channel.jobName)
						{
							foreach (UnitType unit in job.unitList)
							{
								if (unit.connection == channel.unitConnection)
								{
									foreach (ChannelType _channel in unit.channelList)
									{
										if (_channel.name == channel.channelName)
										{
											_channel.orderIndex = orderIndex;
											break;
										}
									}
									break;
								}
							}
							break;
						}
					}
					break;
				}
			}
		}

		/// <summary>
		/// Assigns axes the same way as RefreshIds without touching orderIndex, and raises
		/// numberOfAxes to the highest id, e.g. V, A, V gives 2. It only ever raises the count, so
		/// the count drops only where RefreshChannelListView resets it.
		/// </summary>
		private void RefreshAxisIds()
		{
			List<string> allUnits = new List<string>();

			for (int i = 0; i < lvSelectedChannels.Items.Count; i++)
			{
				ChannelViewType channel = lvSelectedChannels.Items[i] as ChannelViewType;

				if (allUnits.FindIndex(x => x == channel.channelUnitNameUser) == -1)
				{
					allUnits.Add(channel.channelUnitNameUser);
				}
				int FoundAt = allUnits.FindIndex(x => x == channel.channelUnitNameUser);
				channel.yAxisId = FoundAt + 1;

				if (FoundAt + 1 > numberOfAxes)
					numberOfAxes = FoundAt + 1;
			}
		}

		/// <summary>
		/// Sets every channel's isSelected back to whether its key was in the load-time snapshot,
		/// refreshes the list and closes; isBtnOkPressed stays false.
		/// </summary>
		private void btnCancel_Click(object sender, RoutedEventArgs e)
		{
			foreach (DatabaseType db in databaseList)
			{
				foreach (JobType job in db.jobList)
				{
					foreach (UnitType unit in job.unitList)
					{
						foreach (ChannelType _channel in unit.channelList)
						{
							string channelIdentifier = db.ip + job.identifier + unit.connection + _channel.name;
							if (selectedChannelList.Exists(x => x == channelIdentifier))
								_channel.isSelected = true;
							else
								_channel.isSelected = false;
						}
					}
				}
			}
			RefreshChannelListView();
			Close();
		}

		/// <summary>
		/// Copies the title and the listed channels into ldData, replacing its previous channel
		/// list, and logs each channel with its coefficients.
		/// </summary>
		private void btnOK_Click(object sender, RoutedEventArgs e)
		{

			ldData.WindowTitle = tbWindowTitle.Text;

			if (myLog != null) myLog.Save("Selected channel list:");
			ldData.channelList.Clear();
			foreach (ChannelViewType channel in lvSelectedChannels.Items)
			{
				ldData.channelList.Add(channel);
			}

			if (ucJobName.tbBox.Text != previousJobName && lvSelectedChannels.Items.Count > 0)
			{
				previousJobName = ucJobName.tbBox.Text;
			}
			
			foreach (ChannelViewType channel in ldData.channelList)
			{
				if (myLog != null) myLog.Save(string.Format("server: {0}:{1}; job:{2}/{3}; unit:{4}/{5}({6}); channel:{7}({8})/{9}({10}); A0: {11} B0: {12} A1: {13} B1: {14} ", channel.serverIp, channel.serverPort, channel.jobName, channel.identifier, channel.unitConnection, channel.unitName, channel.unitNameUser, channel.channelName, channel.channelNameUser, channel.channelUnitName, channel.channelUnitNameUser, channel.A0, channel.B0, channel.A1, channel.B1));
			}
			// The checkbox is read only when shown; otherwise the value passed to the constructor
			// is returned.
			if (cbShowModifiedDataIsVisibly)
			{
				if (cbShowModifiedData.IsChecked == true) showModifiedData = true;
				else showModifiedData = false;
			}
			// Both flags are set before Close so that ShowWindow, which resumes when the dialog
			// closes, returns them.
			saveSettings = true;
			isBtnOkPressed = true;
			Close();
		}
	}
}
