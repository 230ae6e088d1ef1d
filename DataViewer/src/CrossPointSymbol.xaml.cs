using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace DataViewer
{
    /// <summary>
    /// Marker on the point of a series where the mouse crosses it in the chart
    /// </summary>
    public partial class CrossPointSymbol : UserControl
    {
        public CrossPointSymbol()
        {
            InitializeComponent();
        }

        public void Show(Point position, Brush color)
        {
            elPoint.Stroke = color;
            Margin = new Thickness(position.X - Width / 2, position.Y - Height / 2, 0, 0);
            Visibility = Visibility.Visible;
        }
    }
}
