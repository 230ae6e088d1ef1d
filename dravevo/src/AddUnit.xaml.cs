/*
 * A dialog that creates, edits or removes one unit in the shared UnitConverter list, in one of
 * three modes. The constructor stores the collaborators and, when editing, finds the unit's list
 * position. Window_Loaded sets up the fields for the mode and builds one hidden tab per language
 * for physical-size and unit-name translations. RefreshConversions previews conversions as the
 * user types. OK runs CheckData and then CreateUnit, updates the list, and writes it to the file
 * and the SQL table; ShowWindow blocks until the window closes and then returns the outcome.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;

namespace dravevo
{
    public partial class AddUnit : Window
    {
        //------------------------------------------- Class -------------------------------------------
        public enum AddUnitMode
        {
            /// <summary>
            /// addPhysicalSizeAndUnit hides the calculation panel and disables factor and offset;
            /// addUnit locks the physical size to the given unit's value; editUnit prefills every
            /// field and is the only mode that keeps the Remove button.
            /// </summary>
            addPhysicalSizeAndUnit = 0,
            addUnit = 1,
            editUnit = 2,
        };

        /// <summary>
        /// Shared with the caller: additions, replacements and removals go straight into its
        /// unitList.
        /// </summary>
        UnitConverter unitConverter;
        dct.LngDictionary dictionary;
        AddUnitMode mode;
        /// <summary>
        /// The unit being edited or built; ShowWindow hands it back through its out parameter.
        /// </summary>
        UnitConverter.unitType unit;

        /// <summary>
        /// Becomes true only after OK has saved; Cancel and Remove leave it false.
        /// </summary>
        bool result = false;
        string connectionString = "";
        string databaseName;
        /// <summary>
        /// Stays -1 outside edit mode; OK and Remove use it to replace or remove the entry in
        /// place.
        /// </summary>
        int unitIndex = -1;
        // ---------------------------------------------------------------------------------------------
        public AddUnit(UnitConverter unitConverter, dct.LngDictionary dictionary, AddUnitMode mode, UnitConverter.unitType unit, string connectionString, string databaseName)  // constructor
        {
            this.InitializeComponent();
            // Replaces the window resources with the language's resource dictionary, so localized
            // texts come from the selected language.
            this.Resources = dictionary.SetLanguage();

            this.unitConverter = unitConverter;
            this.dictionary = dictionary;
            this.databaseName = databaseName;
            this.mode = mode;
            this.unit = unit;
            this.connectionString = connectionString;

            // Uses the first entry whose name matches exactly, with case counting.
            if (mode == AddUnitMode.editUnit)
                unitIndex = unitConverter.unitList.FindIndex(x => x.name == unit.name);
        }

        // ---------------------------------------------------------------------------------------------
        public bool ShowWindow(AddUnit addUnitObject, out UnitConverter.unitType unit)
        {
            // ShowDialog blocks until the window closes, so unit and result already hold what the
            // button handlers set; both are read from this instance, not from addUnitObject.
            addUnitObject.ShowDialog();
            unit = this.unit;
            return result;
        }

        // ---------------------------------------------------------------------------------------------
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            if (mode == AddUnitMode.editUnit)
            {
                tbName.Text = dictionary.ExcludeTranslation(unit.nameUser, unit.name);
                tbPhysicalSize.Text = unit.physicalSize;
                // Commas become periods so the text matches the dot-decimal parsing used in
                // RefreshConversions and CheckData; a factor shown as 0,3048 becomes 0.3048.
                tbFactor.Text = unit.factor.ToString().Replace(",", ".");
                tbOffset.Text = unit.offset.ToString().Replace(",", ".");
                Title = dictionary.Translate("EditUnit_measure");
            }
            else if (mode == AddUnitMode.addUnit) // addUnit
            {
                tbPhysicalSize.Text = unit.physicalSize;
                tbPhysicalSize.IsEnabled = false;
                tcPhysicalSizeTranslations.IsEnabled = false;
                btnRemove.Visibility = Visibility.Collapsed;
            }
            else if (mode == AddUnitMode.addPhysicalSizeAndUnit) // addPhysicalSizeAndUnit
            {
                spCalculations.Visibility = Visibility.Hidden;
                // The window is shortened because the calculation panel it no longer shows is
                // hidden.
                this.Height = 250;
                tbFactor.IsEnabled = false;
                tbOffset.IsEnabled = false;
                btnRemove.Visibility = Visibility.Collapsed;
            }

            // The index ties each tab to its position in the language list; CreateUnit and
            // RefreshConversions read the tabs back by the same index, so the two lists must stay
            // in step.
            int index = 0;
            foreach (dct.LangType lang in dictionary.GetLanguageList())
            {
                TabItem tab = new TabItem();
                // Tab headers are hidden; each text box is reached through its index in the tab
                // control.
                tab.Visibility = Visibility.Hidden;
                TextBox textbox = new TextBox();
                textbox.Height = 26;
                textbox.Margin = new Thickness(1);
                textbox.Padding = new Thickness(0, 3, 0, 0);
                textbox.FontWeight = FontWeights.Bold;
                textbox.HorizontalAlignment = HorizontalAlignment.Stretch;
                textbox.VerticalAlignment = VerticalAlignment.Center;
                textbox.HorizontalContentAlignment = HorizontalAlignment.Center;
                textbox.VerticalAlignment = VerticalAlignment.Center;

                // A new physical size starts with empty translations; otherwise the box is filled
                // from the unit's stored translation for the language at this index.
                if (mode != AddUnitMode.addPhysicalSizeAndUnit)
                    textbox.Text = dictionary.ExcludeTranslation(unit.physicalSizeUser, "", index); ;
                tab.Content = textbox;
                tcPhysicalSizeTranslations.Items.Add(tab);

                TabItem tab2 = new TabItem();
                tab2.Visibility = Visibility.Hidden;
                TextBox textbox2 = new TextBox();
                textbox2.Height = 26;
                textbox2.Margin = new Thickness(1);
                textbox2.Padding = new Thickness(0, 3, 0, 0);
                textbox2.FontWeight = FontWeights.Bold;
                textbox2.HorizontalAlignment = HorizontalAlignment.Stretch;
                textbox2.VerticalAlignment = VerticalAlignment.Center;
                textbox2.HorizontalContentAlignment = HorizontalAlignment.Center;
                textbox2.VerticalAlignment = VerticalAlignment.Center;
                if (mode == AddUnitMode.editUnit)
                    textbox2.Text = dictionary.ExcludeTranslation(unit.nameUser, "", index);
                // Only the unit-name boxes refresh the preview on key up, because the current
                // language's name appears in the formula.
                textbox2.KeyUp += new KeyEventHandler(tb_KeyUp);
                tab2.Content = textbox2;
                tcUnitTranslations.Items.Add(tab2);
                index++;
            }

            // Runs after the tabs exist, since it reads tcUnitTranslations at the current language
            // index.
            RefreshConversions();

            foreach (dct.LangType lang in dictionary.GetLanguageList())
            {
                cbLanguages.Items.Add(lang.shortCut);
            }
            // The combo items are added in the same language order as the tabs, so the current
            // language index selects the matching entry.
            cbLanguages.SelectedIndex = dictionary.GetLanguage();
        }

        private void RefreshConversions() //update Formula and conversions
        {
            // Handlers can fire while the XAML is still loading, before these elements exist.
            if (tbFactor == null || tbOffset == null || tbValueIn1 == null || tbValueIn2 == null)
                return;
            // In this mode factor and offset are disabled and the panel is hidden, so there is
            // nothing to preview.
            if (mode == AddUnitMode.addPhysicalSizeAndUnit)
                return;
            string unitFrom = "";
            string unitTo = "";
            double value1, value2;
            double outputValue = 0;
            double factor, offset, factor2, offset2;
            UnitConverter.unitType unitType2;
            // The current language's translated unit name is used when present; otherwise tbName
            // is used.
            TabItem tabUnit = tcUnitTranslations.Items[dictionary.GetLanguage()] as TabItem;
            if (tabUnit == null)
                return;
            TextBox tbUnit = tabUnit.Content as TextBox;
            if (tbUnit == null)
                return;

            if (tbUnit.Text != "")
                unitFrom = tbUnit.Text;
            else
                unitFrom = tbName.Text;

            // NumberStyles.Number allows sign and thousands separators, and AllowExponent adds
            // exponents; with en-GB and a dot decimal, "1,000" parses as 1000 and "1.5e3" as 1500.
            NumberStyles style = NumberStyles.Number | NumberStyles.AllowExponent;
            CultureInfo culture = CultureInfo.CreateSpecificCulture("en-GB");
            culture.NumberFormat.NumberDecimalSeparator = ".";

            // The target of the preview is the main unit of the entered physical size; if none is
            // found, the target is shown blank.
            if (unitConverter.TryGetMainUnit(tbPhysicalSize.Text, out unitType2))
            {
                unitTo = dictionary.ExcludeTranslation(unitType2.nameUser, unitType2.name);
                factor2 = unitType2.factor;
                offset2 = unitType2.offset;
                if (double.TryParse(tbFactor.Text, style, culture, out factor) && double.TryParse(tbOffset.Text, style, culture, out offset))
                {
                    // The formula shows the texts of the factor and offset labels, not the numbers
                    // entered.
                    lblFormula.Content = string.Format("X0 [{0}] = {1} * X1[{2}] + {3}", unitFrom, lblFactor.Content, unitTo, lblOffset.Content);

                    if (double.TryParse(tbValueIn1.Text, style, culture, out value1))
                    {
                        // Converts value1 from the edited unit to the main unit; the call for
                        // value2 swaps the factor/offset pairs to go the other way.
                        outputValue = UnitConverter.CalculateValue(value1, factor, offset, factor2, offset2);
                        // Rounding to five places makes 0.30480000001 show as 0.3048.
                        lblConversion1.Content = string.Format("[{0}] = {1} [{2}]", unitFrom, Math.Round(outputValue, 5), unitTo);
                    }
                    else
                        lblConversion1.Content = string.Format("[{0}] = {1} [{2}]", unitFrom, " ", unitTo);

                    if (double.TryParse(tbValueIn2.Text, style, culture, out value2))
                    {
                        outputValue = UnitConverter.CalculateValue(value2, factor2, offset2, factor, offset);
                        lblConversion2.Content = string.Format("[{0}] = {1} [{2}]", unitTo, Math.Round(outputValue, 5), unitFrom);
                    }
                    else
                        lblConversion2.Content = string.Format("[{0}] = {1} [{2}]", unitTo, " ", unitFrom);
                }
                else
                {
                    lblFormula.Content = string.Format("X0 [{0}] = {1} * X1[{2}] + {3}", unitFrom, lblFactor.Content, unitTo, lblOffset.Content);
                    lblConversion1.Content = string.Format("[{0}] = {1} [{2}]", unitFrom, " ", unitTo);
                    lblConversion2.Content = string.Format("[{0}] = {1} [{2}]", unitTo, " ", unitFrom);
                }
            }
            else
            {
                lblFormula.Content = string.Format("X0 [{0}] = {1} * X1[{2}] + {3}", unitFrom, lblFactor.Content, " ", lblOffset.Content);
                lblConversion1.Content = string.Format("[{0}] = {1} [{2}]", unitFrom, " ", " ");
                lblConversion2.Content = string.Format("[{0}] = {1} [{2}]", unitFrom, " ", " ");
            }
        }

        // Validate data entered           
        private bool CheckData()
        {
            // Every problem is appended here so that all of them appear in a single message box.
            string message = "";

            // empty
            if (tbName.Text == "")
                message += "- '" + lblName.Content?.ToString() + "' " + dictionary.Translate("cannotBeEmpty") + Environment.NewLine;
            if (tbPhysicalSize.Text == "")
                message += "- '" + lblPhysicalSize.Content?.ToString() + "' " + dictionary.Translate("cannotBeEmpty") + Environment.NewLine;

            // exists
            if (mode != AddUnitMode.editUnit)
            {
                // The duplicate check ignores case, so "Meter" clashes with an existing "meter";
                // it is skipped when editing so a unit may keep its own name.
                int existingIndex = unitConverter.unitList.FindIndex(x => x.name.ToLower() == tbName.Text.ToLower());
                if (existingIndex != -1)
                {
                    message += "- '" + lblName.Content?.ToString() + "' " + dictionary.Translate("alreadyExists") + Environment.NewLine;
                }
            }

            //Illegal Characters check
            if (tbName.Text.Contains("'"))
            {
                // Names containing an apostrophe are rejected.
                message += "- '" + tbName.Text + "' " + dictionary.Translate("IllegalCharacter") + ": '" + Environment.NewLine;
            }

            // Format
            NumberStyles style = NumberStyles.Number | NumberStyles.AllowExponent;
            CultureInfo culture = CultureInfo.CreateSpecificCulture("en-GB");
            culture.NumberFormat.NumberDecimalSeparator = ".";
            double value;
            // An empty field and an unparsable field give different messages; the parse uses the
            // same culture and style as the preview.
            if (tbFactor.Text == "")
                message += "- '" + lblFactor.Content?.ToString() + "' " + dictionary.Translate("cannotBeEmpty") + Environment.NewLine;
            else if (!double.TryParse(tbFactor.Text, style, culture, out value))
                message += "- '" + lblFactor.Content?.ToString() + "' " + dictionary.Translate("invalidFormat") + Environment.NewLine;

            if (tbOffset.Text == "")
                message += "- '" + lblOffset.Content?.ToString() + "' " + dictionary.Translate("cannotBeEmpty") + Environment.NewLine;
            else if (!double.TryParse(tbOffset.Text, style, culture, out value))
                message += "- '" + lblOffset.Content?.ToString() + "' " + dictionary.Translate("invalidFormat") + Environment.NewLine;

            if (message != "")
            {
                MessageBox.Show(dictionary.Translate("WrongParameters!") + Environment.NewLine + message, dictionary.Translate("Warning!"));
                return false;
            }
            return true;
        }
        /// <summary>
        /// Rebuilds the unit from the form, overwriting any earlier name, translations, factor and
        /// offset.
        /// </summary>
        private void CreateUnit()
        {
            unit.name = tbName.Text;
            unit.physicalSize = tbPhysicalSize.Text;
            unit.nameUser = "";
            unit.physicalSizeUser = "";

            int index = 0;
            foreach (dct.LangType lang in dictionary.GetLanguageList())
            {
                TabItem tabPhysicalSize = tcPhysicalSizeTranslations.Items[index] as TabItem;
                TextBox tbPhysicalSize = tabPhysicalSize.Content as TextBox;
                if (tbPhysicalSize.Text != "")
                {
                    // Each non-empty box adds "shortcut:text,"; a language with shortcut A and the
                    // text metre adds "A:metre,", and empty boxes add nothing.
                    unit.physicalSizeUser += dictionary.GetLanguageList()[index].shortCut + ":" + tbPhysicalSize.Text + ",";
                }

                TabItem tabUnit = tcUnitTranslations.Items[index] as TabItem;
                TextBox tbUnit = tabUnit.Content as TextBox;
                if (tbUnit.Text != "")
                {
                    unit.nameUser += dictionary.GetLanguageList()[index].shortCut + ":" + tbUnit.Text + ",";
                }
                index++;
            }
            // Factor and offset are converted through UnitConverter.ConvertValue, not through the
            // culture CheckData used.
            unit.factor = UnitConverter.ConvertValue(tbFactor.Text);
            unit.offset = UnitConverter.ConvertValue(tbOffset.Text);
        }

        #region Keyboard and Mouse Events
        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            if (CheckData())
            {
                if (MyMessageBox.ShowWindow(this, dictionary.Translate("DoYouWantToSaveChanges?"), dictionary.Translate("Save")))
                {
                    CreateUnit();

                    // New units are appended; an edited unit is put back at its original position,
                    // so the list order is kept.
                    if (mode != AddUnitMode.editUnit)
                    {
                        unitConverter.unitList.Add(unit);
                    }
                    else
                    {
                        unitConverter.unitList.RemoveAt(unitIndex);
                        unitConverter.unitList.Insert(unitIndex, unit);
                    }
                    // The whole list is saved to the file and to the "UnitConverter" table, each
                    // time OK is confirmed.
                    unitConverter.WriteUnitListToFile();
                    unitConverter.UpdateTableInSQL(connectionString, databaseName, "UnitConverter", unitConverter.unitList);
                    result = true;
                    Close();
                }
            }
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            result = false;
            // Cancel reloads the shared list from its file, returning it to the last saved state.
            unitConverter.unitList = unitConverter.GetUnitListFromFile(unitConverter.filepath);
            Close();
        }

        private void btnRemove_Click(object sender, RoutedEventArgs e)
        {
            if (mode == AddUnitMode.editUnit)
            {
                if (MyMessageBox.ShowWindow(this, dictionary.Translate("AreYouSureYouWantToRemoveUnit?"), dictionary.Translate("Remove")))
                {
                    // Removal is saved at once, to both the file and the SQL table.
                    unitConverter.unitList.RemoveAt(unitIndex);
                    unitConverter.WriteUnitListToFile();
                    unitConverter.UpdateTableInSQL(connectionString, databaseName, "UnitConverter", unitConverter.unitList);

                    // ShowWindow then returns false with a unit whose name and physical size are
                    // blank.
                    unit.name = "";
                    unit.physicalSize = "";
                    Close();
                }
            }

        }

        /// <summary>
        /// Key.E lets exponent forms such as 2.5E-3 through, which the AllowExponent parsing
        /// accepts.
        /// </summary>
        private void tb_KeyDown(object sender, KeyEventArgs e)
        {
            // Only digits and the period, comma, decimal, minus and exponent keys get through;
            // every other key is marked handled (the TextBox itself handles Backspace and Delete).
            if ((e.Key >= Key.D0 && e.Key <= Key.D9)
            || (e.Key >= Key.NumPad0 && e.Key <= Key.NumPad9)
            || e.Key == Key.OemPeriod
            || e.Key == Key.OemComma
            || e.Key == Key.Decimal
            || e.Key == Key.OemMinus
            || e.Key == Key.Subtract
            || e.Key == Key.E)
            {
            }
            else
            {
                // Marking the key as handled stops it before it reaches the text box.
                e.Handled = true;
            }
        }

        private void tb_KeyUp(object sender, KeyEventArgs e)
        {
            // Recomputes the formula and both conversions after each key on a unit-name box.
            RefreshConversions();
        }

        private void tb_KeyUp2(object sender, KeyEventArgs e)
        {
            TextBox tb = sender as TextBox;
            // Commas are turned into periods so the dot-decimal parse reads "1,5" as 1.5; setting
            // Text moves the caret, so it is put back at the end.
            if (tb.Text.Contains(","))
            {
                tb.Text = tb.Text.Replace(",", ".");
                tb.CaretIndex = tb.Text.Length;
            }
            RefreshConversions();
        }
        #endregion
    }
}
