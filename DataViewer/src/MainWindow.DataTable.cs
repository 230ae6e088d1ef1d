using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using dravevo;

namespace DataViewer
{
    /// <summary>
    /// The data table view: the records of the channels between the two pickers, either the last
    /// records (rbFilter2, their number in cbNrOfRecords) or one record per period (rbFilter1,
    /// the period in cbFilter); a value can be replaced (written as modified data)
    /// </summary>
    public partial class MainWindow : System.Windows.Window
    {
        private const string ID_COLUMN = "ID", DATETIME_COLUMN = "DateTime", CHANNEL_COLUMN = "c";

        public void RunDataTableView()
        {
            if (ldData == null || ldData.channelList == null || ldData.channelList.Count == 0) return;
            if (ldData.dataTableViewSettings == null) ldData.dataTableViewSettings = new DataTableViewSettings();
            DataTableViewSettings s = ldData.dataTableViewSettings;
            if (recordPeriodsFilter.Count == 0)
            {
                // 0: every record
                int[][] periods = { new[] { 0, 0, 0 }, new[] { 0, 0, 1 }, new[] { 0, 0, 5 }, new[] { 0, 0, 10 }, new[] { 0, 0, 30 }, new[] { 0, 1, 0 }, new[] { 0, 5, 0 }, new[] { 0, 10, 0 }, new[] { 0, 30, 0 }, new[] { 1, 0, 0 } };
                foreach (int[] p in periods)
                {
                    string text = p[0] > 0 ? p[0] + " h" : (p[1] > 0 ? p[1] + " min" : (p[2] > 0 ? p[2] + " s" : dictionary.Translate("AllRecords")));
                    recordPeriodsFilter.Add(new RecordFilterType() { period_hour = p[0], period_min = p[1], period_sec = p[2], description = text });
                }
                foreach (RecordFilterType f in recordPeriodsFilter) cbFilter.Items.Add(f.description);
                foreach (int n in NumbersOfRecords) cbNrOfRecords.Items.Add(n);
                dgTable.AutoGeneratingColumn += dgTable_AutoGeneratingColumn;
            }
            cbFilter.SelectedIndex = Math.Max(0, Math.Min(recordPeriodsFilter.Count - 1, s.recordPeriodFilterIndex));
            cbNrOfRecords.SelectedIndex = Math.Max(0, Math.Min(NumbersOfRecords.Length - 1, s.nrOfRecordsFilterIndex));
            rbFilter1.IsChecked = s.extendedFilterEnabled;
            rbFilter2.IsChecked = !s.extendedFilterEnabled;
            lblTitle2.Content = ldData.WindowTitle;
            lblTitle2.FontSize = ldData.titleFontSize;
            lblTitle2.Foreground = new SolidColorBrush(ldData.titleColor);
            lblTitle2.Visibility = ldData.showTitle ? Visibility.Visible : Visibility.Collapsed;
            Title = (string.IsNullOrEmpty(titleFromArguments) ? ldData.WindowTitle : titleFromArguments) + " - " + ldData.channelList[0].jobName;
            LoadTable();
        }

        /// <summary>
        /// Picks the record ids by the filter from the first channel's table and fills the table
        /// with them (on a worker thread)
        /// </summary>
        private void LoadTable()
        {
            if (!dtpStartTime.Value.HasValue || !dtpStopTime.Value.HasValue) return;
            List<ChannelViewType> channels = new List<ChannelViewType>(ldData.channelList);
            ChannelViewType ch = channels[0];
            DB db = new DB(DB.GetConnectionString(ch.serverIp, mainData), mainData);
            ExportDataFilterType filter = new ExportDataFilterType(true) { dateTimeEnabled = true, startDateTime = dtpStartTime.Value.Value, endDateTime = dtpStopTime.Value.Value };
            DataTableInfoType info;
            try
            {
                info = db.ReadTableInfo(new UnitType() { connection = ch.unitConnection, name = ch.unitName, nameUser = ch.unitNameUser }, ch.identifier, filter, dictionary);
            }
            catch (Exception ex)
            {
                myLog.Save("LoadTable: " + ex.Message);
                return;
            }
            RecordFilterType recFilter = recordPeriodsFilter[Math.Max(0, cbFilter.SelectedIndex)];
            List<int> idList = new List<int>();
            if (info.startFilteredID != -1)
            {
                if (rbFilter2.IsChecked == true)
                {
                    int n = NumbersOfRecords[Math.Max(0, cbNrOfRecords.SelectedIndex)];
                    for (int id = Math.Max(info.startFilteredID, info.endFilteredID - n + 1); id <= info.endFilteredID; id++) idList.Add(id);
                }
                else
                {
                    int period = recFilter.period_hour * 3600 + recFilter.period_min * 60 + recFilter.period_sec;
                    int step = info.sampleTime > 0 ? Math.Max(1, period / info.sampleTime) : 1;
                    for (int id = info.startFilteredID; id <= info.endFilteredID; id += step) idList.Add(id);
                }
            }
            // channel columns are named c0, c1, ... (the grid binds by name); their captions are shown
            DataTable table = new DataTable();
            table.Columns.Add(ID_COLUMN, typeof(int)).Caption = "ID";
            table.Columns.Add(DATETIME_COLUMN, typeof(string)).Caption = dictionary.Translate("DateTime");
            for (int i = 0; i < channels.Count; i++) table.Columns.Add(CHANNEL_COLUMN + i, typeof(double)).Caption = channels[i].channelNameUser + " [" + channels[i].channelUnitNameUser + "]";
            LoadDataTableView(idList, table, db, channels, showModifiedData, rbFilter1.IsChecked == true, recFilter, new DataExportOptionsType(mainData));
        }

        private void dgTable_AutoGeneratingColumn(object sender, DataGridAutoGeneratingColumnEventArgs e)
        {
            DataView view = dgTable.ItemsSource as DataView;
            if (view != null && view.Table.Columns.Contains(e.PropertyName)) e.Column.Header = view.Table.Columns[e.PropertyName].Caption;
        }

        /// <summary>
        /// Keeps the filter in the settings and loads the table again
        /// </summary>
        private void BtnDataTableViewApply_Click(object sender, RoutedEventArgs e)
        {
            DataTableViewSettings s = ldData.dataTableViewSettings;
            s.extendedFilterEnabled = rbFilter1.IsChecked == true;
            s.recordPeriodFilterIndex = cbFilter.SelectedIndex;
            s.nrOfRecordsFilterIndex = cbNrOfRecords.SelectedIndex;
            SaveSettings();
            LoadTable();
        }

        /// <summary>
        /// Loads the table again, up to now while the job is running
        /// </summary>
        private void btnDataTableRefresh_Click(object sender, RoutedEventArgs e)
        {
            if (databaseList[currentDbIndex].jobList[currentJobIndex].stopJob == new DateTime()) dtpStopTime.Value = DateTime.Now;
            LoadTable();
        }

        // the start is never after the stop
        private void dtpStartTime_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            if (dtpStartTime.Value.HasValue && dtpStopTime.Value.HasValue && dtpStartTime.Value > dtpStopTime.Value) dtpStopTime.Value = dtpStartTime.Value;
        }

        private void dtpStopTime_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            if (dtpStartTime.Value.HasValue && dtpStopTime.Value.HasValue && dtpStopTime.Value < dtpStartTime.Value) dtpStartTime.Value = dtpStopTime.Value;
        }

        /// <summary>
        /// The time column holds texts: it is sorted by the record id, which follows the time
        /// </summary>
        private void dgTable_Sorting(object sender, DataGridSortingEventArgs e)
        {
            if (e.Column.SortMemberPath != DATETIME_COLUMN || !(dgTable.ItemsSource is DataView view)) return;
            e.Handled = true;
            ListSortDirection direction = e.Column.SortDirection == ListSortDirection.Ascending ? ListSortDirection.Descending : ListSortDirection.Ascending;
            view.Sort = ID_COLUMN + (direction == ListSortDirection.Ascending ? " ASC" : " DESC");
            foreach (DataGridColumn c in dgTable.Columns) c.SortDirection = null;
            e.Column.SortDirection = direction;
        }

        /// <summary>
        /// A value can be replaced when one channel cell is selected (with a licence)
        /// </summary>
        private void dgTable_SelectedCellsChanged(object sender, SelectedCellsChangedEventArgs e)
        {
            cmDataTableViewSetNewValue.IsEnabled = licStatus.valid && !limitedAccess && dgTable.SelectedCells.Count == 1 && dgTable.SelectedCells[0].Column.SortMemberPath.StartsWith(CHANNEL_COLUMN);
        }

        /// <summary>
        /// Replaces the selected value: the record is written with the new value into the modified
        /// data of its unit (in the stored unit), which the views show with modified data on
        /// </summary>
        private void cmDataTableViewSetNewValue_Click(object sender, RoutedEventArgs e)
        {
            if (dgTable.SelectedCells.Count != 1) return;
            DataGridCellInfo cell = dgTable.SelectedCells[0];
            if (!(cell.Item is DataRowView row) || !cell.Column.SortMemberPath.StartsWith(CHANNEL_COLUMN)) return;
            int index = int.Parse(cell.Column.SortMemberPath.Substring(CHANNEL_COLUMN.Length));
            ChannelViewType ch = ldData.channelList[index];
            double value = row[cell.Column.SortMemberPath] is double d ? d : 0;
            SettingsEditor editor = new SettingsEditor(dictionary, dictionary.Translate("SetNewValue"));
            editor.AddNumber(ch.channelNameUser + " [" + ch.channelUnitNameUser + "]", () => value, x => value = x);
            if (!editor.ShowWindow(this)) return;
            double stored = ch.A0 != 0 && ch.A1 != 0 ? UnitConverter.CalculateValue(value, ch.A1, ch.B1, ch.A0, ch.B0) : value;
            DB db = new DB(DB.GetConnectionString(ch.serverIp, mainData), mainData);
            if (db.WriteModifiedValue(DB.GetDataTableName(ch.identifier, ch.unitConnection), (int)row[ID_COLUMN], ch.channelName, stored))
            {
                showModifiedData = true;
                row[cell.Column.SortMemberPath] = value;
                SaveSettings();
            }
            else MessageBox.Show(this, dictionary.Translate("CannotSaveData"), dictionary.Translate("Warning!"));
        }

        private void cmDataTableViewUnselectAll_Click(object sender, RoutedEventArgs e)
        {
            dgTable.UnselectAllCells();
        }

        /// <summary>
        /// A click beside the table unselects its cells
        /// </summary>
        private void DataTableViewMouseDown(MouseButtonEventArgs e)
        {
            if (e.ChangedButton != MouseButton.Left) return;
            for (DependencyObject d = e.OriginalSource as DependencyObject; d != null; d = d is Visual ? VisualTreeHelper.GetParent(d) : null)
                if (d == dgTable) return;
            dgTable.UnselectAllCells();
        }

        /// <summary>
        /// Colours of the table for the colour theme; the table is read-only (values are replaced
        /// through the menu)
        /// </summary>
        private void ChangeDataGridStyle()
        {
            bool light = ldData.colorTheme == 1 || ldData.colorTheme == 3;
            dgTable.IsReadOnly = true;
            dgTable.Background = Brushes.Transparent;
            dgTable.RowBackground = new SolidColorBrush(light ? Colors.White : Color.FromArgb(255, 45, 45, 48));
            dgTable.AlternatingRowBackground = new SolidColorBrush(light ? Color.FromArgb(255, 235, 235, 235) : Color.FromArgb(255, 62, 62, 66));
            dgTable.Foreground = light ? Brushes.Black : Brushes.White;
            dgTable.HorizontalGridLinesBrush = Brushes.Gray;
            dgTable.VerticalGridLinesBrush = Brushes.Gray;
            viewIsReady = true;
        }

        /// <summary>
        /// True when both times fall in the same second
        /// </summary>
        private bool CompareDateTime(DateTime a, DateTime b)
        {
            return a.Ticks / TimeSpan.TicksPerSecond == b.Ticks / TimeSpan.TicksPerSecond;
        }
    }
}
