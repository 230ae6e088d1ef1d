/*
 * Loads the proppant table from the data folder and makes sure a "-" entry exists at its top. It
 * converts each proppant's bulk density into the settings' unit for the grid and binds the list to
 * it. ChooseProppant shows the window modally and returns whatever btnOK_Click stored before
 * closing. Closing the window any other way leaves the choice null.
 */
using System.IO;
using System.Windows;
using dravevo;

namespace WellboreView3D
{
    /// <summary>
    /// Proppant picker: the proppants of the proppant table (wv/pd.txt) with their bulk density in
    /// the unit of the settings, and the no-proppant entry "-" first.
    /// </summary>
    public partial class ProppantTable : Window
    {
        private dct.LngDictionary dictionary;
        /// <summary>
        /// Stays null until OK is pressed with a row selected, and that null makes ChooseProppant
        /// return false.
        /// </summary>
        private ProppantTableType.ProppantType chosenProppant = null;

        public ProppantTable(MainData mainData, dct.LngDictionary dictionary, BottomHoleSettings bottomHoleSettings)
        {
            this.dictionary = dictionary;
            InitializeComponent();

            ProppantTableType proppantTable = new ProppantTableType(Path.Combine(mainData.mainDirectoryPath, Globals.WellboreViewDataFolder, Globals.ProppantDataFilename));
            // The "-" entry is inserted only when no proppant by that name is found, so a table
            // that already has one gets no duplicate; index 0 puts it first in the grid.
            if (proppantTable.GetProppant("-") == null)
                proppantTable.Proppants.Insert(0, new ProppantTableType.ProppantType() { Name = "-" });

            // bulk density is stored in kg/m³
            string unit = bottomHoleSettings.units.BulkDensity;
            UnitConverter unitConverter = new UnitConverter(DB.GetConnectionString(mainData), mainData.SQLDatabaseName, nameof(UnitConverter));
            // Converting 0 only probes whether the settings' unit is reachable from the
            // calculation unit; if not, the values and the header both use the calculation unit,
            // so the numbers and the label agree.
            if (!unitConverter.TryCalculateValue(0, BottomHoleSettings.Units.CALC_MASS_CONCENTRATION, unit, out _)) unit = BottomHoleSettings.Units.CALC_MASS_CONCENTRATION;
            foreach (ProppantTableType.ProppantType p in proppantTable.Proppants)
            {
                // The success flag is ignored because the probe above already settled the unit
                // pair.
                unitConverter.TryCalculateValue(p.BulkDensity, BottomHoleSettings.Units.CALC_MASS_CONCENTRATION, unit, out double bulkDensity);
                // The converted value is written onto each freshly loaded proppant object, which
                // the grid column then shows.
                p.BulkDensityInSelectedUnit = ConvertDouble.ToDouble(bulkDensity, 3);
            }
            dgtcBulkDensity.Header = dictionary.Translate("BulkDensity") + " [" + unit + "]";
            dgProppants.ItemsSource = proppantTable.Proppants;
        }

        /// <summary>
        /// Blocks until the dialog closes; false when no proppant was chosen.
        /// </summary>
        public bool ChooseProppant(out ProppantTableType.ProppantType proppant)
        {
            ShowDialog();
            proppant = chosenProppant;
            return proppant != null;
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            // The cast yields null when nothing is selected, so the field is reset and a later
            // close still reports no choice.
            chosenProppant = dgProppants.SelectedItem as ProppantTableType.ProppantType;
            if (chosenProppant == null)
            {
                MessageBox.Show(dictionary.Translate("NothingSelected"), dictionary.Translate("Proppants"));
                return;
            }
            Close();
        }
    }
}
