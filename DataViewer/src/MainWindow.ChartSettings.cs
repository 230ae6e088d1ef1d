/*
 * Applies one settings object to the window and its LightningChart chart: the window title and
 * title label, colour theme, X-axis value type and label format, every Y axis, every point-line
 * series, grid strips and backgrounds. Most of the chart changes sit between BeginUpdate and
 * EndUpdate so the chart takes them as one batch. When asked, the axes are also refitted to the
 * data inside that batch. The legend, alarm lines and horizontal lines are refreshed only after
 * EndUpdate, and SaveSettings runs last.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Data.SqlClient;
using System.Drawing;
using System.Drawing.Printing;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using Xceed.Wpf.Toolkit;
using DataViewer;
using dravevo;
using LightningChartLib.WPF.Charting;
using LightningChartLib.WPF.Charting.Annotations;
using LightningChartLib.WPF.Charting.Axes;
using LightningChartLib.WPF.Charting.Borders;
using LightningChartLib.WPF.Charting.Cursors;
using LightningChartLib.WPF.Charting.Interactive;
using LightningChartLib.WPF.Charting.SeriesXY;
using LightningChartLib.WPF.Charting.Titles;
using LightningChartLib.WPF.Charting.Views.ViewXY;
using LightningChartLib.WPF.Charting.Markers;

namespace DataViewer
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Preconditions: channelList needs at least one entry, colorTheme must index the MyGlobals
        /// colour arrays, axes needs an entry per Y axis (and entry 0 in XY mode), and series needs
        /// an entry per point-line series. rescaleAxes adds a zoom-to-fit and RescaleAxes pass
        /// before EndUpdate.
        /// </summary>
        public void UpdateChart(LDData allSettings, bool rescaleAxes)
        {
            // A title passed in as an argument takes the place of the settings title, and either
            // way the first channel's job name is appended.
            if (String.IsNullOrEmpty(titleFromArguments))
                this.Title = allSettings.WindowTitle + " - " + allSettings.channelList[0].jobName;
            else
                this.Title = titleFromArguments + " - " + allSettings.channelList[0].jobName;
            List <ChannelViewType> channels = allSettings.channelList;
            ChartViewSettingsType viewsettings = allSettings.chartViewSettings;
            lblTitle.Content = allSettings.WindowTitle;
            // The label is sized to 1.4 times the font size and cut to an int, so a font size of
            // 20 gives a height of 28.
            lblTitle.Height = (int)(allSettings.titleFontSize * 1.4);
            lblTitle.Foreground = new SolidColorBrush(allSettings.titleColor);
            lblTitle.FontSize = allSettings.titleFontSize;
            // Hidden keeps the label's space in the layout, so the chart below it does not move up
            // when the title is turned off.
            if (allSettings.showTitle)
                lblTitle.Visibility = System.Windows.Visibility.Visible;            
            else
                lblTitle.Visibility = System.Windows.Visibility.Hidden;  
            // Every chart change from here to EndUpdate is batched, and RescaleAxes is also called
            // inside the batch.
            chart.BeginUpdate();
            // With the X-axis name shown, the bottom margin goes to -3 so the axis title sits
            // closer to the window edge. The canvas then copies the same margin so it lines up
            // with the chart.
            if (viewsettings.showAxisXName)
                chart.Margin = new Thickness(5, 5, 5, -3);
            else chart.Margin = new Thickness(5, 5, 5, 5);
            canvas.Margin = chart.Margin;
            chart.ViewXY.LegendBoxes[0].SeriesTitleColor = viewsettings.legendLabelsColor;
            
            // colorTheme indexes the MyGlobals colour arrays, so it must be in range for
            // defaultGraphBorderColor, defaultZoomRectColor and defaultGridsColor.
            chart.ViewXY.Border.Color = MyGlobals.defaultGraphBorderColor[allSettings.colorTheme];
            // Theme 0 maps to White and 2 to Dark, and any other value, including 1 and 3, falls
            // to LightPurple. Themes 1 and 3 then get their own graph backgrounds further down.
            switch(allSettings.colorTheme)
            {
                case 0:
                    chart.ColorTheme = ColorTheme.White;
                    break;
                case 2:
                    chart.ColorTheme = ColorTheme.Dark;
                    break;
                default:
                    chart.ColorTheme = ColorTheme.LightPurple;
                    break;
            }
            // Only theme 3 draws a one-pixel border around the chart view.
            if (allSettings.colorTheme == 3)
                bdChartView.BorderThickness = new System.Windows.Thickness(1);
            else
                bdChartView.BorderThickness = new System.Windows.Thickness(0);

            // Title...
            chart.Title.Color = System.Windows.Media.Color.FromArgb(1,1,2,3);
            chart.Title.Color = allSettings.titleColor;
            chart.Title.Font.Size = allSettings.titleFontSize;
            chart.Title.Visible = allSettings.showTitle;
            chart.Title.Visible = false; // we use our title instead of this one
            if (chart.Title.AllowDragging)
                chart.Title.Highlight = Highlight.Simple;
            else chart.Title.Highlight = Highlight.None;
           

            // The hidden chart title still gets the window title that was built at the top of this
            // method.
            chart.Title.Text = this.Title;
            // In XY mode the X axis shows plain numbers and none of the time formats apply. Only
            // the other branch sets the zoom-rectangle colour from the theme.
            if(xymode)
            {
                chart.ViewXY.XAxes[0].ValueType = AxisValueType.Number;
            }
            else
            {
                chart.ViewXY.ZoomPanOptions.ZoomRectLine.Color = MyGlobals.defaultZoomRectColor[allSettings.colorTheme];
                // axisXFormat 0 is short time, 1 is long time, 2 is date and time, and any higher
                // value is a plain integer. Duration mode uses fixed patterns, and otherwise the
                // first matching pattern of the current culture is used.
                if(viewsettings.axisXFormat==0)
                {
                    chart.ViewXY.XAxes[0].ValueType = AxisValueType.DateTime_Time;
                    if (viewsettings.axisX.durationMode)
                        chart.ViewXY.XAxes[0].LabelsTimeFormat = "HH:mm";
                    else chart.ViewXY.XAxes[0].LabelsTimeFormat = DateTimeFormatInfo.CurrentInfo.GetAllDateTimePatterns('t')[0];
                }
                else if(viewsettings.axisXFormat == 1)
                {
                    chart.ViewXY.XAxes[0].ValueType = AxisValueType.DateTime_Time;
                    if (viewsettings.axisX.durationMode)
                        chart.ViewXY.XAxes[0].LabelsTimeFormat = "HH:mm:ss";
                    else chart.ViewXY.XAxes[0].LabelsTimeFormat = DateTimeFormatInfo.CurrentInfo.GetAllDateTimePatterns('T')[0];
                }
                else if(viewsettings.axisXFormat == 2)
                {
                    chart.ViewXY.XAxes[0].ValueType = AxisValueType.DateTime_Time;
                    if (viewsettings.axisX.durationMode)
                        chart.ViewXY.XAxes[0].LabelsTimeFormat = "dd, HH:mm:ss";
                    else
                    {
                        // Every space in the culture's general pattern becomes a line break, so
                        // each label is stacked over several lines. For example, "M/d/yyyy h:mm:ss
                        // tt" would show as three lines: date, time and AM/PM.
                        chart.ViewXY.XAxes[0].LabelsTimeFormat = DateTimeFormatInfo.CurrentInfo.GetAllDateTimePatterns('G')[0];
                        if (chart.ViewXY.XAxes[0].LabelsTimeFormat.Contains(" "))
                            chart.ViewXY.XAxes[0].LabelsTimeFormat = chart.ViewXY.XAxes[0].LabelsTimeFormat.Replace(" ", Environment.NewLine);
                    }
                }
                else
                {
                    // The "0" format shows integers with no decimals, and the X-axis title is left
                    // empty for this case further down.
                    chart.ViewXY.XAxes[0].ValueType = AxisValueType.Number;
                    chart.ViewXY.XAxes[0].LabelsNumberFormat = "0";
                }
            }
            chart.ViewXY.XAxes[0].Title.Font.Size = viewsettings.axisXTitleFontSize;
            chart.ViewXY.XAxes[0].Title.Color = System.Windows.Media.Color.FromArgb(1, 1, 2, 3);
            chart.ViewXY.XAxes[0].Title.Color = viewsettings.axisXTitleColor;
            chart.ViewXY.XAxes[0].LabelsFont = new WpfFont("Arial", viewsettings.axisXLabelsFontSize);
            chart.ViewXY.XAxes[0].AxisColor = viewsettings.axisXLabelsColor;

            chart.ViewXY.XAxes[0].LabelsColor = viewsettings.axisXLabelsColor;
            chart.ViewXY.XAxes[0].MajorDivTickStyle.Color = System.Windows.Media.Color.FromArgb(1, 1, 2, 3);
            chart.ViewXY.XAxes[0].MajorDivTickStyle.Color = viewsettings.axisXLabelsColor;
            chart.ViewXY.XAxes[0].MinorDivTickStyle.Color = System.Windows.Media.Color.FromArgb(1, 1, 2, 3);
            chart.ViewXY.XAxes[0].MinorDivTickStyle.Color = viewsettings.axisXLabelsColor;
            chart.ViewXY.XAxes[0].MajorGrid.Color = System.Windows.Media.Color.FromArgb(1, 1, 2, 3);
            chart.ViewXY.XAxes[0].MajorGrid.Color = MyGlobals.defaultGridsColor[allSettings.colorTheme];
            chart.ViewXY.XAxes[0].MinorGrid.Color = System.Windows.Media.Color.FromArgb(1, 1, 2, 3);
            chart.ViewXY.XAxes[0].MinorGrid.Color = MyGlobals.defaultGridsColor[allSettings.colorTheme];
            chart.ViewXY.XAxes[0].MajorGrid.Visible = viewsettings.showXGrid;
            chart.ViewXY.XAxes[0].MinorGrid.Visible = false;
            // In XY mode the X axis takes its title from the first entry of axes, in brackets.
            // Otherwise the title is a translated word that matches the time format.
            if(xymode)
            {                
                chart.ViewXY.XAxes[0].Title.Text = "[ " + viewsettings.axes[0].name + " ]";
            }
            else
            {
                if (viewsettings.axisXFormat>2)
                    chart.ViewXY.XAxes[0].Title.Text = "";
                else if (viewsettings.axisXFormat == 2)
                    chart.ViewXY.XAxes[0].Title.Text = dictionary.Translate("dateAndTime");
                else
                    chart.ViewXY.XAxes[0].Title.Text = dictionary.Translate("time");
            }

            chart.ViewXY.XAxes[0].Title.Visible = viewsettings.showAxisXName;

            chart.ViewXY.AxisLayout.YAxisAutoPlacement = YAxisAutoPlacement.Off;
            chart.ViewXY.AxisLayout.YAxisTitleAutoPlacement = true;

            // The scale type and scroll mode change only when the scale type actually differs, so
            // repeat calls leave a scale already in place alone. A logarithmic X axis (base 10)
            // turns scrolling off and is never used in XY mode.
            if(viewsettings.axisX.logarithmicScale && !xymode) 
            {
                if (chart.ViewXY.XAxes[0].ScaleType!=ScaleType.Logarithmic)
                {
                    chart.ViewXY.XAxes[0].ScrollMode = XAxisScrollMode.None;
                    chart.ViewXY.XAxes[0].ScaleType = ScaleType.Logarithmic;
                    chart.ViewXY.XAxes[0].LogBase = 10;
                    chart.ViewXY.XAxes[0].LogZeroClamp = EVENTS_ANN_START_POS;
                }
            }
            else
            {
                if(chart.ViewXY.XAxes[0].ScaleType!=ScaleType.Linear)
                {
                    chart.ViewXY.XAxes[0].ScaleType = ScaleType.Linear;
                    chart.ViewXY.XAxes[0].ScrollMode = XAxisScrollMode.Stepping;
                }
            }
            // Each Y axis is styled, and then it is either hidden or shown depending on whether
            // any visible series is drawn on it.
            for (int ix = 0; ix < chart.ViewXY.YAxes.Count;ix++)
            {
                AxisY axis = chart.ViewXY.YAxes[ix];
                
                axis.LabelsFont.Size = viewsettings.axesYLabelsFontSize;
                
                // check if any channel is visible in this axisY...
                bool visibleYAxis = false;
                // The scan stops at the first visible series assigned to this axis, and an axis
                // with no visible series gets hidden.
                for (int i = 0; i < chart.ViewXY.PointLineSeries.Count; i++)
                    if (chart.ViewXY.YAxes[chart.ViewXY.PointLineSeries[i].AssignYAxisIndex] == axis)
                        if (chart.ViewXY.PointLineSeries[i].Visible == true)
                        {
                            visibleYAxis = true;
                            break;
                        }

                // In XY mode, axis 0 stays hidden unless some series other than series 0 is
                // assigned to it. For example, series 0 and 1 both on axis 0 leave it visible,
                // while a single series keeps it hidden.
                bool hideFirstAxis = xymode && ix == 0;
                if (xymode && ix == 0 && chart.ViewXY.PointLineSeries.Count > 1)
                {
                    for (int i = 1; i < chart.ViewXY.PointLineSeries.Count; i++)
                        if (chart.ViewXY.PointLineSeries[i].AssignYAxisIndex == 0)
                            hideFirstAxis = false;
                }

                // The axis name is stored in Tag as well as in the bracketed title.
                axis.Tag = viewsettings.axes[ix].name;

                axis.Title.Font.Size = viewsettings.axesYTitleFontSize;
                axis.LabelsFont = new WpfFont("Arial", viewsettings.axesYLabelsFontSize);
                axis.Title.Text = "[ " + viewsettings.axes[ix].name + " ]";
                axis.Title.VerticalAlign = YAxisTitleAlignmentVertical.Centered;
                axis.Title.Angle = 90.0;

              	// A logarithmic Y axis also turns its minor grid on. The visibility branch below
              	// then sets MinorGrid.Visible to false in both cases, so it never stays on.
              	if (viewsettings.axes[ix].logarithmicScale)
	        	{
                    axis.ScaleType = ScaleType.Logarithmic;
					axis.LogZeroClamp=EVENTS_ANN_START_POS;
                    axis.MinorGrid.Visible = true;
                }
				else
				{
                    axis.ScaleType = ScaleType.Linear;
                }
                
                // A hidden axis keeps its place in the axis list but draws nothing: labels, title,
                // ticks and grids are removed, its colour is transparent, and its offset and title
                // distance are zero. Scrolling and scaling are turned off on it.
                if (!visibleYAxis || hideFirstAxis)
                {                    
                    axis.LabelsVisible = false;
                    axis.Title.Visible = false;
                    axis.AxisColor = System.Windows.Media.Color.FromArgb(1, 1, 2, 3);
                    axis.AxisColor = System.Windows.Media.Colors.Transparent;
                    axis.MajorGrid.Visible = false;
                    axis.MinorGrid.Visible = false;
                    axis.MajorDivTickStyle.LineLength = 0;
                    axis.MinorDivTickStyle.LineLength = 0;
                    axis.AllowUserInteraction = true;
                    axis.AllowScaling = false;
                    axis.AllowScrolling = false;
                    axis.PositionOffset = 0;
                    axis.Title.DistanceToAxis = 0;
                }
                else
                {
                    // A shown axis uses fixed divisions, 10 major and 10 minor, instead of
                    // automatic spacing. Its major grid follows showYGrid and its minor grid stays
                    // off.
                    axis.LabelsVisible = true;
                    axis.Title.Visible = true;
                    axis.Title.Color = System.Windows.Media.Color.FromArgb(1, 1, 2, 3);
                    axis.Title.Color = viewsettings.axesYTitleColor;
                    axis.Title.Border.Width = 2;
                    axis.Title.Border.Color1 = System.Windows.Media.Colors.Red;
                    axis.Title.Border.Color2 = System.Windows.Media.Colors.Blue;
                    axis.LabelsColor = System.Windows.Media.Color.FromArgb(1, 1, 2, 3);
                    axis.LabelsColor = viewsettings.axesYLabelsColor;
                    axis.AxisColor = System.Windows.Media.Color.FromArgb(1, 1, 2, 3);
                    axis.AxisColor = viewsettings.axesYLabelsColor;
                    axis.MinorDivTickStyle.Color = System.Windows.Media.Color.FromArgb(1, 1, 2, 3);
                    axis.MinorDivTickStyle.Color = viewsettings.axesYLabelsColor;
                    axis.MajorDivTickStyle.Color = System.Windows.Media.Color.FromArgb(1, 1, 2, 3);
                    axis.MajorDivTickStyle.Color = viewsettings.axesYLabelsColor;
                    axis.AutoDivSpacing = false;
                    axis.MajorDivCount = 10;
                    axis.MajorGrid.Color = System.Windows.Media.Color.FromArgb(1, 1, 2, 3);
                    axis.MajorGrid.Color = MyGlobals.defaultGridsColor[allSettings.colorTheme];
                    axis.MinorGrid.Color = System.Windows.Media.Color.FromArgb(1, 1, 2, 3);
                    axis.MinorGrid.Color = MyGlobals.defaultGridsColor[allSettings.colorTheme];
                    axis.MinorDivCount = 10;
                    axis.MajorGrid.Visible = viewsettings.showYGrid;
                    axis.MinorGrid.Visible = false;
                    axis.MajorDivTickStyle.LineLength = 8;
                    axis.MinorDivTickStyle.LineLength = 6;
                    axis.AllowUserInteraction = true;
                    axis.AllowScaling = false;
                    axis.AllowScrolling = true;
                    axis.ZoomingEnabled = true; 
                }
            }
            // axes style...

            if (viewsettings.axesStyle==0)
                chart.ViewXY.AxisLayout.YAxesLayout = YAxesLayout.Segmented;
            else chart.ViewXY.AxisLayout.YAxesLayout = YAxesLayout.Stacked;

            // Mode 3 is RightThenLeft, 2 is LeftThenRight, 1 is AllRight, and any other value is
            // AllLeft. This replaces the Off value set before the Y-axis loop.
            if (viewsettings.axesAutoPlacementMode == 3)
                chart.ViewXY.AxisLayout.YAxisAutoPlacement = YAxisAutoPlacement.RightThenLeft;
            else if (viewsettings.axesAutoPlacementMode == 2)
                chart.ViewXY.AxisLayout.YAxisAutoPlacement = YAxisAutoPlacement.LeftThenRight;
            else if (viewsettings.axesAutoPlacementMode == 1)
                chart.ViewXY.AxisLayout.YAxisAutoPlacement = YAxisAutoPlacement.AllRight;
            else chart.ViewXY.AxisLayout.YAxisAutoPlacement = YAxisAutoPlacement.AllLeft;

            chart.ViewXY.AxisLayout.AutoAdjustMargins = true; // AutoCalculate when needed (YAxis labels and title are too wide)


            // series
            for(int ix=0;ix<chart.ViewXY.PointLineSeries.Count;ix++)
            {                              
                // Settings are read by series position, so series[ix] must line up with
                // PointLineSeries[ix]. The point markers use the line colour in all three colour
                // slots.
                chart.ViewXY.PointLineSeries[ix].LineStyle.Color = viewsettings.series[ix].lineColor;
                chart.ViewXY.PointLineSeries[ix].PointStyle.Color1 = viewsettings.series[ix].lineColor;
                chart.ViewXY.PointLineSeries[ix].PointStyle.Color2 = viewsettings.series[ix].lineColor;
                chart.ViewXY.PointLineSeries[ix].PointStyle.Color3 = viewsettings.series[ix].lineColor;
                chart.ViewXY.PointLineSeries[ix].LineStyle.Width = viewsettings.series[ix].lineThickness;
                // Points are two pixels larger than the line width, so a thickness of 2 gives 4 by
                // 4 markers.
                chart.ViewXY.PointLineSeries[ix].PointStyle.Width = viewsettings.series[ix].lineThickness+2;
                chart.ViewXY.PointLineSeries[ix].PointStyle.Height = viewsettings.series[ix].lineThickness + 2;

                // Only XY mode with plot style 1 draws points without lines, as a scatter plot.
                // Every other case draws lines without points.
                if (xymode && viewsettings.ChartPlotStyle==1)
                {
                    chart.ViewXY.PointLineSeries[ix].LineVisible = false;
                    chart.ViewXY.PointLineSeries[ix].PointsVisible = true;
                }
                else
                {
                    chart.ViewXY.PointLineSeries[ix].LineVisible = true;
                    chart.ViewXY.PointLineSeries[ix].PointsVisible = false;
				}
            }

            if (viewsettings.showGridStrips)
                chart.ViewXY.AxisLayout.AxisGridStrips = XYAxisGridStrips.Both;
            else chart.ViewXY.AxisLayout.AxisGridStrips = XYAxisGridStrips.None;

            chart.ViewXY.Border.Color = MyGlobals.defaultGraphBorderColor[allSettings.colorTheme];

            
            // Theme 1 fills the graph with a white to grey gradient, and theme 3 uses solid white.
            if (allSettings.colorTheme == 1)
            {
                chart.ViewXY.GraphBackground.Color = System.Windows.Media.Color.FromArgb(1, 1, 2, 3);
                chart.ViewXY.GraphBackground.Color = System.Windows.Media.Colors.White;
                chart.ViewXY.GraphBackground.GradientColor = System.Windows.Media.Color.FromArgb(1, 1, 2, 3);
                chart.ViewXY.GraphBackground.GradientColor = System.Windows.Media.Color.FromArgb(255, 152, 152, 152);
            }
            if (allSettings.colorTheme == 3)
            {
                chart.ViewXY.GraphBackground.Color = System.Windows.Media.Color.FromArgb(1, 1, 2, 3);
                chart.ViewXY.GraphBackground.Color = System.Windows.Media.Colors.White;
                chart.ViewXY.GraphBackground.GradientColor = System.Windows.Media.Color.FromArgb(1, 1, 2, 3);
                chart.ViewXY.GraphBackground.GradientColor = System.Windows.Media.Colors.White;
            }


            // The chart's own legend box stays hidden, and UpdateLegend is called after EndUpdate.
            chart.ViewXY.LegendBoxes[0].Visible = false;

            // Both chart backgrounds are set to fully transparent solid colour before
            // SetBackgroundStyle runs, so that call must stay after these lines.
            chart.Background = new SolidColorBrush(System.Windows.Media.Color.FromArgb(1, 1, 2, 3));
            chart.Background = new SolidColorBrush(System.Windows.Media.Color.FromArgb(0, 0, 0, 0));
            chart.ChartBackground.Color = System.Windows.Media.Color.FromArgb(1, 1, 2, 3);
            chart.ChartBackground.Color = System.Windows.Media.Color.FromArgb(0, 0, 0, 0);
            chart.ChartBackground.GradientFill = GradientFill.Solid;

            SetBackgroundStyle();
            UpdateAnnotationAndCursorColors(chart, allSettings);

            // rescalingMode is InFunction for the duration of ZoomToFit, then goes back to All
            // before RescaleAxes(false) runs. All of this happens before EndUpdate.
            if (rescaleAxes)
            {
                rescalingMode = RescalingMode.InFunction;
                chart.ViewXY.ZoomToFit();
                rescalingMode = RescalingMode.All;
                RescaleAxes(false);
            }

            // The batch ends here, and the calls below work on the updated chart.
            chart.EndUpdate();

            UpdateLegend(allSettings, chart);
            AddOrRefreshAlarmsLines();
            AddRefreshOrRemoveHorizontalLines();
            // The settings just applied are saved at the end of every update.
            SaveSettings();
        }   // end of update chart
    }
}
