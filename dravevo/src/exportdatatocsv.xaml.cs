/*
 * Shows a progress window that writes a job's measurement data to a CSV file on a background
 * thread. The constructors only gather state: the unit and channel list, the export options, the
 * date filter and the connection string. Window_Loaded starts the thread once the window appears.
 * The thread groups the chosen channels into one table entry per unit and, after asking the user,
 * drops units that have no data. It then walks the record IDs of the largest table, joining a
 * timestamp with each table's row through ReadDateTime and ReadDataLine. ShowWindow returns
 * whether the export finished, and the buttons open the file, abort the thread, or close the
 * window and delete an unfinished file.
 */
using dct;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Windows;
using System.Windows.Threading;

namespace dravevo
{
	/// <summary>
	/// Interaction logic for ExportDataToCSV.xaml
	/// </summary>
	public partial class ExportDataToCSV : Window
	{
		/// <summary>
		/// Set true by the export thread only after every row was written. ShowWindow returns it,
		/// and btnClose_Click deletes the file while it is false.
		/// </summary>
		private bool done = false;
		private string filepath = "";
		private bool exportModifiedData = false;

		private JobType job;
		private DataExportOptionsType exportOption;
		private ExportDataFilterType filter;
		/// <summary>
		/// Built by the export thread, one entry per run of consecutive channels of the same unit,
		/// each holding its record ID range and the channels to write.
		/// </summary>
		private List<DataTableInfoType> dataTablesInfo;
		private string connectionString;
		private string databaseName;
		private LngDictionary dictionary;
		private List<ChannelViewType> channelList;

		/// <summary>
		/// Background worker started in Window_Loaded and aborted by btnAbortClose_Click.
		/// </summary>
		private Thread exportData;
		private MainData mainData = null;
		/// <summary>
		/// When true, the open-file button is hidden and the window closes itself after a
		/// successful export.
		/// </summary>
		private bool closeAfterExport = false;

		/// <summary>
		/// Takes options, filter and channel list already prepared by the caller and only stores
		/// them; no database access happens here.
		/// </summary>
		public ExportDataToCSV(LngDictionary dictionary, string connectionString, MainData mainData, JobType job, List<ChannelViewType> channelList, DataExportOptionsType exportOption, ExportDataFilterType filter, string filepath, bool exportModifiedData, bool closeAfterExport)
		{
			InitializeComponent();

			this.exportOption = exportOption;
			this.filter = filter;

			this.job = job;
			this.connectionString = connectionString;
			this.databaseName = mainData.SQLDatabaseName;
			this.dictionary = dictionary;
			this.filepath = filepath;
			this.exportModifiedData = exportModifiedData;
			this.channelList = channelList;

			// With the open-file button hidden, the close button is widened to at least 130 to
			// fill the row.
			if (closeAfterExport)
			{
				btnOpenFile.Visibility = Visibility.Hidden;
				btnClose.MinWidth = 130;
			}

			this.mainData = mainData;
			this.closeAfterExport = closeAfterExport;
		}

		/// <summary>
		/// Default DateTime values for start and end mean no time range; ExportToCSV turns the date
		/// filter on only when both differ from the default.
		/// </summary>
		public ExportDataToCSV(LngDictionary dictionary, MainData mainData, JobType job, string ip, string port, string filepath, bool exportModifiedData, bool closeAfterExport, DataExportOptionsType.SettingsType settingsType, bool onlyVisibleChannels, List<ChannelViewType> channelList)
		{
			ExportToCSV(dictionary, mainData, job, new DateTime(), new DateTime(), ip, port, filepath, exportModifiedData, closeAfterExport, settingsType, onlyVisibleChannels, channelList);
		}

		public ExportDataToCSV(LngDictionary dictionary, MainData mainData, JobType job, DateTime jobStart, DateTime jobEnd, string ip, string port, string filepath, bool exportModifiedData, bool closeAfterExport, DataExportOptionsType.SettingsType settingsType, bool onlyVisibleChannels, List<ChannelViewType> channelList)
		{
			ExportToCSV(dictionary, mainData, job, jobStart, jobEnd, ip, port, filepath, exportModifiedData, closeAfterExport, settingsType, onlyVisibleChannels, channelList);
		}

		/// <summary>
		/// Passing null as the channel list makes ExportToCSV build it from the job's units for the
		/// given ip and port.
		/// </summary>
		public ExportDataToCSV(LngDictionary dictionary, MainData mainData, JobType job, string ip, string port, string filepath, bool exportModifiedData, bool closeAfterExport, DataExportOptionsType.SettingsType settingsType, bool onlyVisibleChannels)
		{
			ExportToCSV(dictionary, mainData, job, new DateTime(), new DateTime(), ip, port, filepath, exportModifiedData, closeAfterExport, settingsType, onlyVisibleChannels, null);
		}

		public ExportDataToCSV(LngDictionary dictionary, MainData mainData, JobType job, DateTime jobStart, DateTime jobEnd, string ip, string port, string filepath, bool exportModifiedData, bool closeAfterExport, DataExportOptionsType.SettingsType settingsType, bool onlyVisibleChannels)
		{
			ExportToCSV(dictionary, mainData, job, jobStart, jobEnd, ip, port, filepath, exportModifiedData, closeAfterExport, settingsType, onlyVisibleChannels, null);
		}

		/// <summary>
		/// Shared body of the four overloads that take ip and port. It builds export options from
		/// the stored settings, creates a filter and the connection string, and reads the job's
		/// units and channels from the database where needed.
		/// </summary>
		private void ExportToCSV(LngDictionary dictionary, MainData mainData, JobType job, DateTime jobStart, DateTime jobEnd, string ip, string port, string filepath, bool exportModifiedData, bool closeAfterExport, DataExportOptionsType.SettingsType settingsType, bool onlyVisibleChannels, List<ChannelViewType> channelList)
		{
			InitializeComponent();

			exportOption = new DataExportOptionsType(mainData, settingsType);

			filter = new ExportDataFilterType(true);
			// Example: a start that is set with an end left at its default leaves dateTimeEnabled
			// off, so the whole table range is exported.
			if (jobStart != new DateTime() && jobEnd != new DateTime())
			{
				filter.dateTimeEnabled = true;
				filter.startDateTime = jobStart;
				filter.endDateTime = jobEnd;
			}

			this.job = job;
			this.connectionString = DB.GetConnectionString(mainData);
			this.databaseName = mainData.SQLDatabaseName;
			this.dictionary = dictionary;
			this.filepath = filepath;
			this.exportModifiedData = exportModifiedData;

			// A job without units gets its unit list read first, so the loop below has units to
			// fill.
			if (job.unitList.Count == 0)
			{
				var db = new DB(mainData);
				job.unitList = db.ReadUnitList(job.identifier, dictionary);
			}
			if (job.unitList.Count != 0)
			{
				var db = new DB(mainData);
				// Every unit's channel list is read again, replacing whatever channels the job
				// object already carried.
				foreach (var unit in job.unitList)
				{
					unit.channelList = db.ReadChannelList(job.identifier, unit.connection, dictionary);
				}
			}
			if (channelList == null)
			{
				this.channelList = DB.ConvertToChannelList(job, ip, port);
			}
			else
				this.channelList = channelList;

			if (closeAfterExport)
			{
				btnOpenFile.Visibility = Visibility.Hidden;
				btnClose.MinWidth = 130;
			}

			this.mainData = mainData;
			this.closeAfterExport = closeAfterExport;
		}

		public bool ShowWindow()
		{
			// display dialog
			this.ShowDialog();

			// close dialog after ShowDialog() window
			Close();

			return done;
		}

		/// <summary>
		/// Runs the whole export on a separate thread so the dialog stays responsive. All control
		/// and label updates go through Dispatcher because the controls belong to the window's
		/// thread.
		/// </summary>
		private void Window_Loaded(object sender, RoutedEventArgs e)
		{
			done = false;
			btnAbortClose.Content = dictionary.Translate("Abort");

			exportData = new Thread(() =>
			{
				try
				{
					// 1. Read data tables information from database
					//		- get data table name
					//		- get data table start and end ID in database
					//		- get sensor channel names and connections in channel represents order
					//    	- write this information to DataTableInfoType list

					int rangeWithDivider;

					var db = new DB(connectionString, mainData);
					dataTablesInfo = new List<DataTableInfoType>();

					var previousUnitName = "";
					// Channels whose unit is not in the job are skipped. A new table entry starts
					// each time a channel's unit differs from the previous channel's, so a unit
					// whose channels appear in two separate runs gets two entries.
					foreach (var channel in channelList)
					{
						var unitIndex = job.unitList.FindIndex(x => x.connection == channel.unitConnection);
						if (unitIndex != -1)
						{
							if (channel.unitConnection != previousUnitName)
							{
								previousUnitName = channel.unitConnection;
								DataTableInfoType dataTableInfo = new DataTableInfoType();
								if (filter.dateTimeEnabled)
									dataTableInfo = db.ReadTableInfo(job.unitList[unitIndex], job.identifier, filter, dictionary);
								else
									dataTableInfo = db.ReadTableInfo(job.unitList[unitIndex], job.identifier, null, dictionary);
								// Channels returned with the table info are cleared so the entry
								// holds only the channels chosen in channelList, in their order.
								dataTableInfo.channels.Clear();
								dataTablesInfo.Add(dataTableInfo);
							}

							dataTablesInfo[dataTablesInfo.Count - 1].channels.Add(
									new DTIChannelType
									{
										name = channel.channelName,
										nameUser = channel.channelNameUser,
										unit = channel.channelUnitNameUser,
										A0 = channel.A0,
										B0 = channel.B0,
										A1 = channel.A1,
										B1 = channel.B1
									});
						}
					}

					// Walks backwards so that RemoveAt(i) only shifts entries already visited. A
					// table with a startID or endID of -1 has no data: either the user agrees to
					// drop it, or the window closes and the thread ends with nothing written.
					int i = dataTablesInfo.Count - 1;
					string prevousUnit;
					while (true)
					{
						if (i < 0) break;
						prevousUnit = "";

						if (dataTablesInfo[i].startID == -1 || dataTablesInfo[i].endID == -1)
						{
							if (dataTablesInfo[i].unitConnection != prevousUnit)
							{
								if (MyMessageBox.ShowWindow(this, dataTablesInfo[i].unitName + ": " +	dictionary.Translate("noDataToExport!") + " " + dictionary.Translate("DoYouWantToRemoveUnitFromExportListAndContinue?"), dictionary.Translate("Warning!")))
								{
									prevousUnit = dataTablesInfo[i].unitConnection;
								}
								else
								{
									Dispatcher.Invoke(new Action(() =>
									{
										Close();
									}));
									return;
								}
							}
							dataTablesInfo.RemoveAt(i);
						}
						i--;
					}

					// The table with the largest filtered ID range drives the row loop, and
					// ReadDataLine pads the shorter tables. Example: IDs 100 to 1099 give 1000
					// rows, and with sampleDivider 4 the progress total is 250.
					var ed = new ExportData(dataTablesInfo, exportOption);

					int idx_expAllId = ed.GetTableIndexWithTheHighestRange();
					int startIndex = dataTablesInfo[idx_expAllId].startFilteredID;
					int endIndex = dataTablesInfo[idx_expAllId].endFilteredID;
					int rangeWithNoDivider = endIndex - startIndex + 1;
					if (filter.sampleFilterEnabled)
						rangeWithDivider = rangeWithNoDivider / filter.sampleDivider;
					else
						rangeWithDivider = rangeWithNoDivider;

					// 2. Create file
					//		- open it

					string NL = Environment.NewLine;  // new line
					string SEP = ed.DataSeparator();  // value separator

					// progress bar
					spProgress.Dispatcher.Invoke(new Action(() =>
					{
						pbProgressBar.Minimum = startIndex;
						pbProgressBar.Maximum = endIndex;
						lblStatus.Content = string.Format("{0}: {1}/{2} ({3:%})", dictionary.Translate("GeneratingDataFile"), 0, rangeWithDivider, 0);
						lblStatus.Content = "";
					}));

					string text = "";
					// Creates or empties the file first; the header lines and row batches are then
					// appended with the same encoding.
					File.WriteAllText(filepath, "", exportOption.encoding);

					// 3. Read and write channel names
					string str = ed.GetChannelNamesString();
					// The first header line holds the channel names and the second the unit names.
					File.AppendAllText(filepath, str + NL, exportOption.encoding);

					// 4. Read and write unit names
					var eng = ed.GetUnitNamesString();
					File.AppendAllText(filepath, eng + NL, exportOption.encoding);

					string datetimePrefix = ed.DateTimeSeparator();

					// 5. Write data
					int recordsProcessed = 0;

					text = "";
					// Starting at -1 makes the first row always post an update. Later rows post
					// only after progress grows by at least 0.1 %, so about a thousand BeginInvoke
					// calls are queued at most.
					double previousPercentage = -1;

					int i2;
					for (i2 = startIndex; i2 <= endIndex; i2++)
					{
						double percentage = (double)recordsProcessed / rangeWithDivider;
						if (percentage >= (previousPercentage + 0.001))
						{
							previousPercentage = percentage;
							spProgress.Dispatcher.BeginInvoke(new Action(() =>
							{
								pbProgressBar.Value = i2;
								lblStatus.Content = string.Format("{0}: {1}/{2} ({3:0.0%})", dictionary.Translate("GeneratingDataFile"), recordsProcessed, rangeWithDivider, percentage);
							}));
						}

						recordsProcessed++;

						string s_datetime, dataline = "";
						string dt = "";
						// A failed timestamp read stops the loop early, and the check after the
						// loop then reports the export as failed.
						if (ReadDateTime(ed, db, idx_expAllId, i2, out s_datetime))
							dt += s_datetime;
						else
						{
							break;
						}

						// Read master's data line
						bool bb = true, tableHasProblem = false;

						string singleDataLine = "";
						// Each table adds its values plus a separator. With several tables, a
						// failed row aborts the export with a message; with a single table, the
						// failing row is just left out and the loop continues.
						for (int i_table = 0; i_table < dataTablesInfo.Count; i_table++)
						{
							string S;
							if (ReadDataLine(ed, db, i_table, i2, out S))
							{
								singleDataLine = singleDataLine + S + SEP;
							}
							else
							{
								if (dataTablesInfo.Count > 1)
								{
									MessageBox.Show(dataTablesInfo[i_table].unitName + ": data corrupted! Export data for this unit separately", "Error");
									bb = false;
									break;
								}
								else
									tableHasProblem = true;
							}
						}

						if (!bb)
						{
							break;
						}
						if (!tableHasProblem)
						{
							text += dt + singleDataLine;
							// Drops the separator after the last table's values; with a separator
							// of ; the text t;1;2; becomes t;1;2.
							if (text.Length > SEP.Length)
								text = text.Remove(text.Length - SEP.Length);
							text += NL;

							// Rows are buffered and appended once the buffer passes 10000
							// characters, with the remainder written after the loop, so the file
							// is not written once per row.
							if (text.Length > 10000)
							{
								File.AppendAllText(filepath, text, exportOption.encoding);
								text = "";
							}
						}
						// Together with the loop's i2++, this steps by sampleDivider; with a
						// divider of 4, rows 100, 104 and 108 are read.
						if (filter.sampleFilterEnabled)
						{
							i2 += filter.sampleDivider - 1;
						}
					}
					if (text.Length > 0)
					{
						File.AppendAllText(filepath, text, exportOption.encoding);
					}

					// write result
					if (i2 <= endIndex)
					{
						spProgress.Dispatcher.Invoke(new Action(() =>
						{
							lblStatus.Content = string.Format("{0}: {1}/{2} ({3:0.0%}). {4}!", dictionary.Translate("GeneratingDataFile"), recordsProcessed, rangeWithDivider, (double)recordsProcessed / rangeWithDivider, dictionary.Translate("Failed"));
						}));
						return;
					}

					// done is set before the UI update, so ShowWindow reports success even when
					// closeAfterExport closes the window at once.
					done = true;
					spProgress.Dispatcher.Invoke(new Action(() =>
					{
						pbProgressBar.Value = pbProgressBar.Maximum;
						lblStatus.Content = string.Format("{0}: {1}/{2} ({3:0.00%}). {4}!", dictionary.Translate("GeneratingDataFile"), rangeWithDivider, rangeWithDivider, 1, dictionary.Translate("Done"));
						btnOpenFile.IsEnabled = true;
						btnClose.IsEnabled = true;
						btnAbortClose.IsEnabled = false;

						if (closeAfterExport) Close();
					}));
				}
				catch (Exception ex)
				{
					// Any other error shows its message and closes the window, leaving done false.
					MessageBox.Show(ex.Message);
					spProgress.Dispatcher.Invoke(new Action(() =>
					{
						Close();
					}));
				}
			});
			// A background thread does not keep the process alive after the application closes.
			exportData.IsBackground = true;
			exportData.Start();
		}

		/// <summary>
		/// Reads the timestamp of one record from the table that drives the loop and formats it
		/// with the trailing date-time separator. Any exception is logged and turned into false.
		/// </summary>
		private bool ReadDateTime(ExportData ed, DB dbReader, int dataTableIndex, int recordId, out string datetime)
		{
			datetime = "";
			try
			{
				var dt = dbReader.ReadDateTime(ed.dataTablesInfo[dataTableIndex].dataTableName, recordId);
				datetime = ed.ConvertDateTimeFormat(dt) + ed.DateTimeSeparator();
				return true;
			}
			catch (Exception ex)
			{
				MyLog.Write(mainData, "ReadDateTime: " + ex.Message);
				return false;
			}
		}

		private bool ReadDataLine(ExportData ed, DB dbReader, int dataTableIndex, int recordId, out string dataline)
		{
			dataline = "";
			try
			{
				float[] data_line;
				// IDs beyond this table's own end get a zero-filled row sized to its channel
				// count, so a shorter table still fills its columns.
				if (recordId > ed.dataTablesInfo[dataTableIndex].endFilteredID)
				{
					data_line = new float[ed.dataTablesInfo[dataTableIndex].channels.Count];
				}
				else
				{
					// exportModifiedData chooses between ReadModifiedDataLine and ReadDataLine for
					// the same table, record and channels.
					if (exportModifiedData)
						data_line = dbReader.ReadModifiedDataLine(ed.dataTablesInfo[dataTableIndex].dataTableName, recordId, ed.dataTablesInfo[dataTableIndex].channels);
					else
						data_line = dbReader.ReadDataLine(ed.dataTablesInfo[dataTableIndex].dataTableName, recordId, ed.dataTablesInfo[dataTableIndex].channels);
				}
				// A null row from the reader counts as a failure, which the caller handles
				// according to the number of tables.
				if (data_line != null)
				{
					dataline = ed.CreateStringFromData(data_line);
					return true;
				}
				else
				{
					return false;
				}
			}
			catch (ThreadAbortException tae)
			{
				// Reached when btnAbortClose_Click aborts the thread during a read; the runtime
				// raises ThreadAbortException again after this block, so the thread still ends.
				MyLog.Write(mainData, "ReadDataLine: " + tae.Message);
				return false;
			}
			catch (Exception ex)
			{
				MyLog.Write(mainData, "AddToServerIpList: " + ex.Message);
				MessageBox.Show(ex.Message);
				return false;
			}
		}

		private void btnOpenFile_Click(object sender, RoutedEventArgs e)
		{
			// Opens the file with its associated program; if the file no longer exists, the button
			// is disabled instead.
			if (File.Exists(filepath))
				Process.Start(filepath);
			else
				btnOpenFile.IsEnabled = false;
		}

		private void btnAbortClose_Click(object sender, RoutedEventArgs e)
		{
			// Aborting leaves the rows written so far in the file and done false, so
			// btnClose_Click then deletes the file.
			exportData.Abort();
			btnOpenFile.IsEnabled = true;
			btnClose.IsEnabled = true;
			btnAbortClose.IsEnabled = false;
		}

		private void btnClose_Click(object sender, RoutedEventArgs e)
		{
			// An unfinished, failed or aborted export leaves no partial file behind when the
			// window is closed here.
			if (!done)
				File.Delete(filepath);
			Close();
		}
	}
}
