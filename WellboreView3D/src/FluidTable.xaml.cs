/*
 * Loads the fluid table from the WellboreView data folder once, in the constructor, and offers
 * three filter entries whose index is kept in the shared BottomHoleSettings.
 * cbFilter_SelectionChanged writes each chosen index back to the settings and sets the grid's
 * items. ChooseFluid shows the dialog modally and hands out whatever btnOK_Click stored in
 * chosenFluid. Closing the window any other way leaves chosenFluid null, so the caller gets false.
 */
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using dravevo;

namespace WellboreView3D
{
    /// <summary>
    /// Fluid picker: the fluids of the fluid table (wv/fd.txt), shown all or only those described by
    /// rheology or by friction data (BottomHoleSettings.FluidTableFilter keeps the choice).
    /// </summary>
    public partial class FluidTable : Window
    {
        private dct.LngDictionary dictionary;
        private BottomHoleSettings bottomHoleSettings;
        private FluidTableType fluidTable;
        private FluidTableType.FluidType chosenFluid = null;

        public FluidTable(MainData mainData, dct.LngDictionary dictionary, BottomHoleSettings bottomHoleSettings)
        {
            this.dictionary = dictionary;
            this.bottomHoleSettings = bottomHoleSettings;
            InitializeComponent();

            dgtcDensity.Header = dictionary.Translate("Density") + " [" + BottomHoleSettings.Units.CALC_DENSITY_UNIT + "]";
            fluidTable = new FluidTableType(Path.Combine(mainData.mainDirectoryPath, Globals.WellboreViewDataFolder, Globals.FluidDataFilename));
            cbFilter.Items.Add(dictionary.Translate("All"));
            cbFilter.Items.Add(dictionary.Translate("RheologyData"));
            cbFilter.Items.Add(dictionary.Translate("FrictionData"));
            // A saved filter outside 0..2 falls back to 0 (All); for example, a stored 5 opens
            // with All.
            cbFilter.SelectedIndex = bottomHoleSettings.FluidTableFilter >= 0 && bottomHoleSettings.FluidTableFilter < 3 ? bottomHoleSettings.FluidTableFilter : 0;
        }

        /// <summary>
        /// Blocks until the dialog closes; false when no fluid was chosen.
        /// </summary>
        public bool ChooseFluid(out FluidTableType.FluidType fluid)
        {
            // chosenFluid is set only by btnOK_Click, so closing the window any other way returns
            // false.
            ShowDialog();
            fluid = chosenFluid;
            return fluid != null;
        }

        private void cbFilter_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            bottomHoleSettings.FluidTableFilter = cbFilter.SelectedIndex;
            // Any index other than 1 or 2, including -1, shows the whole table; the filtered views
            // are new lists built by ToList.
            if (cbFilter.SelectedIndex == 1)
                dgFluids.ItemsSource = fluidTable.Fluids.Where(x => x.Description == FluidTableType.FluidDescriptions.RheologyData).ToList();
            else if (cbFilter.SelectedIndex == 2)
                dgFluids.ItemsSource = fluidTable.Fluids.Where(x => x.Description == FluidTableType.FluidDescriptions.FrictionData).ToList();
            else
                dgFluids.ItemsSource = fluidTable.Fluids;
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            chosenFluid = dgFluids.SelectedItem as FluidTableType.FluidType;
            // With no row selected, the message is shown and the dialog stays open.
            if (chosenFluid == null)
            {
                MessageBox.Show(dictionary.Translate("NothingSelected"), dictionary.Translate("Fluids"));
                return;
            }
            Close();
        }
    }
}
