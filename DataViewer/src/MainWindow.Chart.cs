using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using dravevo;
using DataViewer.ChartFunctions;
using LightningChartLib.WPF.Charting;
using LightningChartLib.WPF.Charting.Annotations;
using LightningChartLib.WPF.Charting.Axes;
using LightningChartLib.WPF.Charting.SeriesXY;
using LightningChartLib.WPF.Charting.Views.ViewXY;

namespace DataViewer
{
    /// <summary>
    /// The chart view: the chart with one series per channel and one Y axis per axis of the
    /// settings, its legend, alarm and horizontal lines, the value under the mouse and the axis
    /// scaling
    /// </summary>
    public partial class MainWindow : System.Windows.Window
    {
        private ChartDataReader chartDataReader = null;
        // annotations following the newest point of a series (the series index is their Tag)
        private List<AnnotationXY> growingAnnotations = new List<AnnotationXY>();

        /// <summary>
        /// Creates the chart (once; it goes under the legend, lines and mouse boxes of gdChart),
        /// its Y axes and series from the settings, applies the settings and starts reading the data
        /// </summary>
        public void RunChartView(LDData _ldData)
        {
            if (_ldData == null || _ldData.channelList == null || _ldData.channelList.Count == 0) return;
            if (chartDataReader != null) chartDataReader.Stop();
            chartIsChanged = true;
            PrepareChartSettings(_ldData);
            ChartViewSettingsType vs = _ldData.chartViewSettings;
            if (chart == null)
            {
                chart = new LightningChart();
                chart.SizeChanged += chart_SizeChanged;
                chart.MouseMove += chart_MouseMove;
                chart.MouseLeave += chart_MouseLeave;
                chart.ViewXY.BeforeZooming += chart_BeforeZooming;
                gdChart.Children.Insert(0, chart);
            }
            chart.BeginUpdate();
            chart.ViewXY.PointLineSeries.Clear();
            chart.ViewXY.YAxes.Clear();
            chart.ViewXY.ConstantLines.Clear();
            chart.ViewXY.Annotations.Clear();
            chart.ViewXY.LineSeriesCursors.Clear();
            eventListWithAnnotations.Clear();
            growingAnnotations.Clear();
            for (int i = 0; i < vs.axes.Count; i++) chart.ViewXY.YAxes.Add(new AxisY(chart.ViewXY));
            foreach (ChannelViewType ch in _ldData.channelList)
            {
                PointLineSeries series = new PointLineSeries(chart.ViewXY, chart.ViewXY.XAxes[0], chart.ViewXY.YAxes[ch.yAxisId - 1]);
                series.Title.Text = ch.channelNameUser;
                series.Visible = !hiddenSerieList.Contains(ch.unitConnection + ch.channelName);
                chart.ViewXY.PointLineSeries.Add(series);
            }
            currentAxesState = new CurrentAxeStateType(_ldData.channelList.Count, vs.axes.Count);
            rectangleRangesX = new List<RangeChangeInfo>();
            rectangleRangesY = new List<RangeChangeInfo>();
            zoomedFlag = false;
            rescalingMode = RescalingMode.All;
            chart.EndUpdate();

            UpdateChart(_ldData, true);

            chartDataReader = new ChartDataReader(this, new List<ChannelViewType>(_ldData.channelList), chart, showModifiedData)
            {
                replay = replayEnabled,
                replayRunning = replayStart,
                replaySpeed = replaySpeed
            };
            chartGetDataThread = new Thread(chartDataReader.Run) { IsBackground = true };
            chartGetDataThread.Start();
            RefreshEvents(true);
        }

        /// <summary>
        /// Makes the chart settings fit the channels: one series entry per channel (kept by its tag,
        /// new ones in the channel's colour), one axis entry per Y axis the channels use (axis 1,
        /// the channels' yAxisId as SelectingChannels numbers them, is axes[0]; new ones named
        /// after the unit of their first channel), and defaults for missing settings
        /// </summary>
        private void PrepareChartSettings(LDData _ldData)
        {
            if (_ldData.chartViewSettings == null)
            {
                ChartViewSettingsType n = new ChartViewSettingsType()
                {
                    axisXFormat = 1,
                    axisXTitleFontSize = 12,
                    axisXLabelsFontSize = 11,
                    axesYTitleFontSize = 12,
                    axesYLabelsFontSize = 11,
                    legendLabelsFontSize = 12,
                    showLegend = true,
                    showAxisXName = true,
                    showXGrid = true,
                    showYGrid = true,
                    showValueAtMouseCoords = true,
                    ShowEvents = true,
                    AnnotationFontSize = 11,
                    axisX = new AxisSettingsType2() { axisXAutoScaling = true },
                    GaugeMode = gaugeMode
                };
                // colours per theme, as the digital view's label colours
                for (n.colorThemeInt = 0; n.colorThemeInt < 4; n.colorThemeInt++)
                {
                    n.axisXTitleColor = n.axisXLabelsColor = n.axesYTitleColor = n.axesYLabelsColor = n.legendLabelsColor = MyGlobals.defaultLabelsColor[n.colorThemeInt];
                }
                _ldData.chartViewSettings = n;
                // the setter gives the new settings the current theme
                _ldData.colorTheme = _ldData.colorTheme;
            }
            ChartViewSettingsType vs = _ldData.chartViewSettings;
            if (vs.axisX == null) vs.axisX = new AxisSettingsType2() { axisXAutoScaling = true };
            if (vs.HiddenSerieList == null) vs.HiddenSerieList = hiddenSerieList ?? new List<string>();
            hiddenSerieList = vs.HiddenSerieList;

            List<LineViewSettingsType> series = new List<LineViewSettingsType>();
            Color[] palette = { Colors.Red, Colors.Lime, Colors.DeepSkyBlue, Colors.Yellow, Colors.Magenta, Colors.Orange, Colors.Cyan, Colors.White };
            for (int i = 0; i < _ldData.channelList.Count; i++)
            {
                ChannelViewType ch = _ldData.channelList[i];
                string tag = ch.unitConnection + ch.channelName;
                LineViewSettingsType s = vs.series == null ? null : vs.series.Find(x => x.tag == tag);
                if (s == null)
                {
                    Brush brush = UnitList.GetColorFromParameters(ch.Parameters);
                    s = new LineViewSettingsType() { tag = tag, lineThickness = 1, lineColor = brush is SolidColorBrush b ? b.Color : palette[i % palette.Length] };
                }
                series.Add(s);
            }
            vs.series = series;

            if (vs.axes == null) vs.axes = new List<AxisSettingsType>();
            int numberOfAxes = _ldData.channelList.Max(x => x.yAxisId);
            if (vs.axes.Count > numberOfAxes) vs.axes.RemoveRange(numberOfAxes, vs.axes.Count - numberOfAxes);
            for (int i = vs.axes.Count; i < numberOfAxes; i++)
            {
                ChannelViewType first = _ldData.channelList.Find(x => x.yAxisId == i + 1);
                vs.axes.Add(new AxisSettingsType() { name = first == null ? "" : first.channelUnitNameUser, isAutoScalingEnabled = true, scaleRangeMin = 0, scaleRangeMax = 100 });
            }
        }

        /// <summary>
        /// X value of a time: the chart's axis value minus the offset (duration mode, X-axis zero)
        /// </summary>
        internal double DateTimeToAxisValue(DateTime dateTime, double offset)
        {
            return chart.ViewXY.XAxes[0].DateTimeToAxisValue(dateTime) - offset;
        }

        /// <summary>
        /// The X offset of the series: the first record's time in duration mode, plus the zero the
        /// user set on the X axis
        /// </summary>
        internal double GetXAxisOffset()
        {
            AxisSettingsType2 x = ldData.chartViewSettings.axisX;
            double offset = 0;
            if (x.durationMode) offset += x.durationModeOffset;
            if (x.startPoint) offset += x.startPointOffset;
            return offset;
        }

        internal int GetTheHighestValue(List<int> values)
        {
            return values.Count == 0 ? -1 : values.Max();
        }

        /// <summary>
        /// Scales the axes to the data as the settings ask (auto scaling with 5 % room, fixed
        /// ranges, the last seconds of the X axis) and as rescalingMode allows (None while the user
        /// zoomed). Without all an axis is changed only when the data leave its range.
        /// </summary>
        internal void RescaleAxes(bool all)
        {
            if (chart == null || currentAxesState == null || ldData == null || ldData.chartViewSettings == null) return;
            if (rescalingMode == RescalingMode.None || rescalingMode == RescalingMode.InFunction) return;
            ChartViewSettingsType vs = ldData.chartViewSettings;
            chart.BeginUpdate();
            if (rescalingMode != RescalingMode.OnlyY)
            {
                AxisX ax = chart.ViewXY.XAxes[0];
                double min = currentAxesState.XMin, max = currentAxesState.XMax;
                if (!xymode && !vs.axisX.axisXAutoScaling)
                {
                    min = vs.axisX.scaleRangeMin;
                    max = vs.axisX.scaleRangeMax;
                }
                if (!xymode && vs.axisX.axisXShowLastEnable && vs.axisX.axisXShowLast > 0) min = max - vs.axisX.axisXShowLast;
                if (max > min && (all || max > ax.Maximum || min < ax.Minimum)) ax.SetRange(min, max);
            }
            if (rescalingMode != RescalingMode.OnlyX)
            {
                for (int a = 0; a < chart.ViewXY.YAxes.Count && a < vs.axes.Count; a++)
                {
                    AxisSettingsType s = vs.axes[a];
                    if (s.lockRescaling) continue;
                    double min = s.scaleRangeMin, max = s.scaleRangeMax;
                    if (s.isAutoScalingEnabled)
                    {
                        bool any = false;
                        for (int i = 0; i < currentAxesState.channelsMinMax.Count && i < chart.ViewXY.PointLineSeries.Count; i++)
                        {
                            CurrentAxeStateType.MinMaxType mm = currentAxesState.channelsMinMax[i];
                            if (chart.ViewXY.PointLineSeries[i].AssignYAxisIndex != a || !chart.ViewXY.PointLineSeries[i].Visible || !mm.Initiated) continue;
                            if (!any || mm.Min < min) min = mm.Min;
                            if (!any || mm.Max > max) max = mm.Max;
                            any = true;
                        }
                        if (!any) continue;
                        double room = (max - min) * 0.05;
                        if (room == 0) room = Math.Abs(max) * 0.05 + 1;
                        min -= room;
                        max += room;
                        if (s.logarithmicScale && min <= 0) min = EVENTS_ANN_START_POS;
                        currentAxesState.YAxes[a].Min = min;
                        currentAxesState.YAxes[a].Max = max;
                    }
                    AxisY ay = chart.ViewXY.YAxes[a];
                    if (all || min < ay.Minimum || max > ay.Maximum) ay.SetRange(min, max);
                }
            }
            chart.EndUpdate();
        }

        /// <summary>
        /// The window's own legend (the chart's stays hidden): one item per channel in its colour,
        /// above the chart (legendPosition 0), inside it (1) or below it (2); a click on an item
        /// hides or shows its series
        /// </summary>
        private void UpdateLegend(LDData _ldData, LightningChart _chart)
        {
            wpLegendOutside1.Children.Clear();
            wpLegendOutside2.Children.Clear();
            wpLegendInside.Children.Clear();
            if (_ldData == null || _ldData.chartViewSettings == null || _chart == null || !_ldData.chartViewSettings.showLegend) return;
            ChartViewSettingsType vs = _ldData.chartViewSettings;
            WrapPanel wp = vs.legendPosition == 1 ? wpLegendInside : (vs.legendPosition == 2 ? wpLegendOutside2 : wpLegendOutside1);
            wp.ItemWidth = vs.legendNumberOfColumns > 0 && vs.legendPosition != 1 && ActualWidth > 0 ? (ActualWidth - 20) / vs.legendNumberOfColumns : double.NaN;
            for (int i = 0; i < _ldData.channelList.Count && i < _chart.ViewXY.PointLineSeries.Count && i < vs.series.Count; i++)
            {
                ChannelViewType ch = _ldData.channelList[i];
                StackPanel item = new StackPanel() { Orientation = Orientation.Horizontal, Margin = new Thickness(6, 1, 6, 1), Tag = i, Cursor = Cursors.Hand };
                item.Opacity = _chart.ViewXY.PointLineSeries[i].Visible ? 1 : 0.4;
                item.Children.Add(new Rectangle() { Width = 16, Height = 3, Fill = new SolidColorBrush(vs.series[i].lineColor), VerticalAlignment = VerticalAlignment.Center, Margin = new Thickness(0, 0, 4, 0) });
                item.Children.Add(new TextBlock() { Text = ch.channelNameUser + " [" + ch.channelUnitNameUser + "]", Foreground = new SolidColorBrush(vs.legendLabelsColor), FontSize = vs.legendLabelsFontSize > 0 ? vs.legendLabelsFontSize : 12 });
                item.MouseLeftButtonUp += legendItem_MouseLeftButtonUp;
                wp.Children.Add(item);
            }
        }

        private void legendItem_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            int i = (int)((FrameworkElement)sender).Tag;
            PointLineSeries series = chart.ViewXY.PointLineSeries[i];
            string tag = ldData.channelList[i].unitConnection + ldData.channelList[i].channelName;
            series.Visible = !series.Visible;
            if (series.Visible) hiddenSerieList.Remove(tag);
            else if (!hiddenSerieList.Contains(tag)) hiddenSerieList.Add(tag);
            UpdateChart(ldData, true);
        }

        /// <summary>
        /// After a size change of the chart: the legend's columns and the filter region follow it
        /// </summary>
        private void ChartVisibleChanged()
        {
            if (chart == null || ldData == null) return;
            UpdateLegend(ldData, chart);
            ShowFilterRegion();
        }

        /// <summary>
        /// Remembers where the menu was opened (for the annotations and the X-axis zero); no menu
        /// after the right button moved the chart
        /// </summary>
        private void ChartViewContextMenuOpening(ContextMenuEventArgs e)
        {
            if (chart != null) mousePointWhenCmOpened = Mouse.GetPosition(chart);
            rightClickMousePosition = Mouse.GetPosition(this);
            if (lockContextMenuForOneClick || lockContextMenu || editingEvent)
            {
                lockContextMenuForOneClick = false;
                e.Handled = true;
            }
        }

        /// <summary>
        /// Colours of the annotations and event cursors for the colour theme: texts in the theme's
        /// label colour, cursors of alarms red and of warnings orange
        /// </summary>
        private void UpdateAnnotationAndCursorColors(LightningChart _chart, LDData _ldData)
        {
            Color color = MyGlobals.defaultLabelsColor[Math.Max(0, Math.Min(3, _ldData.colorTheme))];
            Color fill = _ldData.colorTheme == 1 || _ldData.colorTheme == 3 ? Color.FromArgb(200, 255, 255, 255) : Color.FromArgb(200, 30, 30, 30);
            foreach (AnnotationXY a in _chart.ViewXY.Annotations)
            {
                a.TextStyle.Color = color;
                a.BorderLineStyle.Color = color;
                a.ArrowLineStyle.Color = color;
                a.Fill.Color = fill;
                if (_ldData.chartViewSettings != null && _ldData.chartViewSettings.AnnotationFontSize > 0) a.TextStyle.Font.Size = _ldData.chartViewSettings.AnnotationFontSize;
            }
            foreach (EventType ev in eventListWithAnnotations)
            {
                if (ev.cursor == null) continue;
                string type = ev.eventData.TypeOfEvent.ToString().ToLower();
                ev.cursor.LineStyle.Color = type.Contains("alarm") ? Colors.Red : (type.Contains("warning") ? Colors.Orange : color);
            }
        }

        private ConstantLine NewConstantLine(int axisIndex, double value, Color color, string text, HorizontalLineType type)
        {
            ConstantLine line = new ConstantLine(chart.ViewXY, chart.ViewXY.XAxes[0], chart.ViewXY.YAxes[axisIndex]) { Value = value, Tag = type };
            line.LineStyle.Color = color;
            line.LineStyle.Width = 1;
            line.Title.Text = text;
            return line;
        }

        /// <summary>
        /// A line at each enabled alarm limit, on the channel's axis in the channel's colour
        /// </summary>
        private void AddOrRefreshAlarmsLines()
        {
            if (chart == null || ldData == null || ldData.alarms == null || ldData.chartViewSettings == null) return;
            chart.BeginUpdate();
            chart.ViewXY.ConstantLines.RemoveAll(x => x.Tag is HorizontalLineType t && t == HorizontalLineType.Alarm);
            for (int i = 0; i < ldData.channelList.Count && i < ldData.chartViewSettings.series.Count; i++)
            {
                ChannelViewType ch = ldData.channelList[i];
                AlarmSettingsType a = ldData.alarms.Find(x => x.tag == ch.unitConnection + ch.channelName);
                if (a == null || ch.yAxisId > chart.ViewXY.YAxes.Count) continue;
                Color color = ldData.chartViewSettings.series[i].lineColor;
                if (a.minAlarmEnabled) chart.ViewXY.ConstantLines.Add(NewConstantLine(ch.yAxisId - 1, a.valueMin, color, ch.channelNameUser + " min", HorizontalLineType.Alarm));
                if (a.maxAlarmEnabled) chart.ViewXY.ConstantLines.Add(NewConstantLine(ch.yAxisId - 1, a.valueMax, color, ch.channelNameUser + " max", HorizontalLineType.Alarm));
            }
            chart.EndUpdate();
        }

        /// <summary>
        /// The user's horizontal lines, each on the Y axis whose name is its AxisUnit; lines whose
        /// axis is no longer in the chart are removed from the settings
        /// </summary>
        private void AddRefreshOrRemoveHorizontalLines()
        {
            if (chart == null || ldData == null || ldData.chartViewSettings == null) return;
            if (ldData.HorizontalLines == null) ldData.HorizontalLines = new List<HorizontalLine>();
            chart.BeginUpdate();
            chart.ViewXY.ConstantLines.RemoveAll(x => x.Tag is HorizontalLineType t && t == HorizontalLineType.Limit);
            List<AxisSettingsType> axes = ldData.chartViewSettings.axes;
            ldData.HorizontalLines.RemoveAll(x => axes.FindIndex(a => a.name == x.AxisUnit) == -1);
            foreach (HorizontalLine h in ldData.HorizontalLines)
            {
                int axis = axes.FindIndex(a => a.name == h.AxisUnit);
                if (axis < chart.ViewXY.YAxes.Count) chart.ViewXY.ConstantLines.Add(NewConstantLine(axis, h.YValue, MyGlobals.defaultLabelsColor[Math.Max(0, Math.Min(3, ldData.colorTheme))], h.Text, HorizontalLineType.Limit));
            }
            chart.EndUpdate();
        }

        /// <summary>
        /// The user's horizontal lines: value, text and the name of the axis
        /// </summary>
        private void cmHorizontalLines_Click(object sender, RoutedEventArgs e)
        {
            if (chart == null || ldData.chartViewSettings == null) return;
            if (ldData.HorizontalLines == null) ldData.HorizontalLines = new List<HorizontalLine>();
            string axes = string.Join(", ", ldData.chartViewSettings.axes.Select(x => x.name));
            if (ListEditor.ShowWindow(this, dictionary, dictionary.Translate("HorizontalLines") + " (" + dictionary.Translate("Axes") + ": " + axes + ")", ldData.HorizontalLines, true))
            {
                AddRefreshOrRemoveHorizontalLines();
                SaveSettings();
            }
        }

        /// <summary>
        /// Time and value of the series point nearest to the mouse (within 20 pixels), with a mark
        /// on the point, when the settings ask for it; a move with the right button pressed moves
        /// the chart, and then the menu does not open
        /// </summary>
        private void chart_MouseMove(object sender, MouseEventArgs e)
        {
            Point p = e.GetPosition(chart);
            if (e.RightButton == MouseButtonState.Pressed && (p - previousMousePoint).Length > 3) lockContextMenuForOneClick = true;
            previousMousePoint = p;
            if (ldData == null || ldData.chartViewSettings == null || !ldData.chartViewSettings.showValueAtMouseCoords)
            {
                chart_MouseLeave(sender, e);
                return;
            }
            if ((DateTime.Now - previousChartRefresh).TotalMilliseconds < 50) return;
            previousChartRefresh = DateTime.Now;
            AxisX ax = chart.ViewXY.XAxes[0];
            if (!ax.CoordToValue((int)p.X, out double x, true))
            {
                chart_MouseLeave(sender, e);
                return;
            }
            int bestSeries = -1;
            SeriesPoint best = new SeriesPoint();
            double bestDistance = 20, bestY = 0;
            for (int i = 0; i < chart.ViewXY.PointLineSeries.Count && i < ldData.channelList.Count && i < ldData.chartViewSettings.series.Count; i++)
            {
                PointLineSeries s = chart.ViewXY.PointLineSeries[i];
                if (!s.Visible || s.Points.Length == 0 || (xymode && i == 0)) continue;
                // the point nearest in X (the points are in time order)
                int index = Array.BinarySearch(s.Points.Select(pt => pt.X).ToArray(), x);
                if (index < 0) index = Math.Min(~index, s.Points.Length - 1);
                SeriesPoint sp = s.Points[index];
                double y = chart.ViewXY.YAxes[s.AssignYAxisIndex].ValueToCoord(sp.Y, true);
                if (Math.Abs(y - p.Y) < bestDistance)
                {
                    bestDistance = Math.Abs(y - p.Y);
                    bestSeries = i;
                    best = sp;
                    bestY = y;
                }
            }
            if (bestSeries == -1)
            {
                chart_MouseLeave(sender, e);
                return;
            }
            Brush color = new SolidColorBrush(ldData.chartViewSettings.series[bestSeries].lineColor);
            string time = xymode ? best.X.ToString("0.###") : ax.AxisValueToDateTime(best.X + GetXAxisOffset()).ToString("G");
            Point onGrid = chart.TranslatePoint(new Point(ax.ValueToCoord(best.X, true), bestY), gdChart);
            ucCrossPointTimeAndValue.Show(onGrid, color);
            ucTimeAndValueBox.Show(time, ldData.channelList[bestSeries].channelNameUser + ": " + best.Y.ToString("0.###") + " " + ldData.channelList[bestSeries].channelUnitNameUser, color, e.GetPosition(gdChart));
        }

        private void chart_MouseLeave(object sender, MouseEventArgs e)
        {
            ucTimeAndValueBox.Visibility = Visibility.Collapsed;
            ucCrossPointTimeAndValue.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Annotations that follow the newest point of their series show its value
        /// </summary>
        private void UpdateGrowingAnnotations()
        {
            if (chart == null) return;
            foreach (AnnotationXY a in growingAnnotations)
            {
                int i = (int)a.Tag;
                if (i >= chart.ViewXY.PointLineSeries.Count || chart.ViewXY.PointLineSeries[i].Points.Length == 0) continue;
                SeriesPoint last = chart.ViewXY.PointLineSeries[i].Points.Last();
                a.TargetAxisValues.X = last.X;
                a.TargetAxisValues.Y = last.Y;
                a.Text = ldData.channelList[i].channelNameUser + ": " + last.Y.ToString("0.###") + " " + ldData.channelList[i].channelUnitNameUser;
            }
        }
    }
}
