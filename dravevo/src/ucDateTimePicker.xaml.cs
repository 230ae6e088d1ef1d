/*
 * Code-behind for a date-time picker control; it only loads the XAML layout and adds no logic.
 */
using System.Windows;
using System.Windows.Controls;

namespace dravevo
    {
    /// <summary>
    /// Interaction logic for ucDateTimePicker.xaml
    /// </summary>
    public partial class ucDateTimePicker : UserControl
        {
        public ucDateTimePicker()
            {
            InitializeComponent();
            }
        }
    }
