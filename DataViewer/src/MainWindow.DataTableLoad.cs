/*
 * Fills a DataTable with one row per record id on a background task, reading every listed channel
 * for each record from the database, then binds the table to the data grid. All UI work goes
 * through Dispatcher.Invoke: the window is disabled and the progress bar shown first, the bar
 * advances as records are read, and the finally block re-enables the window and binds the table
 * even if reading throws. A record is skipped when CompareDateTime against the previously read
 * timestamp returns true, unless filter 1 is checked with a zero period.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using LightningChartLib;
using System.Resources;
using LightningChartLib.WPF.Charting;
using LightningChartLib.WPF.Charting.Tools;
using LightningChartLib.WPF.Charting.SeriesXY;
using LightningChartLib.WPF.Charting.Views.ViewXY;
using LightningChartLib.WPF.Charting.Annotations;
using LightningChartLib.WPF.Charting.Views;
using dravevo;
using Microsoft.Win32;
using print;
using System.Security.Cryptography;
using dct;
using System.Security.Principal;

namespace DataViewer
{
    public partial class MainWindow : Window
    {

        private enum MouseRectangleFunctions
        {
            Zooming, Filtering, ShowInDurationMode, ShowInLogMode
        }
        public enum HorizontalLineType
        {
            Alarm, Limit, Unknown
        }

        public enum RescalingMode
        {
            None, OnlyX, OnlyY, XAndSelectedY, All, InFunction
        }


        /// <summary>
        /// Returns at once, and the task is not awaited, so the grid is filled later. The table
        /// needs the id in column 0, the time in column 1, then one column per channel in
        /// channelList order.
        /// </summary>
        private void LoadDataTableView(List<int> idList, DataTable table, DB db, List<ChannelViewType> channelList, bool modifiedData, bool rbFilter1IsChecked, RecordFilterType recFilter, DataExportOptionsType de)
        {
            // Starts at MinValue, so the first record is compared against that value.
            DateTime previousDateTime = DateTime.MinValue;

            var t = Task.Run(() => {
                try
                {

                    // With a null idList nothing is read, but finally still enables the window and
                    // binds the empty table.
                    if (idList != null)
                    {
                        ExportData ed = new ExportData(this.mainData);

                        Dispatcher.Invoke(() =>
                        {
                            //Suspend all controls
                            this.pbDataTableViewLoading.Maximum = idList.Count;
                            this.pbDataTableViewLoading.Value = 0;
                            this.pbDataTableViewLoading.Visibility = System.Windows.Visibility.Visible;
                            IsEnabled = false;
                        });

                        List<float> values;
                        DateTime dateTime = default(DateTime);
                        int cnt = 0;

                        foreach (int id in idList)
                        {
                            cnt++;
                            Dispatcher.Invoke(() =>
                            {
                                // Progress is throttled: every record under 1000 ids, every 10th
                                // under 10000, else every 100th. For example, 25000 ids update at
                                // 100, 200 and so on.
                                if (idList.Count < 1000)
                                    pbDataTableViewLoading.Value = cnt;
                                else if (idList.Count < 10000)
                                {
                                    if (cnt % 10 == 0) pbDataTableViewLoading.Value = cnt;
                                }
                                else
                                {
                                    if (cnt % 100 == 0) pbDataTableViewLoading.Value = cnt;
                                }
                            });

                            DataRow dr = table.NewRow();
                            // Reset before each read so that a failed read cannot leave the
                            // previous record's values in the row.
                            values = null;
                            if (db.ReadDataLineAllChannelsAt(id, channelList, modifiedData, ref values, ref dateTime))
                            {
                                // A zero hour, minute and second period with filter 1 checked
                                // keeps every record, including ones whose timestamps compare as
                                // duplicates.
                                if (!CompareDateTime(previousDateTime, dateTime) || rbFilter1IsChecked && recFilter.period_hour == 0 && recFilter.period_min == 0 && recFilter.period_sec == 0)
                                {
                                    dr[0] = id;
                                    dr[1] = ed.ConvertDateTimeFormatDefault(dateTime);
                                    if (values != null)
                                    {
                                        // On a count mismatch the row is still added, with only
                                        // the id and the time filled in.
                                        if (values.Count == channelList.Count)
                                        {
                                            for (int channelId = 0; channelId < channelList.Count; channelId++)
                                            {
                                                dr[channelId + 2] = ConvertDouble.ToDouble((double)values[channelId], de.DigitsPrograms);
                                            }
                                        }
                                    }
                                    table.Rows.Add(dr);
                                }
                                // Updated after every successful read, even when the row was
                                // skipped, so each record is compared with the last one read.
                                previousDateTime = dateTime;
                            }
                        }
                    }

                }
                catch (Exception ex)
                {
                    // An exception ends the loop, but the rows added so far are still shown.
                    if (myLog != null) myLog.Save("LoadDataTableView: " + ex.Message);
                }
                finally
                {
                    Dispatcher.Invoke(() =>
                    {
                        //Show all controls
                        IsEnabled = true;
                        this.dgTable.ItemsSource = table.DefaultView;
                        ChangeDataGridStyle();
                        this.pbDataTableViewLoading.Visibility = System.Windows.Visibility.Collapsed;
                    });
                }
            });
        }
    }
}
