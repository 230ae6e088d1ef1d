/*
 * Computes a channel's scaling in one of three modes, picked by tab. The first is a rate factor
 * built from two entered values, a time base and a unit conversion. The second is a linear factor
 * and offset from a signal range and a sensor range. The third is a table of nonlinear X/Y points.
 * The constructor removes the tabs for modes that are not allowed and may preload points. Edits in
 * each tab rerun that tab's calculation live, colouring unreadable text red. After the dialog
 * closes, ShowWindow reruns the calculation for the selected tab and returns a result only if OK
 * was pressed.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Linq.Expressions;
using dct;
using System.Globalization;
using System.Windows;
using System.Windows.Media;
using System.Windows.Controls;
using System.IO;


namespace dravevo
{
   public partial class CalculateFactor : Window
    {
        /// <summary>
        /// Backing list for the nonlinear table; DataContext is the window itself, so bindings
        /// reach it through Points, and the add, remove, clear and paste handlers all change this
        /// same collection.
        /// </summary>
        ObservableCollection<ChannelListType.ScalingPoint> points = new ObservableCollection<ChannelListType.ScalingPoint>();
        public ObservableCollection<ChannelListType.ScalingPoint> Points => this.points;
        private MainData mainData;

        private LngDictionary dictionary;
        /// <summary>
        /// Chosen through the ChooseUnit dialog and used as the source unit of every conversion.
        /// </summary>
        private UnitConverter.unitType unitIn;
        /// <summary>
        /// Filled, together with timeOut, only when outputUnit has the form "unit/time" and both
        /// parts are known to the converter; the output unit combo is then locked.
        /// </summary>
        private UnitConverter.unitType unitOut;
        private UnitConverter.unitType timeOut;
        /// <summary>
        /// Compatible units returned by ChooseUnit: s[0] is the name used for conversion and s[1]
        /// the display name, and the combo items keep the same order so SelectedIndex indexes this
        /// list.
        /// </summary>
        private List<string[]> units;
        private UnitConverter unitConverter;
        /// <summary>
        /// Set to true only by the OK button; Cancel or closing the window any other way leaves it
        /// false.
        /// </summary>
        private bool done = false;
        private string outputUnit = "";
        private string channelName = "";

        public CalculateFactor(MainData mainData, LngDictionary dictionary, string channelName, string outputUnit, string scaling = "", bool frequency = true,
                                        bool analogLinear = true, bool analogNonLinear = true)
        {
            this.mainData = mainData;
            this.dictionary = dictionary;
            this.channelName = channelName;
            this.outputUnit = outputUnit;
            InitializeComponent();
            this.DataContext = this;

            // Walks backwards because RemoveAt shifts later items down, which would skip or
            // misread tabs if walking forwards.
            for (int i = TCMode.Items.Count - 1; i >= 0; i--)
            {
                string name = (TCMode.Items[i] as TabItem).Name;
                if (name == "TiFrequency" && !frequency)
                    TCMode.Items.RemoveAt(i);
                if (name == "TiAnalogLinear" && !analogLinear)
                    TCMode.Items.RemoveAt(i);
                if (name == "TiAnalogNonlinear" && !analogNonLinear)
                    TCMode.Items.RemoveAt(i);
            }

            // ParsePoints also switches to tab index 2 when it finds any points.
            if (!string.IsNullOrEmpty(scaling))
            {
                ParsePoints(scaling);
            }
        }

        /// <summary>
        /// Blocks in ShowDialog until the window closes, and returns scaling "1", factor 1 and
        /// offset 0 whenever the dialog was cancelled or the selected tab's calculation fails. The
        /// scaling string differs by tab: the factor text in the two factor modes, or "X Y X Y ..."
        /// pairs in the nonlinear mode.
        /// </summary>
        public bool ShowWindow(out string scaling, out double factor, out double offset)
        {
            ShowDialog();
            scaling = "1";
            factor = 1;
            offset = 0;
            if (!done) return false;
            string name = (TCMode.SelectedItem as TabItem).Name;
            if (name == "TiFrequency")
            {
                if (!CalculateFactor1(out factor)) return false;
                // Commas become dots so the scaling text stays culture independent.
                scaling = ConvertDouble.ToString(factor, 8).Replace(",", ".");
                offset = 0;
            }
            else if (name == "TiAnalogLinear")
            {
                // Succeeds only when all four range fields parse and the signal range is not zero;
                // the offset is returned separately, not inside the scaling string.
                if (!CalculateFactorAndOffset(out factor, out offset)) return false;
                scaling = factor.ToString().Replace(",", ".");
            }
            else if (name == "TiAnalogNonlinear")
            {
                if (!SerializePoints(out scaling)) return false;
            }
            return true;

        }

        /// <summary>
        /// When outputUnit is fixed, e.g. "l/min", and both parts are known to the converter, the
        /// time combo is preset (s, min and h map to 0, 1 and 2) and the output unit becomes the
        /// only, locked combo entry.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            //fill boxes
            unitConverter = new UnitConverter(Path.Combine(mainData.mainDirectoryPath, mainData.unitsFolder, "UnitConverter.txt"));
            if (outputUnit.Contains("/"))
            {
                // Splitting on '/' and requiring exactly two non-blank parts means a unit with
                // more than one slash is left for the user to choose freely.
                string[] s = outputUnit.Split("/".ToArray());
                if (s.Length == 2)
                {
                    if (!string.IsNullOrWhiteSpace(s[0]) && !string.IsNullOrWhiteSpace(s[1]))
                    {
                        if (unitConverter.TryGetUnitParameters(s[0], out unitOut) && unitConverter.TryGetUnitParameters(s[1], out timeOut))
                        {
                            bool b = false;
                            if (timeOut.name == "s")
                            {
                                cbTime.SelectedIndex = 0;
                                b = true;
                            }
                            else if (timeOut.name == "min")
                            {
                                cbTime.SelectedIndex = 1;
                                b = true;
                            }
                            else if (timeOut.name == "h")
                            {
                                cbTime.SelectedIndex = 2;
                                b = true;
                            }
                            cbUnitOut.Items.Add(dictionary.ExcludeTranslation(unitOut.nameUser, unitOut.name));
                            cbUnitOut.SelectedIndex = 0;
                            cbUnitOut.IsEnabled = false;
                            // The time combo stays editable if the time part is not one of the
                            // three supported units.
                            if (b)
                                cbTime.IsEnabled = false;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Appends the parsed points to any already in the table; a null or empty result leaves the
        /// table and the selected tab unchanged.
        /// </summary>
        public void ParsePoints(string text)
        {
            var points = ChannelListType.GetScalingPointsList(text);
            if (points == null || points.Count == 0) return;

            this.TCMode.SelectedIndex = 2;
            for (int i = 0; i < points.Count; i++)
            {
                this.Points.Add(points[i]);
            }
        }

        /// <summary>
        /// Sorts points by X and writes each as "X Y" in invariant culture, joined by spaces; e.g.
        /// points (2, 10) and (0, 0) give "0 0 2 10". An empty table returns false with scaling
        /// "1".
        /// </summary>
        public bool SerializePoints(out string scaling)
        {
            scaling = "1";
            if (Points == null || !Points.Any()) return false;
            scaling = string.Join(" ", Points
                .OrderBy(p => p.X)
                .SelectMany(p => new[] { p.X.ToString(CultureInfo.InvariantCulture), p.Y.ToString(CultureInfo.InvariantCulture) }));
            return true;
        }

        private void btnInputUnit_Click(object sender, RoutedEventArgs e)
        {
            ChooseUnit w = new ChooseUnit(mainData, dictionary);
            // With no fixed output unit, ChooseUnit returns the input unit, the compatible unit
            // list and a converter that replaces the one built in Window_Loaded; the output combo
            // is refilled from that list.
            if (cbUnitOut.IsEnabled)
            {
                if (w.ShowWindow(this.Owner, out unitIn, out units, out unitConverter))
                {
                    btnInputUnit.Content = dictionary.ExcludeTranslation(unitIn.nameUser, unitIn.name);
                    cbUnitOut.Items.Clear();
                    foreach (string[] s in units)
                        cbUnitOut.Items.Add(dictionary.ExcludeTranslation(s[1], s[0]));
                }
            }
            else
            {
                // With a fixed output unit, ChooseUnit is limited to units of the same physical
                // size as unitOut.
                if (w.ShowWindow(this.Owner, ref unitIn, unitOut.physicalSize))
                {
                    btnInputUnit.Content = dictionary.ExcludeTranslation(unitIn.nameUser, unitIn.name);
                    if (cbUnitOut.IsEnabled)
                    {
                        cbUnitOut.Items.Clear();
                        foreach (string[] s in units)
                            cbUnitOut.Items.Add(dictionary.ExcludeTranslation(s[1], s[0]));
                    }
                }
            }
            // Recomputes so the factor and formula display follow the new unit.
            CalculateFactor1(out double factor);
        }

        /// <summary>
        /// This handler and the next three only refresh the displayed factor and the OK button; the
        /// returned value is discarded.
        /// </summary>
        private void cbTime_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            CalculateFactor1(out double factor);
        }

        private void cbUnitOut_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            CalculateFactor1(out double factor);
        }

        private void tbValue1_TextChanged(object sender, TextChangedEventArgs e)
        {
            CalculateFactor1(out double factor);
        }

        private void tbValue2_TextChanged(object sender, TextChangedEventArgs e)
        {
            CalculateFactor1(out double factor);
        }

        /// <summary>
        /// Checks every input without stopping at the first bad one, so all unreadable fields get
        /// coloured. The null checks return early when the event fires before all named controls
        /// exist. The result is val2 / val1 * time multiplier * unit factor, and it also updates
        /// the factor box, the formula label and whether OK is enabled.
        /// </summary>
        private bool CalculateFactor1(out double factor)
        {
            factor = 1;
            bool error = false;
            if (this.btnInputUnit == null) return false;
            if (string.IsNullOrWhiteSpace((string)this.btnInputUnit.Content)) error = true;
            if (this.cbUnitOut == null) return false;
            if (this.cbUnitOut.SelectedIndex == -1) error = true;
            if (this.cbTime == null) return false;
            if (this.cbTime.SelectedIndex == -1) error = true;
            if (this.tbValue1 == null) return false;
            double val1;
            if (ConvertDouble.TryConvertToDouble(this.tbValue1.Text, out val1)) this.tbValue1.Foreground = System.Windows.Media.Brushes.Black;
            else
            {
                this.tbValue1.Foreground = System.Windows.Media.Brushes.Red;
                error = true;
            }
            if (this.tbValue2 == null) return false;
            double val2;
            if (ConvertDouble.TryConvertToDouble(this.tbValue2.Text, out val2)) this.tbValue2.Foreground = System.Windows.Media.Brushes.Black;
            else
            {
                this.tbValue2.Foreground = System.Windows.Media.Brushes.Red;
                error = true;
            }
            // Stays 1 if no conversion runs, which only happens on the error path.
            double unitFactor = 1;
            if (cbUnitOut.IsEnabled)
            {
                if (units == null) error = true;
                else
                {
                    // The conversion is skipped after any earlier error, since SelectedIndex may
                    // then be -1 and index units out of range.
                    if (!error)
                    {
                        // unitFactor is how much one input unit equals in the chosen output unit.
                        if (!unitConverter.TryCalculateValue(1, unitIn.name, units[cbUnitOut.SelectedIndex][0], out unitFactor))
                            error = true;
                    }
                }
            }
            else
            {
                if (!error)
                {
                    if (!unitConverter.TryCalculateValue(1, unitIn.name, unitOut.name, out unitFactor))
                        error = true;
                }
            }

            if (this.tbFactor == null) return false;
            if (this.lblFormula == null) return false;
            if (this.btnOK == null) return false;
            if (error)
            {
                this.btnOK.IsEnabled = false;
                this.tbFactor.Text = "";
                this.lblFormula.Content = "";
            }
            else
            {
                this.btnOK.IsEnabled = true;
                // Time multiplier from the combo index: seconds 1, minutes 60, hours 3600.
                double k = 1;
                if (this.cbTime.SelectedIndex == 1) k = 60;
                else if (this.cbTime.SelectedIndex == 2) k = 3600;
                // E.g. tbValue1 200, tbValue2 10, minutes (k 60) and unitFactor 0.001 give 10 /
                // 200 * 60 * 0.001 = 0.003.
                factor = val2 / val1 * k * unitFactor;
                this.tbFactor.Text = ConvertDouble.ToString(factor, 8);
                // Shows the raw typed texts, with the unit factor rounded to 6 decimals, so the
                // user can see how the factor was formed.
                this.lblFormula.Content = this.tbValue2.Text + " / " + this.tbValue1.Text + " * " + k.ToString() + " * " + ConvertDouble.ToDouble(unitFactor, 6).ToString();
            }
            return !error;
        }


        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            done = false;
            this.Close();
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            done = true;
            this.Close();
        }

        /// <summary>
        /// Shared by the four linear-range boxes: colours the sender with double.TryParse in the
        /// current culture, then recomputes the factor and offset.
        /// </summary>
        private void TextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            TextBox b = sender as TextBox;
            if (double.TryParse(b.Text, out double d)) b.Foreground = System.Windows.Media.Brushes.Black;
            else b.Foreground = System.Windows.Media.Brushes.Red;
            CalculateFactorAndOffset(out double factor, out double offset);
        }

        /// <summary>
        /// Fits a line through (signalMin, sensorMin) and (signalMax, sensorMax). E.g. a signal of
        /// 4..20 and a sensor of 0..100 give factor 100 / 16 = 6.25 and offset 100 - 6.25 * 20 =
        /// -25. Returns true only when a line was computed; otherwise the boxes show factor 1 and
        /// offset 0.
        /// </summary>
        private bool CalculateFactorAndOffset(out double factor, out double offset)
        {
            factor = 1;
            offset = 0;
            bool error = false;
            if (TbSignalMin != null && TbSignalMax != null && TbSensorMin != null && TbSensorMax != null && TbFactor2 != null && TbOffset != null)
            {
                if (ConvertDouble.TryConvertToDouble(TbSignalMin.Text, out double signalMin) && ConvertDouble.TryConvertToDouble(TbSignalMax.Text, out double signalMax)
                     && ConvertDouble.TryConvertToDouble(TbSensorMin.Text, out double sensorMin) && ConvertDouble.TryConvertToDouble(TbSensorMax.Text, out double sensorMax))
                {
                    // Equal signal bounds would divide by zero, so the defaults are kept.
                    if (signalMax - signalMin != 0)
                    {
                        factor = (sensorMax - sensorMin) / (signalMax - signalMin);
                        offset = sensorMax - factor * signalMax;
                        error = true;
                    }
                }
                TbFactor2.Text = ConvertDouble.ToString(factor, 8);
                TbOffset.Text = ConvertDouble.ToString(offset, 8);
            }
            return error;
        }

        private void BtnAdd_Click(object sender, RoutedEventArgs e)
        {
            // Adds a zero point for the user to edit in the grid.
            Points.Add(new ChannelListType.ScalingPoint { X = 0, Y = 0 });
        }

        private void BtnRemove_Click(object sender, RoutedEventArgs e)
        {
            var sel = this.DGTable.SelectedItem as ChannelListType.ScalingPoint;
            // Removes only the selected row; nothing happens with no selection.
            if (sel != null) Points.Remove(sel);
        }

        private void BtnClear_Click(object sender, RoutedEventArgs e)
        {
            Points.Clear();
        }

        private void cmPaste_Click(object sender, RoutedEventArgs e)
        {
            PasteFromExcel();
        }

        /// <summary>
        /// Reads clipboard text as rows split on CR/LF and columns split on tab, taking the first
        /// two columns as X and Y. Commas are turned into dots so decimal commas parse under
        /// invariant culture, e.g. "1,5\t20" becomes (1.5, 20). Rows with fewer than two columns or
        /// unparsable numbers are skipped, and new points are appended.
        /// </summary>
        private void PasteFromExcel()
        {
            string s = Clipboard.GetText();
            if (string.IsNullOrWhiteSpace(s)) return;
            CultureInfo ci = CultureInfo.InvariantCulture;
            string[] lines = s.Split(new[] { "\r\n", "\n" }, StringSplitOptions.RemoveEmptyEntries);
            foreach (var line in lines)
            {
                var parts = line.Split('\t');
                if (parts.Length < 2)
                {
                    continue;
                }

                if (double.TryParse(parts[0].Replace(",", "."), NumberStyles.Any, ci, out double x) && double.TryParse(parts[1].Replace(",", "."), NumberStyles.Any, ci, out double y))
                {
                    Points.Add(new ChannelListType.ScalingPoint { X = x, Y = y });
                }
            }
        }
    }
}
