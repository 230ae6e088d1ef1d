using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using dravevo;
using DataViewer.AlarmFunctions;
using DataViewer.DataFunctions;
using LightningChartLib.WPF.Charting;

namespace DataViewer
{
    /// <summary>
    /// The digital view: latest values in the value boxes, alarms, and moving a box with the mouse
    /// to change the channel order
    /// </summary>
    public partial class MainWindow : System.Windows.Window
    {
        // newest value of each channel (channel order; NaN: none yet) and its time
        private List<float> latestValues = null;
        private DateTime latestDateTime;
        private volatile bool alarmSoundOn = false;
        // the view shows its data (a quick job report waits for it)
        internal volatile bool viewIsReady = false;
        private DigitalViewDataReader digitalViewDataReader = null;
        // the value box being moved and where in it the mouse took it
        private ucValueBox draggedValueBox = null;
        private Point draggedValueBoxOffset;

        /// <summary>
        /// New values from a data reader, in channel order; a NaN keeps the value shown before
        /// </summary>
        internal void NewValues(List<float> values, DateTime dateTime)
        {
            if (latestValues == null || latestValues.Count != values.Count) latestValues = values;
            else for (int i = 0; i < values.Count; i++) if (!float.IsNaN(values[i])) latestValues[i] = values[i];
            if (dateTime != default(DateTime)) latestDateTime = dateTime;
            digitalViewIsChanged = true;
            if (dataViewerOption != Constants.CHARTVIEW) viewIsReady = true;
        }

        /// <summary>
        /// Shows the latest values in the value boxes, frames the boxes of channels out of their
        /// alarm range and sounds the alarm when one of them has its sound on
        /// </summary>
        private void UpdateDigitalView(LDData _ldData)
        {
            if (_ldData == null || _ldData.channelList == null) return;
            // the title above the digital view (the chart view's is set by UpdateChart)
            if (dataViewerOption == Constants.DIGITALVIEW)
            {
                lblTitle.Content = _ldData.WindowTitle;
                lblTitle.FontSize = _ldData.titleFontSize > 0 ? _ldData.titleFontSize : MyGlobals.defaultTitleFontSize;
                lblTitle.Foreground = new SolidColorBrush(_ldData.titleColor);
                lblTitle.Visibility = _ldData.showTitle ? Visibility.Visible : Visibility.Collapsed;
            }
            bool sound = false;
            if (latestDateTime != default(DateTime)) lblCurrentDataTime.Content = latestDateTime.ToString("G");
            foreach (WrapPanel wp in spDigitalView.Children.OfType<WrapPanel>())
            {
                foreach (ucValueBox vb in wp.Children.OfType<ucValueBox>())
                {
                    int i = _ldData.channelList.FindIndex(x => x.unitConnection + x.channelName == (string)vb.Tag);
                    if (i == -1) continue;
                    double value = latestValues != null && i < latestValues.Count ? latestValues[i] : double.NaN;
                    bool alarm = false;
                    AlarmSettingsType a = _ldData.alarms == null ? null : _ldData.alarms.Find(x => x.tag == (string)vb.Tag);
                    if (a != null && !double.IsNaN(value))
                    {
                        bool min = a.minAlarmEnabled && value < a.valueMin;
                        bool max = a.maxAlarmEnabled && value > a.valueMax;
                        alarm = min || max;
                        if ((min && a.minSoundEnabled) || (max && a.maxSoundEnabled)) sound = true;
                    }
                    vb.SetValue(value, alarm);
                }
            }
            alarmSoundOn = sound;
        }

        /// <summary>
        /// Starts the thread that reads the newest values of the channels
        /// </summary>
        private void DigitalViewGetData(List<ChannelViewType> channels)
        {
            if (digitalViewDataReader != null) digitalViewDataReader.Stop();
            digitalViewDataReader = new DigitalViewDataReader(this, channels);
            digitalViewGetDataThread = new Thread(digitalViewDataReader.Run) { IsBackground = true };
            digitalViewGetDataThread.Start();
        }

        /// <summary>
        /// Starts the thread that sounds the alarms (the sound file of the settings)
        /// </summary>
        private void AlarmSound()
        {
            alarmsThread = new Thread(new AlarmSoundPlayer(() => alarmSoundOn, () => ldData == null ? null : ldData.alarmSound).Run) { IsBackground = true };
            alarmsThread.Start();
        }

        private void vb_MouseEnter(object sender, MouseEventArgs e)
        {
            if (dataViewerOption != Constants.CHARTVIEW || chart == null || ldData.channelList == null) return;
            int i = ldData.channelList.FindIndex(x => x.unitConnection + x.channelName == (string)(sender as ucValueBox).Tag);
            if (i != -1 && i < chart.ViewXY.PointLineSeries.Count) chart.ViewXY.PointLineSeries[i].Highlight = Highlight.Simple;
        }

        /// <summary>
        /// Takes the value box: its picture follows the mouse until it is dropped on another box of
        /// the same unit
        /// </summary>
        private void vb_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (limitedAccess) return;
            ucValueBox vb = sender as ucValueBox;
            RenderTargetBitmap bitmap = new RenderTargetBitmap(Math.Max(1, (int)vb.ActualWidth), Math.Max(1, (int)vb.ActualHeight), 96, 96, PixelFormats.Pbgra32);
            bitmap.Render(vb);
            imageValueBox.Source = bitmap;
            imageValueBox.Width = vb.ActualWidth;
            imageValueBox.Height = vb.ActualHeight;
            draggedValueBox = vb;
            draggedValueBoxOffset = e.GetPosition(vb);
            MoveValueBoxImage(e);
            imageValueBox.Visibility = Visibility.Visible;
            vb.Opacity = 0.5;
            e.Handled = true;
        }

        private void MoveValueBoxImage(MouseEventArgs e)
        {
            Point p = e.GetPosition(gdDigitalContent);
            imageValueBox.Margin = new Thickness(p.X - draggedValueBoxOffset.X, p.Y - draggedValueBoxOffset.Y, 0, 0);
        }

        private void svDigitalView_MouseMove(object sender, MouseEventArgs e)
        {
            if (draggedValueBox == null) return;
            if (e.LeftButton != MouseButtonState.Pressed) EndValueBoxDragging();
            else MoveValueBoxImage(e);
        }

        private void svDigitalView_MouseLeave(object sender, MouseEventArgs e)
        {
            EndValueBoxDragging();
        }

        /// <summary>
        /// Drops the value box: its channel takes the place of the channel of the box under the
        /// mouse (in the same unit, where the channels stay together) and the view is built again
        /// </summary>
        private void svDigitalView_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (draggedValueBox == null) return;
            ucValueBox source = draggedValueBox;
            EndValueBoxDragging();
            ucValueBox target = null;
            HitTestResult hit = VisualTreeHelper.HitTest(spDigitalView, e.GetPosition(spDigitalView));
            for (DependencyObject d = hit == null ? null : hit.VisualHit; d != null && target == null; d = VisualTreeHelper.GetParent(d)) target = d as ucValueBox;
            if (target == null || target == source) return;
            List<ChannelViewType> channels = ldData.channelList;
            int from = channels.FindIndex(x => x.unitConnection + x.channelName == (string)source.Tag);
            int to = channels.FindIndex(x => x.unitConnection + x.channelName == (string)target.Tag);
            if (from == -1 || to == -1 || channels[from].identifier != channels[to].identifier || channels[from].unitConnection != channels[to].unitConnection) return;
            ChannelViewType moved = channels[from];
            channels.RemoveAt(from);
            channels.Insert(to, moved);
            // the chart's series follow the channel order
            if (dataViewerOption == Constants.CHARTVIEW) RunChartView(ldData);
            latestValues = null;
            RunDigitalView(ldData);
        }

        private void EndValueBoxDragging()
        {
            if (draggedValueBox != null) draggedValueBox.Opacity = 1;
            draggedValueBox = null;
            imageValueBox.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Alarm limits and sounds of the channels
        /// </summary>
        private void cmAlarms_Click(object sender, RoutedEventArgs e)
        {
            if (ldData == null || ldData.alarms == null) return;
            if (ListEditor.ShowWindow(this, dictionary, dictionary.Translate("Alarms"), ldData.alarms, false, "tag"))
            {
                SaveSettings();
                digitalViewIsChanged = true;
                if (chart != null) AddOrRefreshAlarmsLines();
            }
        }
    }
}
