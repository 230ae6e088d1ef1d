/*
 * Context-menu handlers for the main window; each handler reads or changes the shared ldData
 * settings and then rebuilds, redraws or saves. cmMenu_Opened decides which items are visible,
 * enabled and checked from the view option, the chart, XY mode and whether a job with channels is
 * loaded. Events are read step by step by RefreshEvents into eventList and drawn by DrawEvents,
 * which first removes the cursors and annotations it recorded in eventListWithAnnotations. The
 * rectangle functions run inside chart_BeforeZooming: duration and log modes first take a snapshot
 * of the X-axis settings, and cmRectFuncReset_Click restores it. The replay panel reports back
 * through three callbacks, and export picks its time range from the table's pickers, the filter
 * region or the whole job.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using dravevo;
using LightningChartLib.WPF.Charting;
using LightningChartLib.WPF.Charting.Annotations;
using LightningChartLib.WPF.Charting.Axes;
using LightningChartLib.WPF.Charting.Views.ViewXY;

namespace DataViewer
{
    /// <summary>
    /// The context menu: channels, settings, events and annotations, rectangle functions, X-axis
    /// zero, replay, print, export and clipboard
    /// </summary>
    public partial class MainWindow : System.Windows.Window
    {
        // what the rectangle functions changed, to be put back by their reset
        private AxisSettingsType2 axisXBeforeRectangleFunctions = null;
        /// <summary>
        /// One logarithmic-scale flag per Y axis, by index into chartViewSettings.axes; it is
        /// filled in the same step as the X-axis snapshot and read only while that snapshot is not
        /// null.
        /// </summary>
        private List<bool> logScalesBeforeRectangleFunctions = null;
        // time range (X values) of the filter region
        private double filterRegionMin, filterRegionMax;
        /// <summary>
        /// Not null while a replay panel is open; a second replay click then only activates it, and
        /// Replay_WindowClosing sets it back to null.
        /// </summary>
        private Replay replayWindow = null;
        /// <summary>
        /// When true, a closing replay panel does not re-run the chart view.
        /// </summary>
        private bool windowIsClosing = false;

        /// <summary>
        /// Shows the items of the current view; the chart's own items only in the chart view
        /// </summary>
        private void cmMenu_Opened(object sender, RoutedEventArgs e)
        {
            // The chart view counts only with a chart object, while the table view counts from the
            // option alone; the event logger, alarms and view items are hidden only in the table
            // view.
            bool chartView = dataViewerOption == Constants.CHARTVIEW && chart != null;
            bool tableView = dataViewerOption == Constants.DATATABLEVIEW;
            Visibility onChart = chartView ? Visibility.Visible : Visibility.Collapsed;
            cmRectangleFunction.Visibility = onChart;
            cmAnnotation.Visibility = onChart;
            cmHorizontalLines.Visibility = onChart;
            // Setting an X-axis zero and replaying both work with a time axis, so these items are
            // hidden in XY mode.
            cmXAxis.Visibility = chartView && !xymode ? Visibility.Visible : Visibility.Collapsed;
            cmReplay.Visibility = chartView && !xymode ? Visibility.Visible : Visibility.Collapsed;
            cmEventLogger.Visibility = tableView ? Visibility.Collapsed : Visibility.Visible;
            cmAnnotationStyle.Visibility = onChart;
            cmAlarms.Visibility = tableView ? Visibility.Collapsed : Visibility.Visible;
            cmView.Visibility = tableView ? Visibility.Collapsed : Visibility.Visible;
            // A job counts as loaded only with at least one channel; several handlers read
            // channelList[0] (virtual channels, export), and disabling their items here keeps them
            // from running on an empty list.
            bool job = ldData != null && ldData.channelList != null && ldData.channelList.Count > 0;
            // (the event logger item is enabled by its Loaded handler)
            foreach (MenuItem item in new[] { cmAlarms, cmReplay, cmPrint, cmExport, cmCopyToClipboard }) item.IsEnabled = job;
            // the virtual channels need a licence
            cmSetVirtualChannels.IsEnabled = job && licStatus.valid;
            // At most one of the four items is checked, the one that matches rectangleFunction.
            cmRectFuncZooming.IsChecked = rectangleFunction == MouseRectangleFunctions.Zooming;
            cmRectFuncFiltering.IsChecked = rectangleFunction == MouseRectangleFunctions.Filtering;
            cmRectFuncShowInDurationMode.IsChecked = rectangleFunction == MouseRectangleFunctions.ShowInDurationMode;
            cmRectFuncShowInLogMode.IsChecked = rectangleFunction == MouseRectangleFunctions.ShowInLogMode;
            // replayEnabled is set by cmReplay_Click and cleared when the replay panel closes.
            cmReplay.IsChecked = replayEnabled;
        }

        /// <summary>
        /// Settings of the current view
        /// </summary>
        private void cmView_Click(object sender, RoutedEventArgs e)
        {
            ShowSettings(false);
        }

        /// <summary>
        /// All settings: the window's and the current view's
        /// </summary>
        private void cmSettingsAll_Click(object sender, RoutedEventArgs e)
        {
            ShowSettings(true);
        }

        /// <summary>
        /// Every editor row pairs a getter and a setter over ldData or its view settings. If
        /// ShowWindow returns false, the method returns without redrawing or saving. Otherwise the
        /// views are rebuilt from ldData and the settings are saved.
        /// </summary>
        private void ShowSettings(bool all)
        {
            // Without loaded data there is nothing to edit or redraw.
            if (ldData == null) return;
            // This checks the settings object and not the chart; the redraw step further down
            // checks for the chart itself.
            bool chartView = dataViewerOption == Constants.CHARTVIEW && ldData.chartViewSettings != null;
            SettingsEditor editor = new SettingsEditor(dictionary, dictionary.Translate(all ? "Settings" : "ViewSettings"));
            if (all)
            {
                editor.AddText("WindowTitle", () => ldData.WindowTitle, x => ldData.WindowTitle = x);
                editor.AddCheck("ShowTitle", () => ldData.showTitle, x => ldData.showTitle = x);
                // The setter casts the edited number to int, so a fraction is dropped: 11.7
                // becomes 11.
                editor.AddNumber("TitleFontSize", () => ldData.titleFontSize, x => ldData.titleFontSize = (int)x);
                editor.AddChoice("ColorTheme", new[] { "Dark", "Gray", "Blue", "White" }, () => ldData.colorTheme, x => ldData.colorTheme = x);
                editor.AddChoice("WindowFrame", new[] { "DefaultFrame", "WindowsNoFrame", "MyNoFrame" }, () => ldData.WindowFrameStyle, x => ldData.WindowFrameStyle = x);
                editor.AddText("AlarmSound", () => ldData.alarmSound, x => ldData.alarmSound = x);
            }
            // The digital view's label rows appear in every view except the table.
            if (dataViewerOption != Constants.DATATABLEVIEW && ldData.digitalViewSettings != null)
            {
                DigitalViewSettingsType d = ldData.digitalViewSettings;
                editor.AddCheck("ShowLabels", () => d.showLabels, x => d.showLabels = x);
                editor.AddNumber("LabelsFontSize", () => d.labelsFontSize, x => d.labelsFontSize = (int)x);
            }
            if (chartView)
            {
                ChartViewSettingsType c = ldData.chartViewSettings;
                editor.AddCheck("ShowLegend", () => c.showLegend, x => c.showLegend = x);
                editor.AddChoice("LegendPosition", new[] { "Top", "Inside", "Bottom" }, () => c.legendPosition, x => c.legendPosition = x);
                editor.AddNumber("LegendNumberOfColumns", () => c.legendNumberOfColumns, x => c.legendNumberOfColumns = (int)x);
                editor.AddChoice("AxisXFormat", new[] { "HoursMinutes", "HoursMinutesSeconds", "DateAndTime", "Number" }, () => c.axisXFormat, x => c.axisXFormat = x);
                editor.AddCheck("ShowAxisXName", () => c.showAxisXName, x => c.showAxisXName = x);
                editor.AddCheck("ShowXGrid", () => c.showXGrid, x => c.showXGrid = x);
                editor.AddCheck("ShowYGrid", () => c.showYGrid, x => c.showYGrid = x);
                editor.AddCheck("ShowGridStrips", () => c.showGridStrips, x => c.showGridStrips = x);
                editor.AddCheck("ShowValueAtMouseCoords", () => c.showValueAtMouseCoords, x => c.showValueAtMouseCoords = x);
                // These rows edit the X-axis settings object, so a later reset of the rectangle
                // functions can replace them with its snapshot.
                editor.AddCheck("ShowLast", () => c.axisX.axisXShowLastEnable, x => c.axisX.axisXShowLastEnable = x);
                editor.AddNumber("ShowLastSeconds", () => c.axisX.axisXShowLast, x => c.axisX.axisXShowLast = (int)x);
                editor.AddCheck("DurationMode", () => c.axisX.durationMode, x => c.axisX.durationMode = x);
                editor.AddCheck("LogarithmicScaleX", () => c.axisX.logarithmicScale, x => c.axisX.logarithmicScale = x);
                // Only two names are listed, so any stored value above 1 shows as index 1
                // (Stacked): a stored 2 shows as Stacked and is written back as 1 if that row is
                // saved.
                editor.AddChoice("AxesStyle", new[] { "Segmented", "Stacked" }, () => Math.Min(1, c.axesStyle), x => c.axesStyle = x);
                editor.AddChoice("AxesPlacement", new[] { "AllLeft", "AllRight", "LeftThenRight", "RightThenLeft" }, () => c.axesAutoPlacementMode, x => c.axesAutoPlacementMode = x);
                editor.AddNumber("AxisXLabelsFontSize", () => c.axisXLabelsFontSize, x => c.axisXLabelsFontSize = (int)x);
                editor.AddNumber("AxesYLabelsFontSize", () => c.axesYLabelsFontSize, x => c.axesYLabelsFontSize = (int)x);
                editor.AddNumber("LegendLabelsFontSize", () => c.legendLabelsFontSize, x => c.legendLabelsFontSize = (int)x);
                editor.AddNumber("AnnotationFontSize", () => c.AnnotationFontSize, x => c.AnnotationFontSize = (int)x);
                // The Lines/Points choice is offered only in XY mode.
                if (xymode) editor.AddChoice("ChartPlotStyle", new[] { "Lines", "Points" }, () => c.ChartPlotStyle, x => c.ChartPlotStyle = x);
                // Each Y axis gets four rows whose labels are the translated word plus the axis
                // name in brackets. Since C# 5 a foreach variable is new in every iteration, so
                // each row's lambdas edit their own axis.
                foreach (AxisSettingsType a in c.axes)
                {
                    editor.AddCheck(dictionary.Translate("AutoScaling") + " [" + a.name + "]", () => a.isAutoScalingEnabled, x => a.isAutoScalingEnabled = x);
                    editor.AddNumber(dictionary.Translate("Minimum") + " [" + a.name + "]", () => a.scaleRangeMin, x => a.scaleRangeMin = x);
                    editor.AddNumber(dictionary.Translate("Maximum") + " [" + a.name + "]", () => a.scaleRangeMax, x => a.scaleRangeMax = x);
                    editor.AddCheck(dictionary.Translate("LogarithmicScale") + " [" + a.name + "]", () => a.logarithmicScale, x => a.logarithmicScale = x);
                }
            }
            // Read before the editor opens, so the value after editing can be compared with it.
            bool durationMode = chartView && ldData.chartViewSettings.axisX.durationMode;
            if (!editor.ShowWindow(this)) return;
            // Window frame and background are applied in every view, not only the chart.
            ChangeWindowStyle();
            SetBackgroundStyle();
            // The redraw needs the chart object as well as the chart option.
            if (dataViewerOption == Constants.CHARTVIEW && chart != null)
            {
                // the duration mode changes the X values of the points: they are read again
                if (durationMode != ldData.chartViewSettings.axisX.durationMode) RunChartView(ldData);
                else UpdateChart(ldData, true);
                // The digital view is rebuilt together with the chart view.
                RunDigitalView(ldData);
            }
            else if (dataViewerOption == Constants.DIGITALVIEW) RunDigitalView(ldData);
            else RunDataTableView();
            // Saved only after the views have been rebuilt from the new values.
            SaveSettings();
        }

        private void cmChannelSettings_Click(object sender, RoutedEventArgs e)
        {
            GoToSetup();
        }

        /// <summary>
        /// Virtual (calculated) channels are made by DataCreator, started for the job of the
        /// channels; the view reads them once they exist
        /// </summary>
        private void cmSetVirtualChannels_Click(object sender, RoutedEventArgs e)
        {
            // The DataCreator program is expected in the application's base directory.
            string path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, Globals.dataCreatorName);
            if (!File.Exists(path))
            {
                MessageBox.Show(this, dictionary.Translate("CannotFind") + ": " + path, dictionary.Translate("Warning!"));
                return;
            }
            // The first channel picks the job; the item is enabled only when a channel exists (see
            // cmMenu_Opened).
            ChannelViewType ch = ldData.channelList[0];
            // Two quoted arguments: the config file path after the DMSCONFIG prefix, and the job
            // as "server;identifier" after the SELECTEDJOB prefix. The process is started and not
            // waited for.
            Process.Start(path, "\"" + Constants.DMSCONFIG + dmsConfigFilepath + "\" \"" + Constants.SELECTEDJOB + ch.serverIp + ";" + ch.identifier + "\"");
        }

        #region events and annotations

        /// <summary>
        /// Both properties read the first channel on every call, so they assume a non-empty channel
        /// list.
        /// </summary>
        private string JobIdentifier { get { return ldData.channelList[0].identifier; } }
        private string JobServer { get { return ldData.channelList[0].serverIp; } }

        /// <summary>
        /// Check marks of the event filters and the annotation style; the event logger needs its
        /// licence
        /// </summary>
        private void cmEventLogger_Loaded(object sender, RoutedEventArgs e)
        {
            if (ldData == null) return;
            // Default settings are created on the first open, so the filter handler can later read
            // ldData.eventLoggerSettings without a null check.
            EventLoggerSettings s = ldData.eventLoggerSettings ?? (ldData.eventLoggerSettings = new EventLoggerSettings());
            // The event logger needs its own licence status (elStatus) and at least one channel.
            cmEventLogger.IsEnabled = elStatus.valid && ldData.channelList != null && ldData.channelList.Count > 0;
            cmShowInfo.IsChecked = !s.HideInfo;
            cmShowWarnings.IsChecked = !s.HideWarnings;
            cmShowAlarms.IsChecked = !s.HideAlarms;
            cmShowOnlyActive.IsChecked = s.ShowOnlyActive;
            // Without chart settings, style 0 is the one shown as checked.
            int style = ldData.chartViewSettings == null ? 0 : ldData.chartViewSettings.EventAnnotationStyle;
            cmAnnotationStyle_Short.IsChecked = style == 0;
            cmAnnotationStyle_ShortWithList.IsChecked = style == 1;
            cmAnnotationStyle_Horizontal.IsChecked = style == 2;
            cmAnnotationStyle_Vertical.IsChecked = style == 3;
        }

        /// <summary>
        /// A new event now
        /// </summary>
        private void cmAddEvent_Click(object sender, RoutedEventArgs e)
        {
            EventLogger_AddEvent window = new EventLogger_AddEvent(dictionary, mainData, JobIdentifier, JobServer) { Owner = this };
            if (window.AddEvent()) RefreshEvents(false);
        }

        /// <summary>
        /// cmShowEvents opens the list of the job's events; the filter items choose which events
        /// the chart shows
        /// </summary>
        private void cmShowEvents_Click(object sender, RoutedEventArgs e)
        {
            // One handler serves both the list item and the filter items; the sender tells them
            // apart.
            if (sender == cmShowEvents)
            {
                // The list window opens modeless with Show, so the menu handler returns at once.
                new EventLogger_ShowList(dictionary, mainData, JobIdentifier, JobServer) { Owner = this }.Show();
                return;
            }
            EventLoggerSettings s = ldData.eventLoggerSettings;
            // IsChecked is a nullable bool; "!= true" treats null as unchecked, so the matching
            // kind becomes hidden.
            s.HideInfo = cmShowInfo.IsChecked != true;
            // HideEvents always follows HideInfo.
            s.HideEvents = s.HideInfo;
            s.HideWarnings = cmShowWarnings.IsChecked != true;
            s.HideAlarms = cmShowAlarms.IsChecked != true;
            s.ShowOnlyActive = cmShowOnlyActive.IsChecked == true;
            // Settings are saved before the redraw, which reads the new filters through IsHidden.
            SaveSettings();
            DrawEvents();
        }

        private void SetEventAnnotationStyle(int style)
        {
            // Without chart settings (no chart view) the style is neither stored nor drawn.
            if (ldData.chartViewSettings == null) return;
            ldData.chartViewSettings.EventAnnotationStyle = style;
            SaveSettings();
            DrawEvents();
        }

        /// <summary>
        /// The numbers 0–3 are the styles DrawEvents switches on.
        /// </summary>
        private void cmAnnotationStyle_Short_Click(object sender, RoutedEventArgs e) { SetEventAnnotationStyle(0); }
        private void cmAnnotationStyle_ShortWithList_Click(object sender, RoutedEventArgs e) { SetEventAnnotationStyle(1); }
        private void cmAnnotationStyle_Horizontal_Click(object sender, RoutedEventArgs e) { SetEventAnnotationStyle(2); }
        private void cmAnnotationStyle_Vertical_Click(object sender, RoutedEventArgs e) { SetEventAnnotationStyle(3); }

        /// <summary>
        /// Reads the events changed since the last read (all with rebuild) and draws them
        /// </summary>
        private void RefreshEvents(bool rebuild)
        {
            // Nothing is read without a chart, a channel, or a valid event-logger licence.
            if (chart == null || ldData == null || ldData.channelList == null || ldData.channelList.Count == 0 || !elStatus.valid) return;
            if (rebuild)
            {
                // A rebuild empties the list and resets the stamp to the default DateTime, so the
                // next read asks for every change since the earliest possible time.
                eventList.Clear();
                previousReadEventsTimeStamp = new DateTime();
            }
            try
            {
                // The stamp is taken before the read, so the next read starts no later than this
                // one began.
                DateTime readAt = DateTime.Now;
                List<EventLogger.EventType> changed = null;
                // If the read fails, the stamp stays as it was and the next call asks for the same
                // range again.
                if (!new EventLogger(JobIdentifier, mainData, JobServer).TryGetSavedEvents(ref changed, previousReadEventsTimeStamp, true, default(DateTime), default(DateTime))) return;
                previousReadEventsTimeStamp = readAt;
                // With no changes nothing is redrawn; a rebuild redraws anyway because the list
                // was emptied.
                if (changed.Count == 0 && !rebuild) return;
                foreach (EventLogger.EventType ev in changed)
                {
                    // The merge is by eventNumber: an edited event 7 replaces the old event 7, and
                    // a deleted event 7 is only removed.
                    eventList.RemoveAll(x => x.eventNumber == ev.eventNumber);
                    if (!ev.Deleted) eventList.Add(ev);
                }
                // Sorted by date so the newest events come last, which DrawEvents relies on when
                // it keeps the tail of the list.
                eventList = eventList.OrderBy(x => x.Datetime).ToList();
                DrawEvents();
            }
            catch (Exception ex)
            {
                // Errors are only logged; eventList may then be partly merged and the stamp not
                // advanced.
                if (myLog != null) myLog.Save("RefreshEvents: " + ex.Message);
            }
        }

        /// <summary>
        /// One cursor and annotation per shown event (the newest MAX_NUMBER_OF_EVENTS_TO_SHOW) in
        /// the chosen style: 0 the event's number, 1 the number and a list of the newest events,
        /// 2 the text, 3 the text standing along the cursor
        /// </summary>
        private void DrawEvents()
        {
            // Events are drawn only on a time axis, not in XY mode.
            if (chart == null || ldData.chartViewSettings == null || xymode) return;
            // BeginUpdate/EndUpdate group every removal and addition below into one chart update.
            chart.BeginUpdate();
            // The cursors and annotations from the previous draw are removed through the records
            // kept in eventListWithAnnotations.
            foreach (EventType old in eventListWithAnnotations)
            {
                chart.ViewXY.Annotations.Remove(old.annotation);
                chart.ViewXY.LineSeriesCursors.Remove(old.cursor);
            }
            eventListWithAnnotations.Clear();
            // The style-1 list annotation is not recorded in eventListWithAnnotations, so it is
            // found by its "EventList" tag.
            chart.ViewXY.Annotations.RemoveAll(x => "EventList".Equals(x.Tag));
            ChartViewSettingsType vs = ldData.chartViewSettings;
            // With ShowEvents off the list is empty, so the redraw only clears the chart.
            List<EventLogger.EventType> shown = ldData.eventLoggerSettings.ShowEvents ? eventList.Where(x => !ldData.eventLoggerSettings.IsHidden(x)).ToList() : new List<EventLogger.EventType>();
            // Keeps the last MAX_NUMBER_OF_EVENTS_TO_SHOW entries, the newest: with 120 shown and
            // a limit of 100, indexes 20–119 remain.
            if (shown.Count > MAX_NUMBER_OF_EVENTS_TO_SHOW) shown = shown.GetRange(shown.Count - MAX_NUMBER_OF_EVENTS_TO_SHOW, MAX_NUMBER_OF_EVENTS_TO_SHOW);
            AxisX ax = chart.ViewXY.XAxes[0];
            // The same X-axis offset is added back when a chart value is turned into a date (see
            // cmAddAnnotationWithCursor_Click), so the cursors line up with the series.
            double offset = GetXAxisOffset();
            // The loop also stops when there is no Y axis, because each annotation is tied to
            // YAxes[0].
            for (int i = 0; i < shown.Count && chart.ViewXY.YAxes.Count > 0; i++)
            {
                EventLogger.EventType ev = shown[i];
                double x = DateTimeToAxisValue(ev.Datetime, offset);
                LineSeriesCursor cursor = new LineSeriesCursor(chart.ViewXY, ax) { ValueAtXAxis = x };
                AnnotationXY a = new AnnotationXY(chart.ViewXY, ax, chart.ViewXY.YAxes[0]) { Style = AnnotationStyle.Rectangle, AllowUserInteraction = false };
                a.TargetAxisValues.X = x;
                // from the top of the axis down, every annotation a little lower than the previous one
                AxisY ay = chart.ViewXY.YAxes[0];
                // The distance from the top is the axis span times EVENTS_ANN_START_POS + (i % 10)
                // * EVENTS_ANN_DISTANCE / 100. Because of i % 10 the heights repeat every ten
                // events, so event 12 sits at the same height as event 2.
                a.TargetAxisValues.Y = ay.Maximum - (ay.Maximum - ay.Minimum) * (EVENTS_ANN_START_POS + (i % 10) * EVENTS_ANN_DISTANCE / 100.0);
                a.LocationCoordinateSystem = CoordinateSystem.RelativeCoordinatesToTarget;
                // Numbers are 1-based in date order, oldest shown first, so they are not
                // eventNumber and they shift when older events drop out of the shown range.
                int number = i + 1;
                // Style 3 puts each space-separated word on its own line, so the text runs down
                // along the cursor.
                if (vs.EventAnnotationStyle == 2) a.Text = number + ". " + ev.Text;
                else if (vs.EventAnnotationStyle == 3) a.Text = string.Join(Environment.NewLine, (number + ". " + ev.Text).Split(' '));
                else a.Text = number.ToString();
                // The text styles (2 and 3) sit a full EVENTS_ANN_WIDTH_STYLE_0 away from the
                // cursor, the number-only styles half as far.
                a.LocationRelativeOffset.X = vs.EventAnnotationStyle >= 2 ? EVENTS_ANN_WIDTH_STYLE_0 : EVENTS_ANN_WIDTH_STYLE_0 / 2;
                chart.ViewXY.LineSeriesCursors.Add(cursor);
                chart.ViewXY.Annotations.Add(a);
                // Recorded so the next DrawEvents can remove this cursor and annotation.
                eventListWithAnnotations.Add(new EventType() { eventData = ev, annotation = a, cursor = cursor });
            }
            // style 1: the list of the newest events beside the numbers
            if (vs.EventAnnotationStyle == 1 && shown.Count > 0)
            {
                // The list shows at most NUMBER_OF_EVENTS_LIST_LIMIT newest events: with 30 shown
                // and a limit of 10, first is 20 and the lines are numbered 21–30, the same
                // numbers as beside the cursors.
                int first = Math.Max(0, shown.Count - NUMBER_OF_EVENTS_LIST_LIMIT);
                AnnotationXY list = new AnnotationXY(chart.ViewXY, ax, chart.ViewXY.YAxes[0]) { Style = AnnotationStyle.Rectangle, Tag = "EventList" };
                list.LocationCoordinateSystem = CoordinateSystem.ScreenCoordinates;
                // A stored position is used only when it has exactly two values; otherwise the
                // list is placed at screen point 100, 50.
                double[] position = vs.EventListPosition != null && vs.EventListPosition.Length == 2 ? vs.EventListPosition : new double[] { 100, 50 };
                list.LocationAxisValues.X = position[0];
                list.LocationAxisValues.Y = position[1];
                // Each line holds the number, the time in the current culture's long-time pattern
                // ("T"), and the event's text.
                list.Text = string.Join(Environment.NewLine, Enumerable.Range(first, shown.Count - first).Select(i => (i + 1) + ". " + shown[i].Datetime.ToString("T") + " " + shown[i].Text));
                chart.ViewXY.Annotations.Add(list);
            }
            // Colours are applied once all new annotations and cursors are in the chart.
            UpdateAnnotationAndCursorColors(chart, ldData);
            chart.EndUpdate();
        }

        /// <summary>
        /// A new event at the time where the menu was opened: it shows with its cursor and
        /// annotation
        /// </summary>
        private void cmAddAnnotationWithCursor_Click(object sender, RoutedEventArgs e)
        {
            // Events need a time axis, so nothing is added in XY mode.
            if (chart == null || xymode) return;
            DateTime time = DateTime.Now;
            // The clicked X is turned into a date by adding the axis offset back; if CoordToValue
            // returns false, the current time is used.
            if (chart.ViewXY.XAxes[0].CoordToValue((int)mousePointWhenCmOpened.X, out double x, true)) time = chart.ViewXY.XAxes[0].AxisValueToDateTime(x + GetXAxisOffset());
            EventLogger_AddEvent window = new EventLogger_AddEvent(dictionary, mainData, JobIdentifier, time, JobServer) { Owner = this };
            // editingEvent stays true only while the AddEvent call runs.
            editingEvent = true;
            if (window.AddEvent()) RefreshEvents(false);
            editingEvent = false;
        }

        /// <summary>
        /// Its items are the visible series: the annotation added follows the newest point of the
        /// series and shows its value
        /// </summary>
        private void cmAddGrowingOverTime_Loaded(object sender, RoutedEventArgs e)
        {
            // The submenu is rebuilt each time it loads, so it lists the series that are visible
            // at that moment.
            cmAddGrowingOverTime.Items.Clear();
            if (chart == null || ldData == null) return;
            // Series i is paired with channel i, so the loop stops at the shorter of the two
            // lists.
            for (int i = 0; i < chart.ViewXY.PointLineSeries.Count && i < ldData.channelList.Count; i++)
            {
                if (!chart.ViewXY.PointLineSeries[i].Visible) continue;
                MenuItem item = new MenuItem() { Header = ldData.channelList[i].channelNameUser, Tag = i };
                item.Click += (s, a) =>
                {
                    // AddEmptyAnnotation appends the new annotation to the end, which is why
                    // Last() is used to fetch it.
                    AddEmptyAnnotation(AnnotationStyle.RoundedCallout);
                    AnnotationXY annotation = chart.ViewXY.Annotations.Last();
                    // The int tag is the series index by which UpdateGrowingAnnotations ties the
                    // annotation to its series.
                    annotation.Tag = (int)((MenuItem)s).Tag;
                    growingAnnotations.Add(annotation);
                    UpdateGrowingAnnotations();
                };
                cmAddGrowingOverTime.Items.Add(item);
            }
        }

        /// <summary>
        /// An annotation of the user (text to edit in the chart) where the menu was opened
        /// </summary>
        private void AddEmptyAnnotation(AnnotationStyle style)
        {
            // The annotation is tied to the first Y axis, so nothing is added without one.
            if (chart == null || chart.ViewXY.YAxes.Count == 0) return;
            AxisX ax = chart.ViewXY.XAxes[0];
            AxisY ay = chart.ViewXY.YAxes[0];
            // The point where the menu opened, in values of the first X and Y axes.
            ax.CoordToValue((int)mousePointWhenCmOpened.X, out double x, true);
            ay.CoordToValue((int)mousePointWhenCmOpened.Y, out double y, true);
            AnnotationXY a = new AnnotationXY(chart.ViewXY, ax, ay) { Style = style, Text = dictionary.Translate("Annotation"), AllowUserInteraction = true };
            a.TargetAxisValues.X = x;
            a.TargetAxisValues.Y = y;
            a.LocationCoordinateSystem = CoordinateSystem.RelativeCoordinatesToTarget;
            // The label is offset from the pointed place by 60 along X and -40 along Y, in
            // coordinates relative to the target.
            a.LocationRelativeOffset.X = 60;
            a.LocationRelativeOffset.Y = -40;
            chart.ViewXY.Annotations.Add(a);
            UpdateAnnotationAndCursorColors(chart, ldData);
        }

        /// <summary>
        /// Each annotation item only chooses the shape passed to AddEmptyAnnotation.
        /// </summary>
        private void cmAnnotationRectangle_Click(object sender, RoutedEventArgs e) { AddEmptyAnnotation(AnnotationStyle.Rectangle); }
        private void cmAnnotationRectangleArrow_Click(object sender, RoutedEventArgs e) { AddEmptyAnnotation(AnnotationStyle.RectangleArrow); }
        private void cmAnnotationRoundedRectangle_Click(object sender, RoutedEventArgs e) { AddEmptyAnnotation(AnnotationStyle.RoundedRectangle); }
        private void cmAnnotationRoundedRectangleArrow_Click(object sender, RoutedEventArgs e) { AddEmptyAnnotation(AnnotationStyle.RoundedRectangleArrow); }
        private void cmAnnotationArrow_Click(object sender, RoutedEventArgs e) { AddEmptyAnnotation(AnnotationStyle.Arrow); }
        private void cmAnnotationCallout_Click(object sender, RoutedEventArgs e) { AddEmptyAnnotation(AnnotationStyle.Callout); }
        private void cmAnnotationRoundedCallout_Click(object sender, RoutedEventArgs e) { AddEmptyAnnotation(AnnotationStyle.RoundedCallout); }
        private void cmAnnotationEllipse_Click(object sender, RoutedEventArgs e) { AddEmptyAnnotation(AnnotationStyle.Ellipse); }
        private void cmAnnotationEllipseArrow_Click(object sender, RoutedEventArgs e) { AddEmptyAnnotation(AnnotationStyle.EllipseArrow); }
        private void cmAnnotationTriangle_Click(object sender, RoutedEventArgs e) { AddEmptyAnnotation(AnnotationStyle.Triangle); }
        private void cmAnnotationTriangleArrow_Click(object sender, RoutedEventArgs e) { AddEmptyAnnotation(AnnotationStyle.TriangleArrow); }

        #endregion

        #region X axis

        /// <summary>
        /// Reset is offered only while a zero is set
        /// </summary>
        private void cmXAxis_Loaded(object sender, RoutedEventArgs e)
        {
            // Reset is enabled only while a zero is set; setting one needs a chart on a time axis.
            bool zero = ldData != null && ldData.chartViewSettings != null && ldData.chartViewSettings.axisX.startPoint;
            cmXAxisResetZero.IsEnabled = zero;
            cmXAxisSetZero.IsEnabled = chart != null && !xymode;
        }

        /// <summary>
        /// The time where the menu was opened becomes the X axis' zero: the series are read again
        /// with their times counted from it
        /// </summary>
        private void cmXAxisSetZero_Click(object sender, RoutedEventArgs e)
        {
            // Nothing happens if the click point cannot be turned into an X value.
            if (chart == null || !chart.ViewXY.XAxes[0].CoordToValue((int)mousePointWhenCmOpened.X, out double x, true)) return;
            AxisSettingsType2 axisX = ldData.chartViewSettings.axisX;
            // X values are already counted from any current zero, so the offsets add up: with the
            // zero at 100 and a click at 30, the new offset is 130.
            axisX.startPointOffset = (axisX.startPoint ? axisX.startPointOffset : 0) + x;
            axisX.startPoint = true;
            SaveSettings();
            // The chart is read again so every point's X value counts from the new zero.
            RunChartView(ldData);
        }

        private void cmXAxisResetZero_Click(object sender, RoutedEventArgs e)
        {
            // The zero and its offset are cleared together, and the chart is read again from the
            // job start.
            AxisSettingsType2 axisX = ldData.chartViewSettings.axisX;
            axisX.startPoint = false;
            axisX.startPointOffset = 0;
            SaveSettings();
            RunChartView(ldData);
        }

        #endregion

        #region rectangle functions

        /// <summary>
        /// These items only choose how the next mouse rectangle is handled; their check marks are
        /// set in cmMenu_Opened.
        /// </summary>
        private void cmRectFuncZooming_Click(object sender, RoutedEventArgs e) { rectangleFunction = MouseRectangleFunctions.Zooming; }
        private void cmRectFuncFiltering_Click(object sender, RoutedEventArgs e) { rectangleFunction = MouseRectangleFunctions.Filtering; }
        private void cmRectFuncShowInDurationMode_Click(object sender, RoutedEventArgs e) { rectangleFunction = MouseRectangleFunctions.ShowInDurationMode; }
        private void cmRectFuncShowInLogMode_Click(object sender, RoutedEventArgs e) { rectangleFunction = MouseRectangleFunctions.ShowInLogMode; }

        /// <summary>
        /// The rectangle drawn with the mouse, by the chosen function: zooming zooms to it;
        /// filtering marks its time range as the filter region (export takes only that range);
        /// duration mode shows its time range counted from its start; log mode zooms to it with
        /// logarithmic Y axes
        /// </summary>
        private void chart_BeforeZooming(object sender, BeforeZoomingXYEventArgs e)
        {
            // a zoom to fit by the code itself
            if (rescalingMode == RescalingMode.InFunction) return;
            // the ranges before the first change are kept for the reset
            if (rectangleRangesX.Count == 0 && rectangleRangesY.Count == 0)
            {
                // The ranges of the first rectangle after a reset are kept, because the lists are
                // filled only while empty; cmRectFuncReset_Click clears them.
                rectangleRangesX.AddRange(e.XRanges);
                rectangleRangesY.AddRange(e.YRanges);
            }
            // Only the first X range is used.
            RangeChangeInfo rx = e.XRanges.Count > 0 ? e.XRanges[0] : null;
            ChartViewSettingsType vs = ldData.chartViewSettings;
            // The snapshot is taken only for duration and log modes, and only once until reset, so
            // later rectangles still go back to the state before the first one.
            if (axisXBeforeRectangleFunctions == null && rectangleFunction != MouseRectangleFunctions.Zooming && rectangleFunction != MouseRectangleFunctions.Filtering)
            {
                // A JSON round trip makes a separate copy, so later changes to vs.axisX do not
                // reach the snapshot.
                axisXBeforeRectangleFunctions = Newtonsoft.Json.JsonConvert.DeserializeObject<AxisSettingsType2>(Newtonsoft.Json.JsonConvert.SerializeObject(vs.axisX));
                logScalesBeforeRectangleFunctions = vs.axes.Select(x => x.logarithmicScale).ToList();
            }
            switch (rectangleFunction)
            {
                case MouseRectangleFunctions.Zooming:
                    // The zoom goes ahead (Cancel stays false); rescalingMode stays None until the
                    // reset sets it back to All.
                    zoomedFlag = true;
                    rescalingMode = RescalingMode.None;
                    break;
                case MouseRectangleFunctions.Filtering:
                    // The zoom is cancelled; only the rectangle's X range is kept as the filter
                    // region.
                    e.Cancel = true;
                    if (rx == null) return;
                    filterRegionMin = rx.NewMin;
                    filterRegionMax = rx.NewMax;
                    filterRegionIsReady = true;
                    ShowFilterRegion();
                    break;
                case MouseRectangleFunctions.ShowInDurationMode:
                    e.Cancel = true;
                    if (rx == null || xymode) return;
                    // the new zero is the rectangle's start; the X axis shows the rectangle's length
                    double start = GetXAxisOffset() + rx.NewMin;
                    vs.axisX.durationMode = true;
                    vs.axisX.startPoint = true;
                    vs.axisX.startPointOffset = start - vs.axisX.durationModeOffset;
                    // Autoscaling and show-last are turned off so the fixed range 0 to the
                    // rectangle's length stays in place.
                    vs.axisX.axisXAutoScaling = false;
                    vs.axisX.axisXShowLastEnable = false;
                    vs.axisX.scaleRangeMin = 0;
                    vs.axisX.scaleRangeMax = rx.NewMax - rx.NewMin;
                    // The chart is read again through the dispatcher, so the rebuild runs after
                    // this zoom handler has returned instead of inside it.
                    Dispatcher.BeginInvoke((Action)(() => RunChartView(ldData)));
                    break;
                case MouseRectangleFunctions.ShowInLogMode:
                    zoomedFlag = true;
                    rescalingMode = RescalingMode.None;
                    // Every Y axis becomes logarithmic and the zoom itself goes ahead; the chart
                    // is updated afterwards through the dispatcher.
                    foreach (AxisSettingsType a in vs.axes) a.logarithmicScale = true;
                    Dispatcher.BeginInvoke((Action)(() => UpdateChart(ldData, false)));
                    break;
            }
        }

        /// <summary>
        /// The filter region as a rectangle over the chart
        /// </summary>
        private void ShowFilterRegion()
        {
            // The overlay is hidden when no region is set or there is no chart.
            if (!filterRegionIsReady || chart == null)
            {
                rctFilterRegion.Visibility = Visibility.Collapsed;
                return;
            }
            AxisX ax = chart.ViewXY.XAxes[0];
            // Region X values are turned into pixels on the X axis, and the rectangle is moved by
            // the chart's own left margin.
            double left = ax.ValueToCoord(filterRegionMin, true), right = ax.ValueToCoord(filterRegionMax, true);
            rctFilterRegion.Margin = new Thickness(chart.Margin.Left + left, 0, 0, 0);
            // At least one pixel wide, so a region with min equal to max stays visible.
            rctFilterRegion.Width = Math.Max(1, right - left);
            rctFilterRegion.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Puts back what the rectangle functions changed: ranges, filter region, duration and
        /// log modes
        /// </summary>
        private void cmRectFuncReset_Click(object sender, RoutedEventArgs e)
        {
            if (chart == null) return;
            // The filter region is dropped and its overlay hidden first.
            filterRegionIsReady = false;
            ShowFilterRegion();
            ChartViewSettingsType vs = ldData.chartViewSettings;
            bool reload = false;
            if (axisXBeforeRectangleFunctions != null)
            {
                // A read-again is needed when duration mode or the zero changes, because then the
                // points' X values change.
                reload = vs.axisX.durationMode != axisXBeforeRectangleFunctions.durationMode || vs.axisX.startPointOffset != axisXBeforeRectangleFunctions.startPointOffset;
                // The snapshot takes the current durationModeOffset, so that value is not rolled
                // back.
                axisXBeforeRectangleFunctions.durationModeOffset = vs.axisX.durationModeOffset;
                // The snapshot object itself becomes the axis settings, which is why the field is
                // cleared just below.
                vs.axisX = axisXBeforeRectangleFunctions;
                // Both counts bound the loop in case the number of axes changed after the
                // snapshot.
                for (int i = 0; i < vs.axes.Count && i < logScalesBeforeRectangleFunctions.Count; i++) vs.axes[i].logarithmicScale = logScalesBeforeRectangleFunctions[i];
                axisXBeforeRectangleFunctions = null;
            }
            zoomedFlag = false;
            rectangleRangesX.Clear();
            rectangleRangesY.Clear();
            // Back to the default function, not necessarily Zooming.
            rectangleFunction = defaultRectangleFunction;
            rescalingMode = RescalingMode.All;
            if (reload) RunChartView(ldData);
            else UpdateChart(ldData, true);
        }

        #endregion

        #region replay, print, export, clipboard

        /// <summary>
        /// Replay of the job in the chart at a chosen speed, through dravevo's Replay panel; closing
        /// the panel shows the whole job again
        /// </summary>
        private void cmReplay_Click(object sender, RoutedEventArgs e)
        {
            // Only one replay panel at a time.
            if (replayWindow != null)
            {
                replayWindow.Activate();
                return;
            }
            // The panel is placed at the right-click point moved by the window's Top and Left.
            replayWindow = new Replay(rightClickMousePosition.Y + Top, rightClickMousePosition.X + Left) { Owner = this };
            replayWindow.buttonPressed += Replay_ButtonPressed;
            replayWindow.speedChanged += Replay_SpeedChanged;
            replayWindow.windowClosing += Replay_WindowClosing;
            // The chart is rebuilt in replay mode but stays paused until the Start button sets
            // replayStart.
            replayEnabled = true;
            replayStart = false;
            RunChartView(ldData);
            replayWindow.Show();
        }

        private void Replay_ButtonPressed(Replay.Buttons btn)
        {
            // Start and Pause only set the flag; Restart reads the chart again, and every other
            // button passes the flag to the running reader.
            if (btn == Replay.Buttons.Start) replayStart = true;
            else if (btn == Replay.Buttons.Pause) replayStart = false;
            // Restart keeps replayStart as it is.
            if (btn == Replay.Buttons.Restart) RunChartView(ldData);
            else if (chartDataReader != null) chartDataReader.replayRunning = replayStart;
        }

        private void Replay_SpeedChanged(int speed)
        {
            // The speed is kept in replaySpeed and also passed to the running reader.
            replaySpeed = speed;
            if (chartDataReader != null) chartDataReader.replaySpeed = speed;
        }

        private void Replay_WindowClosing()
        {
            // The state is reset so the replay item shows unchecked and another panel can be
            // opened.
            replayWindow = null;
            replayEnabled = false;
            replayStart = false;
            // the panel also closes with the window: then nothing is read again
            if (!windowIsClosing) RunChartView(ldData);
        }

        private void cmPrint_Click(object sender, RoutedEventArgs e)
        {
            // The print dialog opens modally with a picture of the current view taken by
            // TakePicture.
            new print.PrintDialog1(new Image() { Source = TakePicture() }, dictionary) { Owner = this }.ShowDialog();
        }

        /// <summary>
        /// The data of the channels as CSV through dravevo's export window: the data table's time
        /// range, the chart's filter region, or the whole job; the file and its format (the export
        /// options with their encoding) through dravevo's DMSSafeFileDialog
        /// </summary>
        private void cmExport_Click(object sender, RoutedEventArgs e)
        {
            // Cancelling the file dialog ends the export; the first channel's job name is passed
            // to the dialog.
            if (!new DMSSafeFileDialog(dictionary, mainData).ShowWindow(ldData.channelList[0].jobName, out string filepath, out DataExportOptionsType exportOptions)) return;
            ChannelViewType ch = ldData.channelList[0];
            // The job is taken from the current database and job indexes.
            JobType job = databaseList[currentDbIndex].jobList[currentJobIndex];
            // A stop time left at its default marks a job still running, so the range ends now.
            DateTime start = job.startJob, end = job.stopJob == default(DateTime) ? DateTime.Now : job.stopJob;
            // The range is chosen in order: both table time pickers set in the table view, then
            // the chart's filter region, then the whole job.
            if (dataViewerOption == Constants.DATATABLEVIEW && dtpStartTime.Value.HasValue && dtpStopTime.Value.HasValue)
            {
                start = dtpStartTime.Value.Value;
                end = dtpStopTime.Value.Value;
            }
            else if (filterRegionIsReady && chart != null)
            {
                // Region values get the axis offset added back before being turned into dates.
                start = chart.ViewXY.XAxes[0].AxisValueToDateTime(filterRegionMin + GetXAxisOffset());
                end = chart.ViewXY.XAxes[0].AxisValueToDateTime(filterRegionMax + GetXAxisOffset());
            }
            ExportDataFilterType filter = new ExportDataFilterType(true) { dateTimeEnabled = true, startDateTime = start, endDateTime = end };
            // The connection string is built for the first channel's server; all channels of
            // ldData are exported.
            ExportDataToCSV export = new ExportDataToCSV(dictionary, DB.GetConnectionString(ch.serverIp, mainData), mainData, job, ldData.channelList, exportOptions, filter, filepath, showModifiedData, true);
            export.Owner = this;
            export.ShowWindow();
        }

        private void cmCopyToClipboard_Click(object sender, RoutedEventArgs e)
        {
            // The same picture that is printed is put on the clipboard as an image.
            Clipboard.SetImage(TakePicture());
        }

        #endregion
    }
}
