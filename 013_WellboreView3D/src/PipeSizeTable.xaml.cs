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

            string lengthUnit = unitConverter.GetDefaultUnit("length");
            string weightUnit = unitConverter.GetDefaultUnit("linear mass");
            dgtcOD.Header = "OD [" + Convert(unitConverter, BottomHoleSettings.Units.CALC_INNER_DIAMETER_UNIT, ref lengthUnit) + "]";
            dgtcID.Header = "ID [" + lengthUnit + "]";
            dgtcWeight.Header = dictionary.Translate("Weight") + " [" + Convert(unitConverter, BottomHoleSettings.Units.CALC_LINEAR_WEIGHT_UNIT, ref weightUnit) + "]";
            string l = lengthUnit, w = weightUnit;
            dgPipes.ItemsSource = pipeSizes.PipeList.Select(p => new PipeRow()
            {
                Pipe = p,
                OD = ToUnit(unitConverter, p.OD, BottomHoleSettings.Units.CALC_INNER_DIAMETER_UNIT, l),
                ID = ToUnit(unitConverter, p.ID, BottomHoleSettings.Units.CALC_INNER_DIAMETER_UNIT, l),
                Weight = ToUnit(unitConverter, p.Weight, BottomHoleSettings.Units.CALC_LINEAR_WEIGHT_UNIT, w)
            }).ToList();
        }

        // the unit itself when both units are known, else the calculation unit
        private static string Convert(UnitConverter unitConverter, string calcUnit, ref string unit)
        {
            UnitConverter.unitType u;
            if (string.IsNullOrEmpty(unit) || !unitConverter.TryGetUnitParameters(unit, out u) || !unitConverter.TryGetUnitParameters(calcUnit, out u))
                unit = calcUnit;
            return unit;
        }

        private static double ToUnit(UnitConverter unitConverter, double value, string calcUnit, string unit)
        {
            UnitConverter.unitType from, to;
            if (unit == calcUnit || !unitConverter.TryGetUnitParameters(calcUnit, out from) || !unitConverter.TryGetUnitParameters(unit, out to))
                return value;
            return ConvertDouble.ToDouble(UnitConverter.CalculateValue(value, from.factor, from.offset, to.factor, to.offset), 4);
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
