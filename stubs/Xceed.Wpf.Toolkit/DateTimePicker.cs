// Stand-in for the Extended WPF Toolkit (Xceed.Wpf.Toolkit, not served here): a small working
// DateTimePicker with the members the DMS code uses (Value, Format, FormatString, IsReadOnly,
// ValueChanged), in an assembly that maps the toolkit's XAML namespace.
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Markup;
using Calendar = System.Windows.Controls.Calendar;

[assembly: XmlnsDefinition("http://schemas.xceed.com/wpf/xaml/toolkit", "Xceed.Wpf.Toolkit")]

namespace Xceed.Wpf.Toolkit
{
    public enum DateTimeFormat { FullDateTime, Custom }

    /// <summary>
    /// A text box showing Value in Format/FormatString and a button that opens a calendar. Typed
    /// text is taken when the box loses focus or Enter is pressed; a picked day keeps the time of day.
    /// </summary>
    public class DateTimePicker : ContentControl
    {
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register("Value", typeof(DateTime?), typeof(DateTimePicker),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnValueChanged));

        public static readonly RoutedEvent ValueChangedEvent = EventManager.RegisterRoutedEvent("ValueChanged", RoutingStrategy.Bubble,
            typeof(RoutedPropertyChangedEventHandler<object>), typeof(DateTimePicker));

        private readonly TextBox textBox = new TextBox { VerticalContentAlignment = VerticalAlignment.Center };
        private readonly ToggleButton button = new ToggleButton { Content = "▼", Width = 20 };
        private readonly Calendar calendar = new Calendar();
        private DateTimeFormat format = DateTimeFormat.FullDateTime;
        private string formatString = null;

        public DateTimePicker()
        {
            Popup popup = new Popup { Child = calendar, PlacementTarget = textBox, StaysOpen = false };
            popup.SetBinding(Popup.IsOpenProperty, new System.Windows.Data.Binding("IsChecked") { Source = button, Mode = System.Windows.Data.BindingMode.TwoWay });
            DockPanel.SetDock(button, Dock.Right);
            DockPanel panel = new DockPanel();
            panel.Children.Add(button);
            panel.Children.Add(popup);
            panel.Children.Add(textBox);
            Content = panel;

            textBox.LostFocus += (s, e) => ParseText();
            textBox.KeyDown += (s, e) => { if (e.Key == Key.Enter) ParseText(); };
            calendar.SelectedDatesChanged += (s, e) =>
            {
                if (calendar.SelectedDate.HasValue)
                {
                    TimeSpan time = Value.HasValue ? Value.Value.TimeOfDay : TimeSpan.Zero;
                    Value = calendar.SelectedDate.Value.Date + time;
                }
                button.IsChecked = false;
            };
        }

        public DateTime? Value
        {
            get { return (DateTime?)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        public DateTimeFormat Format
        {
            get { return format; }
            set { format = value; ShowValue(); }
        }

        public string FormatString
        {
            get { return formatString; }
            set { formatString = value; ShowValue(); }
        }

        public bool IsReadOnly
        {
            get { return textBox.IsReadOnly; }
            set { textBox.IsReadOnly = value; button.IsEnabled = !value; }
        }

        public event RoutedPropertyChangedEventHandler<object> ValueChanged
        {
            add { AddHandler(ValueChangedEvent, value); }
            remove { RemoveHandler(ValueChangedEvent, value); }
        }

        private string CurrentFormat
        {
            get { return format == DateTimeFormat.Custom && !string.IsNullOrEmpty(formatString) ? formatString : "F"; }
        }

        private static void OnValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            DateTimePicker picker = (DateTimePicker)d;
            picker.ShowValue();
            picker.RaiseEvent(new RoutedPropertyChangedEventArgs<object>(e.OldValue, e.NewValue, ValueChangedEvent));
        }

        private void ShowValue()
        {
            textBox.Text = Value.HasValue ? Value.Value.ToString(CurrentFormat, CultureInfo.CurrentCulture) : "";
            calendar.DisplayDate = Value ?? DateTime.Today;
        }

        // An empty box clears Value; text that does not parse brings back the shown value.
        private void ParseText()
        {
            if (IsReadOnly) return;
            DateTime dt;
            if (textBox.Text.Trim() == "") Value = null;
            else if (DateTime.TryParseExact(textBox.Text, CurrentFormat, CultureInfo.CurrentCulture, DateTimeStyles.None, out dt)
                || DateTime.TryParse(textBox.Text, CultureInfo.CurrentCulture, DateTimeStyles.None, out dt)) Value = dt;
            ShowValue();
        }
    }
}

namespace Xceed.Wpf.Toolkit.Primitives
{
    // DataViewer imports this namespace of the toolkit but uses nothing from it.
    internal static class NamespaceHolder { }
}
