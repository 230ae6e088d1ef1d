/*
 * WPF user control whose constructor builds its content from the paired XAML markup.
 */
using System.Windows.Controls;

namespace dravevo
{
    public partial class ArrowUp : UserControl
    {
        public ArrowUp()
        {
            InitializeComponent();
        }
    }
}
