/*
 * A WPF user control for editing one channel: its name, a physical size and unit picked from two
 * linked combo boxes, a visibility flag and an optional color. Both lists are filled from the
 * UnitConverter and each ends with a translated "AddNew" entry that opens an AddUnit dialog; the
 * edit button opens the same dialog for the selected unit, and afterwards both lists are refilled
 * and reselected by key. The Loaded handlers of the two combo boxes preselect the unit given to
 * the constructor before attaching their SelectionChanged handlers, and cbUnit's Loaded raises
 * allLoaded. Visibility and color are read from the parameters string on load and then follow the
 * checkboxes.
 */
using dct;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace dravevo
{
    /// <summary>
    /// Logika interakcji dla klasy EditChannelField.xaml
    /// </summary>
    public partial class EditChannelField : System.Windows.Controls.UserControl
    {
        UnitConverter unitConverter;
        LngDictionary dictionary;

        /// <summary>
        /// Each entry holds a key at [0] and a user-facing name at [1]; entry i matches item i of
        /// cbUnitPhysicalSize, whose extra last item is "AddNew".
        /// </summary>
        public System.Collections.Generic.List<string[]> physicalSizeNames;
        /// <summary>
        /// Same layout for the units of the selected size: [0] is the unit name and [1] its
        /// nameUser, aligned with the items of cbUnit.
        /// </summary>
        public System.Collections.Generic.List<string[]> unitNames;

        private Window parent;
        /// <summary>
        /// Last accepted selections, used to restore a combo box when a dialog is cancelled or a
        /// drop-down closes with nothing selected; -1 means none.
        /// </summary>
        private int lastPhysicalSizeSelectedIndex = -1;
        private int lastUnitSelectedIndex = -1;

        private bool smallView = false;

        private string connectionString;
        /// <summary>
        /// Only the second constructor sets this; the Loaded handlers use it to preselect the size
        /// and unit.
        /// </summary>
        private UnitConverter.unitType unit;
        private string defaultDatabaseName;
        /// <summary>
        /// Parsed in UserControl_Loaded by UnitList for the visibility flag and color.
        /// </summary>
        private string parameters = "";

        public event System.Windows.RoutedEventHandler selectedItem;
        public event System.Windows.RoutedEventHandler allLoaded;

        public bool isVisible = true;
        public Brush color = null;
        /// <summary>
        /// Set at the end of UserControl_Loaded, so that checking cbEnableColor there while
        /// restoring the saved color does not open the color dialog through cbEnableColor_Changed.
        /// </summary>
        private bool isLoaded = false;

        public EditChannelField(Window parent, LngDictionary dictionary, UnitConverter unitConverter, string connectionString, string defaultDatabaseName, string parameters)
        {
            this.InitializeComponent();
            this.Resources = dictionary.SetLanguage();    // mechanizm zmiany języka
            this.dictionary = dictionary;

            this.unitConverter = unitConverter;
            this.parent = parent;
            this.connectionString = connectionString;
            this.defaultDatabaseName = defaultDatabaseName;
            this.parameters = parameters;
        }

        public EditChannelField(Window parent, LngDictionary dictionary, UnitConverter unitConverter, string connectionString, UnitConverter.unitType unit, string defaultDatabaseName, string parameters)
        {
            this.InitializeComponent();
            this.Resources = dictionary.SetLanguage();    // mechanizm zmiany języka
            this.dictionary = dictionary;

            this.unitConverter = unitConverter;
            this.parent = parent;
            this.connectionString = connectionString;
            this.unit = unit;
            this.defaultDatabaseName = defaultDatabaseName;
            this.parameters = parameters;
        }

        private void UserControl_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            // Both checkboxes are set from the parameters string before isLoaded becomes true.
            isVisible = UnitList.GetVisibilityFromParameters(parameters);
            cbIsVisible.IsChecked = isVisible;
            color = UnitList.GetColorFromParameters(parameters);
            if (color != null)
            {
                cbEnableColor.IsChecked = true;
                rctColor.Fill = color;
            }
            isLoaded = true;
        }

        private void tb_GotFocus(object sender, System.Windows.RoutedEventArgs e)
        {
            // Tells the hosting window that this field got focus.
            if (selectedItem != null) selectedItem(this, new RoutedEventArgs());
        }

        private void cbUnitPhysicalSize_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            // Preselection needs both the size key and the unit name; a key missing from the list
            // gives index -1 and leaves the selection as it is.
            if (!string.IsNullOrEmpty(unit.physicalSize) && !string.IsNullOrEmpty(unit.name))
            {
                this.FillComboBoxPhysicalSize();

                int index = physicalSizeNames.FindIndex(x => x[0] == unit.physicalSize);
                if (index != -1) cbUnitPhysicalSize.SelectedIndex = index;

            }
            lastPhysicalSizeSelectedIndex = cbUnitPhysicalSize.SelectedIndex;

            // Attached only here, after the initial selection, so preselecting does not run
            // cbUnitPhysicalSize_SelectionChanged and refill the units or open a dialog.
            cbUnitPhysicalSize.SelectionChanged += new SelectionChangedEventHandler(cbUnitPhysicalSize_SelectionChanged);
        }

        private void cbUnitPhysicalSize_DropDownOpened(object sender, System.EventArgs e)
        {
            // Refilled on every opening so sizes added elsewhere appear; clearing the items also
            // drops the current selection, which DropDownClosed restores if nothing new is picked.
            FillComboBoxPhysicalSize();
            TurnOnOffButtonEdit();
        }

        private void cbUnitPhysicalSize_DropDownClosed(object sender, System.EventArgs e)
        {
            // Restoring the size runs the SelectionChanged handler, which refills the unit list,
            // so the unit index is restored after it.
            if (cbUnitPhysicalSize.SelectedIndex == -1)
            {
                cbUnitPhysicalSize.SelectedIndex = lastPhysicalSizeSelectedIndex;
                cbUnit.SelectedIndex = lastUnitSelectedIndex;
            }
        }

        private void cbUnitPhysicalSize_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            // The handler can fire before cbUnit exists, or while the items are being cleared
            // during a refill; both cases are skipped.
            if (cbUnit == null) return;
            if (cbUnitPhysicalSize.Items.Count == 0) return;

            // The last item is "AddNew": with 3 sizes Items.Count is 4, and choosing index 3 opens
            // AddUnit to add a physical size together with its first unit.
            if (cbUnitPhysicalSize.SelectedIndex == (cbUnitPhysicalSize.Items.Count - 1))
            {
                var unitParameters = new UnitConverter.unitType();
                AddUnit addUnit = new AddUnit(unitConverter, dictionary, AddUnit.AddUnitMode.addPhysicalSizeAndUnit, unitParameters, connectionString, defaultDatabaseName);
                addUnit.Owner = parent;

                if (addUnit.ShowWindow(addUnit, out unitParameters))// dodanie nowej wielkości fizycznej + jednostki
                {
                    // On success both lists are refilled and the new size and unit are selected by
                    // key; on cancel the old index is restored, which re-enters this handler as an
                    // ordinary choice.
                    this.FillComboBoxPhysicalSize();
                    int indexPS = physicalSizeNames.FindIndex(x => x[0] == unitParameters.physicalSize);
                    cbUnitPhysicalSize.SelectedIndex = indexPS;

                    this.FillComboBoxUnit();
                    int index = unitNames.FindIndex(x => x[0] == unitParameters.name);
                    cbUnit.SelectedIndex = index;
                }
                else cbUnitPhysicalSize.SelectedIndex = lastPhysicalSizeSelectedIndex;
            }
            else
            {
                FillComboBoxUnit();
                // For the size shown as "-", the first unit is selected automatically.
                if ((string)cbUnitPhysicalSize.SelectedItem == "-") cbUnit.SelectedIndex = 0;
            }
            // Stored after any dialog has finished, so it holds the index actually kept.
            lastPhysicalSizeSelectedIndex = cbUnitPhysicalSize.SelectedIndex;
            TurnOnOffButtonEdit();
        }

        private void cbUnit_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            if (!string.IsNullOrEmpty(unit.physicalSize) && !string.IsNullOrEmpty(unit.name))
            {
                this.FillComboBoxUnit();

                int index = unitNames.FindIndex(x => x[0] == unit.name);
                if (index != -1) cbUnit.SelectedIndex = index;
            }

            lastUnitSelectedIndex = cbUnit.SelectedIndex;
            cbUnit.SelectionChanged += new SelectionChangedEventHandler(cbUnit_SelectionChanged);
            // Raised each time cbUnit is loaded, after its preselection and handler are in place.
            if (allLoaded != null) allLoaded(this, new RoutedEventArgs());
        }

        private void cbUnit_DropDownOpened(object sender, System.EventArgs e)
        {
            this.FillComboBoxUnit();
            TurnOnOffButtonEdit();
        }

        private void cbUnit_DropDownClosed(object sender, System.EventArgs e)
        {
            // Only the unit index is restored here; the size box is left as it is.
            if (cbUnit.SelectedIndex == -1)
            {
                cbUnit.SelectedIndex = lastUnitSelectedIndex;
            }
        }

        private void cbUnit_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            if (cbUnit.Items.Count == 0) return;

            if (cbUnit.SelectedIndex != -1)
            {
                // The last unit item is "AddNew", so index Items.Count-1 opens the add-unit
                // dialog.
                if (cbUnit.SelectedIndex == (cbUnit.Items.Count - 1))// Add New
                {
                    // This local shadows the unit field and only carries the dialog's input and
                    // result.
                    var unit = new UnitConverter.unitType();

                    var physicalSize = new UnitConverter.unitType();
                    // Pre-fills the new unit's physical size from the first unit of the selected
                    // size so the dialog adds into that size; if the lookup fails, the unit keeps
                    // its default values.
                    if (unitConverter.TryGetFirstUnitParameters(physicalSizeNames[cbUnitPhysicalSize.SelectedIndex][0], out physicalSize))
                    {
                        unit.physicalSize = physicalSize.physicalSize;
                        unit.physicalSizeUser = physicalSize.physicalSizeUser;
                    }

                    AddUnit addUnit = new AddUnit(unitConverter, dictionary, AddUnit.AddUnitMode.addUnit, unit, connectionString, defaultDatabaseName);
                    addUnit.Owner = parent;

                    if (addUnit.ShowWindow(addUnit, out unit))// dodanie nowej jednostki
                    {
                        this.FillComboBoxUnit();
                        int index = unitNames.FindIndex(x => x[0] == unit.name);
                        cbUnit.SelectedIndex = index;
                    }
                    else cbUnit.SelectedIndex = lastUnitSelectedIndex;
                }
            }
            lastUnitSelectedIndex = cbUnit.SelectedIndex;
            TurnOnOffButtonEdit();
        }

        private void btnEdit_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            UnitConverter.unitType unit;
            // Looks up the full parameters of the selected unit by its key; when the lookup fails
            // nothing happens.
            if (unitConverter.TryGetUnitParameters(unitNames[cbUnit.SelectedIndex][0], out unit))
            {
                AddUnit addUnit = new AddUnit(unitConverter, dictionary, AddUnit.AddUnitMode.editUnit, unit, connectionString, defaultDatabaseName);
                addUnit.Owner = parent;

                if (addUnit.ShowWindow(addUnit, out unit))// dodanie zmian
                {
                    // An edit can move the unit to another size, so both lists are refilled and
                    // reselected by key.
                    this.FillComboBoxPhysicalSize();  // odświeżenie listy wielkości fizycznych
                    int indexPS = physicalSizeNames.FindIndex(x => x[0] == unit.physicalSize);
                    cbUnitPhysicalSize.SelectedIndex = indexPS;

                    this.FillComboBoxUnit();    // odświeżenie listy jednostki
                    int index = unitNames.FindIndex(x => x[0] == unit.name);
                    cbUnit.SelectedIndex = index;
                }
            }
        }

        private void TurnOnOffButtonEdit()
        {
            // Enabled only when both boxes have a selection and neither selected text is empty.
            if (cbUnitPhysicalSize.SelectedIndex == -1 || cbUnit.SelectedIndex == -1) btnEdit.IsEnabled = false;
            else
            {
                if ((string)cbUnitPhysicalSize.SelectedItem == "" || (string)cbUnit.SelectedItem == "") btnEdit.IsEnabled = false;
                else btnEdit.IsEnabled = true;
            }
        }

        public void FillComboBoxPhysicalSize()
        {
            if (physicalSizeNames == null) physicalSizeNames = new System.Collections.Generic.List<string[]>();
            physicalSizeNames.Clear();
            // The list is replaced by whatever GetPhysicalSizes returns, so the earlier Clear only
            // affects the old list.
            physicalSizeNames = unitConverter.GetPhysicalSizes();

            cbUnitPhysicalSize.Items.Clear();
            // Display text comes from ExcludeTranslation(user name, key), in the same order as
            // physicalSizeNames so indexes match.
            foreach (var unit in physicalSizeNames) cbUnitPhysicalSize.Items.Add(dictionary.ExcludeTranslation(unit[1], unit[0]));
            cbUnitPhysicalSize.Items.Add(dictionary.Translate("AddNew")); // Add new    
        }

        public void FillComboBoxUnit()
        {
            if (physicalSizeNames == null) physicalSizeNames = new System.Collections.Generic.List<string[]>();
            physicalSizeNames.Clear();
            // Refreshed here as well so that the selected index below refers to the current size
            // list.
            physicalSizeNames = unitConverter.GetPhysicalSizes();

            int index = cbUnitPhysicalSize.SelectedIndex;

            // With no size selected the unit list keeps its old items.
            if (index != -1)
            {
                if (unitNames != null) unitNames = null;
                unitNames = new System.Collections.Generic.List<string[]>();

                // Units are filtered by the selected size's key; unitNames is rebuilt so that item
                // i of cbUnit maps to unitNames[i].
                foreach (var units in unitConverter.GetFilteredUnitList(UnitConverter.FilterType.physicalSize, physicalSizeNames[index][0])) unitNames.Add(new string[] { units.name, units.nameUser });

                cbUnit.Items.Clear();
                foreach (var unit in unitNames)
                {
                    cbUnit.Items.Add(dictionary.ExcludeTranslation(unit[1], unit[0]));
                }
                cbUnit.Items.Add(dictionary.Translate("AddNew"));// Add new
            }
        }

        ///<summary>
        /// Zablokuj nazwę kanału. Nie da się edytować. !!! ważne w formularzu Channels
        /// </summary>
        public void LockChannelName()
        {
            tbName.IsEnabled = false;
        }

        ///<summary>
        /// Pobierz nazwę kanału
        /// </summary>
        public string GetChannelName() { return tbName.Text; }

        ///<summary>
        /// Ustaw nazwę kanału
        /// </summary>
        public void SetChannelName(string name) { tbName.Text = name; }

        ///<summary>
        /// Ustaw jednostkę kanału
        /// </summary>
        public void SetChannelUnit(UnitConverter.unitType unit)
        {
            FillComboBoxPhysicalSize();
            int indexPhysicalSize = physicalSizeNames.FindIndex(x => x[0] == unit.physicalSize);

            if (indexPhysicalSize != -1)
            {
                // The size is selected first: FillComboBoxUnit lists the units of the selected
                // size. Once cbUnitPhysicalSize's handler is attached, it refills them too.
                cbUnitPhysicalSize.SelectedIndex = indexPhysicalSize;
                FillComboBoxUnit();
                // If the unit is not in the size's list, the index is -1 and no unit is selected.
                int index = unitNames.FindIndex(x => x[0] == unit.name);
                if (index != -1) cbUnit.SelectedIndex = index;
            }
        }

        ///<summary>
        /// Zwraca wybraną jednostkę
        /// </summary>
        public string GetSelectedUnit()
        {
            // Returns the unit key from unitNames, not the displayed text, and "" when nothing is
            // selected.
            if (cbUnit.SelectedIndex != -1) return unitNames[cbUnit.SelectedIndex][0];
            else return "";
        }


        ///<summary>
        /// Filtruje znaki sprawdzając czy znak jest dozwolony
        /// </summary>
        private void tbName_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            // The text is rebuilt from the characters CheckIfCharAllowed accepts; if '?' were
            // rejected, "a?b" would become "ab". Assigning Text raises TextChanged again, but that
            // pass finds nothing to remove, and the caret goes to the end.
            string t = "";

            for (int i = 0; i < tbName.Text.Length; i++)
            {
                if (CheckSpelling.CheckIfCharAllowed(tbName.Text[i])) t += tbName.Text[i];
            }

            tbName.Text = t;
            tbName.CaretIndex = tbName.Text.Length;
        }

        private void tcTranslations_Loaded(object sender, RoutedEventArgs e)
        {
            // The translations tab is chosen by the index of the current language.
            tcTranslations.SelectedIndex = dictionary.GetLanguage();
        }

        private void rctColor_MouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // When color is off, clicking the swatch only checks the box; cbEnableColor_Changed
            // then opens the dialog.
            if (cbEnableColor.IsChecked == true) ChangeColor();
            else cbEnableColor.IsChecked = true;
        }

        private void ChangeColor()
        {
            System.Windows.Forms.ColorDialog cld = new System.Windows.Forms.ColorDialog();

            if (cld.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                // The WinForms dialog returns a System.Drawing color, converted here channel by
                // channel into a WPF color.
                var avalonColor = System.Windows.Media.Color.FromArgb(cld.Color.A, cld.Color.R, cld.Color.G, cld.Color.B);
                var myColor = new SolidColorBrush(avalonColor);
                rctColor.Fill = myColor;
                this.color = myColor;
            }
            else
            {
                // On cancel, if the swatch still has the Transparent brush (no color picked yet),
                // the box is unchecked again.
                if (rctColor.Fill == Brushes.Transparent) cbEnableColor.IsChecked = false;
            }
        }

        private void cbIsVisible_Changed(object sender, RoutedEventArgs e)
        {
            if (cbIsVisible.IsChecked == true) isVisible = true;
            else isVisible = false;
        }

        private void cbEnableColor_Changed(object sender, RoutedEventArgs e)
        {
            // Changes made before loading has finished, including the one from restoring the saved
            // color, are ignored.
            if (isLoaded)
            {
                if (cbEnableColor.IsChecked == true) ChangeColor();
                else
                {
                    // Unchecking clears both the swatch and the stored color, so color is null
                    // when no color is enabled.
                    rctColor.Fill = Brushes.Transparent;
                    color = null;
                }
            }
        }
    }

}
