using System.Windows.Controls;

namespace WellboreView3D
{
    /// <summary>
    /// Header of one additive above its columns in the pumping schedule grid: the additive's name
    /// and the units of concentration, rate, stage total and job total.
    /// </summary>
    public partial class ucGridHeader : UserControl
    {
        private string concentrationUnit = "", rateUnit = "", totalUnit = "";

        public ucGridHeader()
        {
            InitializeComponent();
        }

        public string Header
        {
            get { return tbHeader.Text; }
            set { tbHeader.Text = value; }
        }

        public string ConcentrationUnit
        {
            get { return concentrationUnit; }
            set { concentrationUnit = value; tbConcentration.Text = "Conc. [" + value + "]"; }
        }

        public string RateUnit
        {
            get { return rateUnit; }
            set { rateUnit = value; tbRate.Text = "Rate [" + value + "]"; }
        }

        public string TotalUnit
        {
            get { return totalUnit; }
            set
            {
                totalUnit = value;
                tbStageTotal.Text = "Stage [" + value + "]";
                tbJobTotal.Text = "Job [" + value + "]";
            }
        }
    }
}
