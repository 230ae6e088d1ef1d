using System.Windows.Controls;

namespace WellboreView3D
{
    /// <summary>
    /// Header of one additive above its columns in the pumping schedule grid: the additive's name
    /// and the units of concentration, rate, stage total and job total.
    /// </summary>
    public partial class ucGridHeader : UserControl
    {
        public ucGridHeader()
        {
            InitializeComponent();
        }

        public string Header
        {
            set { tbHeader.Text = value; }
        }

        public string ConcentrationUnit
        {
            set { tbConcentration.Text = ColumnText("Concentration", value); }
        }

        public string RateUnit
        {
            set { tbRate.Text = ColumnText("Rate", value); }
        }

        public string TotalUnit
        {
            set
            {
                tbStageTotal.Text = ColumnText("StageTotal", value);
                tbJobTotal.Text = ColumnText("JobTotal", value);
            }
        }

        // the column's name from the language dictionary (the application's resources) and its unit
        private string ColumnText(string key, string unit)
        {
            return (TryFindResource(key) as string ?? key) + " [" + unit + "]";
        }
    }
}
