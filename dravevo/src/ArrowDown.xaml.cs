/*
 * WPF user control whose constructor loads the visuals declared in its XAML markup.
 */
using System.Windows.Controls;

namespace dravevo
{
    public partial class ArrowDown : UserControl
    {
        public ArrowDown()
        {
            InitializeComponent();
        }
    }
}
