/*
 * A small playback-control window that centres itself on a given point, fills a speed list, and
 * turns clicks on three grid areas into events for its owner. Each grid dims to half opacity on
 * mouse down and returns to full on mouse up or leave. Mouse up raises buttonPressed and swaps
 * which of the Start and Pause areas is visible, so only one of them shows at a time. The chosen
 * speed goes out through speedChanged as a multiplier from speeds, and closing raises
 * windowClosing.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;

namespace dravevo
{
    /// <summary>
    /// Interaction logic for Replay.xaml
    /// </summary>
    public partial class Replay : Window
    {
        /// <summary>
        /// Playback multipliers listed in cbSpeed in this same order, so a combo box index is also
        /// an index into this array.
        /// </summary>
        public int[] speeds = { 10, 20, 30, 50, 100, 200, 300, 1000 };

        public enum Buttons
        {
            Restart = 0,
            Pause = 1,
            Start = 2,
        }

        public delegate void ButtonPressed(Buttons btn);
        public event ButtonPressed buttonPressed;

        public delegate void SpeedChanged(int speed);
        public event SpeedChanged speedChanged;

        public delegate void WindowClosing();
        public event WindowClosing windowClosing;

        /// <summary>
        /// The window is centred on the point (top, left) by subtracting half of the height and
        /// width loaded by InitializeComponent; for example, a 200-high window with top 500 gets
        /// Top 400.
        /// </summary>
        public Replay(Double top, Double left)
        {
            InitializeComponent();
            this.Top = top - (this.Height / 2);
            this.Left = left - (this.Width / 2);
        }
        private void ComboBox_Loaded(object sender, RoutedEventArgs e)
        {
            foreach (int s in speeds) cbSpeed.Items.Add(s.ToString() + "X");
            // Index 2 selects 30X, and setting it raises cbSpeed_SelectionChanged, so handlers
            // already attached receive an initial speed of 30.
            cbSpeed.SelectedIndex = 2;
        }

        private void gdRestart_MouseDown(object sender, MouseButtonEventArgs e)
        {
            gdRestart.Opacity = 0.5;
        }
        private void gdRestart_MouseUp(object sender, MouseButtonEventArgs e)
        {
            gdRestart.Opacity = 1;
            // Subscribers receive Pause before Restart, and afterwards the Start area is shown,
            // matching a paused state.
            buttonPressed.Invoke(Buttons.Pause);
            buttonPressed.Invoke(Buttons.Restart);
            gdStart.Visibility = Visibility.Visible;
            gdPause.Visibility = Visibility.Collapsed;
        }
        private void gdRestart_MouseLeave(object sender, MouseEventArgs e)
        {
            gdRestart.Opacity = 1;
        }
        private void gdPause_MouseDown(object sender, MouseButtonEventArgs e)
        {
            gdPause.Opacity = 0.5;
        }
        private void gdPause_MouseUp(object sender, MouseButtonEventArgs e)
        {
            gdPause.Opacity = 1;
            buttonPressed.Invoke(Buttons.Pause);
            gdStart.Visibility = Visibility.Visible;
            gdPause.Visibility = Visibility.Collapsed;
        }
        private void gdPause_MouseLeave(object sender, MouseEventArgs e)
        {
            gdPause.Opacity = 1;
        }
        private void gdStart_MouseDown(object sender, MouseButtonEventArgs e)
        {
            gdStart.Opacity = 0.5;
        }
        private void gdStart_MouseUp(object sender, MouseButtonEventArgs e)
        {
            gdStart.Opacity = 1;
            buttonPressed.Invoke(Buttons.Start);
            gdStart.Visibility = Visibility.Collapsed;
            gdPause.Visibility = Visibility.Visible;
        }
        private void gdStart_MouseLeave(object sender, MouseEventArgs e)
        {
            gdStart.Opacity = 1;
        }

        private void cbSpeed_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // SelectedIndex maps straight into speeds because ComboBox_Loaded added the items in
            // array order.
            speedChanged.Invoke(speeds[cbSpeed.SelectedIndex]);
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            windowClosing.Invoke();
        }
    }
}
