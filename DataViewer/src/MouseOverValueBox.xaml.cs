using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace DataViewer
{
    /// <summary>
    /// Box beside the mouse in the chart with the time and the value of the series under it
    /// </summary>
    public partial class MouseOverValueBox : UserControl
    {
        public MouseOverValueBox()
        {
            InitializeComponent();
        }

        public void Show(string time, string value, Brush color, Point position)
        {
            tbTime.Text = time;
            tbValue.Text = value;
            tbValue.Foreground = color;
            Margin = new Thickness(position.X + 12, position.Y + 12, 0, 0);
            Visibility = Visibility.Visible;
        }
    }
}
