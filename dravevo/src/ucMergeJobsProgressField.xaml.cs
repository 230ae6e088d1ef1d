/*
 * Status cell for a merge job that shows one view at a time: a text message, a progress bar with a
 * percentage, or a button. Each Show method makes its own view visible and hides the other two, so
 * the last call decides what appears. The caption comes from LabelContent.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace dravevo
    {
    /// <summary>
    /// Interaction logic for ucMergeJobsProgressField.xaml
    /// </summary>
    public partial class ucMergeJobsProgressField : UserControl
        {
        public ucMergeJobsProgressField()
            {
            InitializeComponent();
            // Making the control its own DataContext lets its XAML bind straight to LabelContent.
            this.DataContext = this;
            }

        static readonly DependencyProperty LabelContentProperty = DependencyProperty.Register("LabelContent", typeof(string), typeof(ucMergeJobsProgressField));
        public string LabelContent
            {
            get { return (string)GetValue(LabelContentProperty); }
            set { SetValue(LabelContentProperty, value); }
            }
        
        public void ShowText(string text, bool error = false)
            {
            tbText.Visibility = Visibility.Visible;
            tbText.Text = text;
            // Red marks an error message; otherwise the text is black.
            if (error) tbText.Foreground = Brushes.Red;
            else tbText.Foreground = Brushes.Black;

            gdProgress.Visibility = Visibility.Hidden;
            btnButton.Visibility = Visibility.Hidden;
            }

        public void ShowProgress(double progress, bool error = false)
            {
            tbText.Visibility = Visibility.Hidden;
            gdProgress.Visibility = Visibility.Visible;
            pbProgress.Value=progress;
            // Progress is treated as a fraction: 0.45678 becomes 45.678, which is rounded to 45.68
            // and shown as "45.68%".
            tbProgress.Text = Math.Round(progress * 100,2).ToString() + "%";

            btnButton.Visibility = Visibility.Hidden;
            }

        public void ShowButton(string content)
            {
            tbText.Visibility = Visibility.Hidden;
            gdProgress.Visibility = Visibility.Hidden;
            btnButton.Visibility = Visibility.Visible;
            btnButton.Content = content;
            }

        /// <summary>
        /// Lets callers reach the inner button, for example to attach a click handler.
        /// </summary>
        public Button button
            {
            get { return btnButton; }
            set { btnButton = value; } 
            }
        }
    }
