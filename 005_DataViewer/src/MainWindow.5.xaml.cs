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
        /// Pushes the buffered points in data into the chart series and widens the stored axis
        /// ranges to cover them. Bracketed by BeginUpdate/EndUpdate so the chart redraws once, not
        /// per series.
        /// </summary>
        private void RescaleChart()
        {
            if (MainWindow.chart == null) return;
            if (MainWindow.chart.ViewXY == null) return;
            if (MainWindow.chart.ViewXY.PointLineSeries==null) return;
            chart.BeginUpdate();
            
            bool thereIsANewPoint = false;

            int seriescount = chart.ViewXY.PointLineSeries.Count;
            int xymodeArrayCrop = 0;
            // In XY mode series 0 supplies the X values for every other series, so it is skipped
            // as a plotted series.
            if (this.gd.go.xymode) xymodeArrayCrop = 1;
            // Assumes data holds at least seriescount lists and channelsMinMax has an entry for
            // each series index.
            for (int ix = xymodeArrayCrop; ix < seriescount; ix++)
            {
                if (data[ix].Count > 0)
                {
                    SeriesPoint[] sp = new SeriesPoint[data[ix].Count];
                    for (int i = 0; i < data[ix].Count; i++)
                    {
                        // The first point of a series that has no range yet sets the duration-mode
                        // offset from its timestamp.
                        if (!this.gd.go.currentAxesState.channelsMinMax[ix].Initiated)
                        {
                            this.gd.go.ldData.chartViewSettings.axisX.durationModeOffset = this.chart.ViewXY.XAxes[0].DateTimeToAxisValue(data[ix][i].dateTime);
                        }
                        sp[i].Tag = data[ix][i].recordId;
                        // In XY mode the point at index i in data[0] is the X for point i here, so
                        // data[0] must be at least as long as data[ix].
                        if (this.gd.go.xymode) sp[i].X = data[0][i].value;
                        else sp[i].X = this.gd.go.DateTimeToAxisValue(data[ix][i].dateTime, this.gd.go.GetXAxisOffset());
                        sp[i].Y = data[ix][i].value;
                        if (!this.gd.go.currentAxesState.channelsMinMax[ix].Initiated)
                        {
                            this.gd.go.currentAxesState.XMin = sp[i].X;
                            // X gets a span of 1 from the first point so the X range is never
                            // zero-width.
                            this.gd.go.currentAxesState.XMax = sp[i].X + 1;
                            this.gd.go.currentAxesState.channelsMinMax[ix].Min = sp[i].Y;
                            this.gd.go.currentAxesState.channelsMinMax[ix].Max = sp[i].Y;

                            // Seeding the shared Y axis from this channel resets whatever range
                            // other channels on that axis had already stored.
                            this.gd.go.currentAxesState.YAxes[this.gd.channels[ix].yAxisId].Min = sp[i].Y;
                            this.gd.go.currentAxesState.YAxes[this.gd.channels[ix].yAxisId].Max = sp[i].Y;
                            thereIsANewPoint = true;
                        }
                        else
                        {
                            if (sp[i].X > this.gd.go.currentAxesState.XMax) this.gd.go.currentAxesState.XMax = sp[i].X;
                            if (sp[i].Y < this.gd.go.currentAxesState.channelsMinMax[ix].Min) this.gd.go.currentAxesState.channelsMinMax[ix].Min = sp[i].Y;
                            if (sp[i].Y > this.gd.go.currentAxesState.channelsMinMax[ix].Max) this.gd.go.currentAxesState.channelsMinMax[ix].Max = sp[i].Y;
                        }
                        // Set only after the first point, so later points in the same batch take
                        // the widening branch.
                        if (!this.gd.go.currentAxesState.channelsMinMax[ix].Initiated) this.gd.go.currentAxesState.channelsMinMax[ix].Initiated = true;
                    }
                    chart.ViewXY.PointLineSeries[ix].AddPoints(sp, false);

                }
            }
            // A freshly initialised series fits the view first, then forces a full rescale of all
            // axes.
            if (thereIsANewPoint)
            {
                // InFunction marks the ZoomToFit as a rescale started here, and is replaced by All
                // right after it.
                this.gd.go.rescalingMode = RescalingMode.InFunction;
                chart.ViewXY.ZoomToFit();
                this.gd.go.rescalingMode = RescalingMode.All;
                this.gd.go.RescaleAxes(true);
            }
          
            lastId = gd.go.GetTheHighestValue(startIds);

            // A full rescale is forced unless thehighestId equals lastId or lastId - 1; e.g. with
            // lastId 50, 49 and 50 keep the lighter rescale, while 48 or 51 force a full one.
            if (thehighestId < lastId - 1 || thehighestId > lastId)
            {
                this.gd.go.rescalingMode = RescalingMode.All;
                this.gd.go.RescaleAxes(true);
            }
            else
            {
                this.gd.go.RescaleAxes(false);
            }

            chart.IsEnabled = true;
            chart.EndUpdate();
        }


        /// <summary>
        /// Fills table on a worker thread and binds it to the grid when done; UI changes go through
        /// Dispatcher. The window stays disabled until the final step runs.
        /// </summary>
        private void LoadDataTableView(List<int> idList, DataTable table, DB db, List<ChannelViewType> channelList, bool modifiedData, bool rbFilter1IsChecked, RecordFilterType recFilter, DataExportOptionsType de)
        {
            DateTime previousDateTime = DateTime.MinValue;

            var t = Task.Run(() => {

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
                            // Progress is updated on every line below 1000 ids, every 10th below
                            // 10000, otherwise every 100th, to keep dispatcher calls down.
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
                        values = null;
                        if (db.ReadDataLineAllChannelsAt(id, channelList, modifiedData, ref values, ref dateTime))
                        {
                            // A line whose timestamp matches the previous line is skipped, unless
                            // filter 1 is chosen with a zero period.
                            if (!CompareDateTime(previousDateTime, dateTime) || rbFilter1IsChecked && recFilter.period_hour == 0 && recFilter.period_min == 0 && recFilter.period_sec == 0)
                            {
                                dr[0] = id;
                                dr[1] = ed.ConvertDateTimeFormatDefault(dateTime);
                                if (values != null)
                                {
                                    // Channel cells are filled only if exactly one value exists
                                    // per channel; otherwise the row keeps just the id and time.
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
                            // Updated even for skipped lines, so a run of equal timestamps keeps
                            // only its first line.
                            previousDateTime = dateTime;
                        }
                    }
                }

                Dispatcher.Invoke(() =>
                {
                    //Show all controls
                    IsEnabled = true;
                    this.dgTable.ItemsSource = table.DefaultView;
                    ChangeDataGridStyle();
                    this.pbDataTableViewLoading.Visibility = System.Windows.Visibility.Collapsed;
                });
            });
        }
    }
}
