/*
 * Lets the user pick a unit from the units file. The physical sizes fill a combo box, choosing one
 * refills the unit list, and OK or a double-click on a unit closes the window with that choice.
 * The list box rows and unitNames are filled together in the same order, so a list box index is
 * also an index into unitNames. Either ShowWindow shows the window modally and then turns the
 * selected row into unit parameters. Cancel, closing the window or having no selection returns
 * false.
 */
using dct;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace dravevo
{
    /// <summary>
    /// Unit picker: a physical size, then one of its units, from units\UnitConverter.txt.
    /// </summary>
    public partial class ChooseUnit : Window
    {
        private readonly LngDictionary dictionary;
        private readonly UnitConverter unitConverter;
        private readonly List<string[]> physicalSizes; // {name, translations}
        private List<string[]> unitNames = new List<string[]>(); // {name, translations} of the chosen physical size
        /// <summary>
        /// Set only when OK is taken with a unit selected. Cancel or closing the window leaves it
        /// false, so TryGetChosenUnit then returns false.
        /// </summary>
        private bool done = false;

        public ChooseUnit(MainData mainData, LngDictionary dictionary)
        {
            InitializeComponent();
            this.Resources = dictionary.SetLanguage();
            this.dictionary = dictionary;
            unitConverter = new UnitConverter(Path.Combine(mainData.mainDirectoryPath, mainData.unitsFolder, "UnitConverter.txt"));
            physicalSizes = unitConverter.GetPhysicalSizes();
            foreach (string[] physicalSize in physicalSizes) cbPhysicalSize.Items.Add(dictionary.ExcludeTranslation(physicalSize[1], physicalSize[0]));
        }

        // any unit; units = the units of its physical size
        public bool ShowWindow(Window owner, out UnitConverter.unitType unit, out List<string[]> units, out UnitConverter unitConverter)
        {
            unit = null;
            units = null;
            unitConverter = this.unitConverter;
            Owner = owner;
            ShowDialog();
            if (!TryGetChosenUnit(out unit)) return false;
            // units lists every unit of the chosen unit's physical size, so the caller can offer
            // the others of that size.
            units = unitConverter.GetUnitNames(unit.physicalSize);
            return true;
        }

        // a unit of the physical size, unit preselected
        public bool ShowWindow(Window owner, ref UnitConverter.unitType unit, string physicalSize)
        {
            Owner = owner;
            // Selecting the size here refills unitNames through cbPhysicalSize_SelectionChanged,
            // and the unit lookup two lines down needs that list. An unknown size gives -1, an
            // empty list and a window in which OK does nothing.
            cbPhysicalSize.SelectedIndex = physicalSizes.FindIndex(x => x[0] == physicalSize);
            cbPhysicalSize.IsEnabled = false;
            string unitName = unit == null ? null : unit.name;
            lbUnits.SelectedIndex = unitNames.FindIndex(x => x[0] == unitName);
            ShowDialog();
            if (!TryGetChosenUnit(out UnitConverter.unitType chosen)) return false;
            unit = chosen;
            return true;
        }

        private bool TryGetChosenUnit(out UnitConverter.unitType unit)
        {
            unit = null;
            // Also false when the selected name has no parameters in the converter.
            return done && lbUnits.SelectedIndex != -1 && unitConverter.TryGetUnitParameters(unitNames[lbUnits.SelectedIndex][0], out unit);
        }

        private void cbPhysicalSize_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            lbUnits.Items.Clear();
            unitNames = cbPhysicalSize.SelectedIndex == -1 ? new List<string[]>() : unitConverter.GetUnitNames(physicalSizes[cbPhysicalSize.SelectedIndex][0]);
            foreach (string[] unitName in unitNames) lbUnits.Items.Add(dictionary.ExcludeTranslation(unitName[1], unitName[0]));
        }

        private void lbUnits_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            btnOK_Click(sender, e);
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            if (lbUnits.SelectedIndex == -1) return;
            done = true;
            Close();
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
