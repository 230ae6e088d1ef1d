using System.IO;
using System.Linq;
using System.Windows;
using dravevo;

namespace WellboreView3D
{
    /// <summary>
    /// Pipe picker: the pipes of the tubular table (wv/td.txt) with OD, ID and weight in the
    /// default length and linear mass units of the unit converter.
    /// </summary>
    public partial class PipeSizeTable : Window
    {
        // one grid row: the pipe and its sizes in the shown units
        public class PipeRow
        {
            public PipeSizes.PipeSizeType Pipe { get; set; }
            public double OD { get; set; }
            public double ID { get; set; }
            public double Weight { get; set; }
        }

        private dct.LngDictionary dictionary;
        private PipeSizes.PipeSizeType chosenPipe = null;

        public PipeSizeTable(MainData mainData, dct.LngDictionary dictionary, UnitConverter unitConverter)
        {
            this.dictionary = dictionary;
            InitializeComponent();

            PipeSizes pipeSizes = new PipeSizes();
            pipeSizes.ReadFromFile(Path.Combine(mainData.mainDirectoryPath, Globals.WellboreViewDataFolder, Globals.TubularDataFilename));

            string lengthUnit = ShownUnit(unitConverter, BottomHoleSettings.Units.CALC_INNER_DIAMETER_UNIT, unitConverter.GetDefaultUnit("length"));
            string weightUnit = ShownUnit(unitConverter, BottomHoleSettings.Units.CALC_LINEAR_WEIGHT_UNIT, unitConverter.GetDefaultUnit("linear mass"));
            dgtcOD.Header = "OD [" + lengthUnit + "]";
            dgtcID.Header = "ID [" + lengthUnit + "]";
            dgtcWeight.Header = dictionary.Translate("Weight") + " [" + weightUnit + "]";
            dgPipes.ItemsSource = pipeSizes.PipeList.Select(p => new PipeRow()
            {
                Pipe = p,
                OD = ToUnit(unitConverter, p.OD, BottomHoleSettings.Units.CALC_INNER_DIAMETER_UNIT, lengthUnit),
                ID = ToUnit(unitConverter, p.ID, BottomHoleSettings.Units.CALC_INNER_DIAMETER_UNIT, lengthUnit),
                Weight = ToUnit(unitConverter, p.Weight, BottomHoleSettings.Units.CALC_LINEAR_WEIGHT_UNIT, weightUnit)
            }).ToList();
        }

        // the unit when values of the calculation unit convert into it, else the calculation unit
        private static string ShownUnit(UnitConverter unitConverter, string calcUnit, string unit)
        {
            return unitConverter.TryCalculateValue(0, calcUnit, unit, out _) ? unit : calcUnit;
        }

        private static double ToUnit(UnitConverter unitConverter, double value, string calcUnit, string unit)
        {
            unitConverter.TryCalculateValue(value, calcUnit, unit, out double converted);
            return ConvertDouble.ToDouble(converted, 4);
        }

        /// <summary>
        /// Blocks until the dialog closes; false when no pipe was chosen.
        /// </summary>
        public bool ShowWindow(out PipeSizes.PipeSizeType pipe)
        {
            ShowDialog();
            pipe = chosenPipe;
            return pipe != null;
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            PipeRow row = dgPipes.SelectedItem as PipeRow;
            if (row == null)
            {
                MessageBox.Show(dictionary.Translate("NothingSelected"), dictionary.Translate("PipeSizes"));
                return;
            }
            chosenPipe = row.Pipe;
            Close();
        }
    }
}
