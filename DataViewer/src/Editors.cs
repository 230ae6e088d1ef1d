/*
 * Shows settings in modal windows and writes the user's changes back only when OK is pressed.
 * ListEditor fills a DataGrid with copies of a list's items and then replaces the list's contents
 * with them. SettingsEditor builds one labelled control per Add call and queues a matching apply
 * action, which ShowWindow runs only after OK. All rows must therefore be added before ShowWindow
 * is called. Both editors share NewWindow's frame: the content above right-aligned OK and Cancel
 * buttons.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using dct;

namespace DataViewer
{
    /// <summary>
    /// Window editing a list of settings objects in a table (one column per property; rows can be
    /// added and removed when asked). The list is changed only by OK.
    /// </summary>
    public static class ListEditor
    {
        public static bool ShowWindow<T>(Window owner, LngDictionary dictionary, string title, List<T> list, bool addAndRemove, params string[] readOnlyColumns) where T : new()
        {
            // the rows are copies until OK
            List<T> rows = Newtonsoft.Json.JsonConvert.DeserializeObject<List<T>>(Newtonsoft.Json.JsonConvert.SerializeObject(list));
            DataGrid grid = new DataGrid() { ItemsSource = rows, AutoGenerateColumns = true, CanUserAddRows = addAndRemove, CanUserDeleteRows = addAndRemove, Margin = new Thickness(5) };
            // Runs once per generated property column; with no readOnlyColumns given, every column
            // stays editable.
            grid.AutoGeneratingColumn += (s, e) =>
            {
                e.Column.Header = dictionary.Translate(e.PropertyName);
                e.Column.IsReadOnly = Array.IndexOf(readOnlyColumns, e.PropertyName) != -1;
            };
            Window window = NewWindow(owner, dictionary, title, grid, out Button ok);
            ok.Click += (s, e) =>
            {
                // Commits a cell still in edit mode, so its value reaches rows before the dialog
                // closes; without it the last typed value could be lost.
                grid.CommitEdit(DataGridEditingUnit.Row, true);
                window.DialogResult = true;
            };
            // Cancel, Escape or closing the window leave the caller's list untouched.
            if (window.ShowDialog() != true) return false;
            // Clearing and refilling keeps the same list object, so whoever holds a reference to
            // it sees the edited rows.
            list.Clear();
            list.AddRange(rows);
            return true;
        }

        /// <summary>
        /// Window with content above OK and Cancel
        /// </summary>
        internal static Window NewWindow(Window owner, LngDictionary dictionary, string title, UIElement content, out Button ok)
        {
            ok = new Button() { Content = dictionary.Translate("OK"), Width = 80, Margin = new Thickness(5), IsDefault = true };
            Button cancel = new Button() { Content = dictionary.Translate("Cancel"), Width = 80, Margin = new Thickness(5), IsCancel = true };
            StackPanel buttons = new StackPanel() { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Right };
            buttons.Children.Add(ok);
            buttons.Children.Add(cancel);
            // The buttons are added first and docked at the bottom, so the content, as the
            // DockPanel's last child, fills the remaining space.
            DockPanel.SetDock(buttons, Dock.Bottom);
            DockPanel panel = new DockPanel();
            panel.Children.Add(buttons);
            panel.Children.Add(content);
            return new Window() { Owner = owner, Title = title, Content = panel, Width = 640, Height = 420, WindowStartupLocation = WindowStartupLocation.CenterOwner };
        }
    }

    /// <summary>
    /// Window with one row per setting (text, number, check box or choice); OK applies the values
    /// </summary>
    public class SettingsEditor
    {
        private LngDictionary dictionary;
        private string title;
        private Grid grid = new Grid() { Margin = new Thickness(5) };
        /// <summary>
        /// One action per added row, run in the order the rows were added.
        /// </summary>
        private List<Action> apply = new List<Action>();

        public SettingsEditor(LngDictionary dictionary, string title)
        {
            this.dictionary = dictionary;
            this.title = title;
            grid.ColumnDefinitions.Add(new ColumnDefinition() { Width = GridLength.Auto });
            grid.ColumnDefinitions.Add(new ColumnDefinition());
        }

        private void AddRow(string name, FrameworkElement control)
        {
            grid.RowDefinitions.Add(new RowDefinition() { Height = GridLength.Auto });
            Label label = new Label() { Content = dictionary.Translate(name) };
            // The row just added is the last one, so its index is Count - 1.
            Grid.SetRow(label, grid.RowDefinitions.Count - 1);
            Grid.SetRow(control, grid.RowDefinitions.Count - 1);
            Grid.SetColumn(control, 1);
            control.Margin = new Thickness(2);
            grid.Children.Add(label);
            grid.Children.Add(control);
        }

        public void AddText(string name, Func<string> get, Action<string> set)
        {
            TextBox tb = new TextBox() { Text = get() };
            AddRow(name, tb);
            apply.Add(() => set(tb.Text));
        }

        // a number that does not parse leaves the setting as it was
        public void AddNumber(string name, Func<double> get, Action<double> set)
        {
            TextBox tb = new TextBox() { Text = get().ToString(CultureInfo.CurrentCulture) };
            AddRow(name, tb);
            // The text is parsed with the current culture, as it was formatted; for example, under
            // a culture with a decimal comma, "1,5" gives 1.5.
            apply.Add(() => { if (double.TryParse(tb.Text, NumberStyles.Float, CultureInfo.CurrentCulture, out double v)) set(v); });
        }

        public void AddCheck(string name, Func<bool> get, Action<bool> set)
        {
            CheckBox cb = new CheckBox() { IsChecked = get(), VerticalAlignment = VerticalAlignment.Center };
            AddRow(name, cb);
            // A check box in the indeterminate state (null) counts as false.
            apply.Add(() => set(cb.IsChecked == true));
        }

        // the choice's index is the setting's value
        public void AddChoice(string name, string[] choices, Func<int> get, Action<int> set)
        {
            ComboBox combo = new ComboBox();
            foreach (string c in choices) combo.Items.Add(dictionary.Translate(c));
            // Clamps the stored index into the choices; for example, get() returning 7 with three
            // choices selects 2, and -1 selects 0.
            combo.SelectedIndex = Math.Max(0, Math.Min(choices.Length - 1, get()));
            AddRow(name, combo);
            apply.Add(() => set(combo.SelectedIndex));
        }

        public bool ShowWindow(Window owner)
        {
            Window window = ListEditor.NewWindow(owner, dictionary, title, new ScrollViewer() { Content = grid, VerticalScrollBarVisibility = ScrollBarVisibility.Auto }, out Button ok);
            // Setting DialogResult closes the window; the queued setters run only after this true
            // result.
            ok.Click += (s, e) => window.DialogResult = true;
            if (window.ShowDialog() != true) return false;
            foreach (Action a in apply) a();
            return true;
        }
    }
}
