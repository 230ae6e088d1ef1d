using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using dravevo;

namespace WellboreView3D
{
    /// <summary>
    /// Editor of the additive list of a pumping schedule (unit, unit number, liquid or solid,
    /// number, name). The list is edited in place; two additives with the same unit, unit number,
    /// type and number are refused, since the schedule tells additives apart by these.
    /// </summary>
    public partial class Additives : Window
    {
        private List<PumpingScheduleType.AdditiveType> additives;
        private dct.LngDictionary dictionary;
        private bool done = false;

        public Additives()
        {
            InitializeComponent();
            dgcbUnit.ItemsSource = Enum.GetValues(typeof(PumpingScheduleType.AdditiveUnits));
            dgcbType.ItemsSource = Enum.GetValues(typeof(PumpingScheduleType.AdditiveTypes));
        }

        /// <summary>
        /// Blocks until the dialog closes; true after OK.
        /// </summary>
        public bool ShowWindow(List<PumpingScheduleType.AdditiveType> additives, dct.LngDictionary dictionary)
        {
            this.additives = additives;
            this.dictionary = dictionary;
            dgAdditives.ItemsSource = additives;
            ShowDialog();
            return done;
        }

        // a new additive gets the next free number of liquid additives of blender unit 1
        private void btnAdd_Click(object sender, RoutedEventArgs e)
        {
            PumpingScheduleType.AdditiveType additive = new PumpingScheduleType.AdditiveType();
            while (additives.Exists(x => x.Identifier == additive.Identifier)) additive.Id++;
            additives.Add(additive);
            dgAdditives.Items.Refresh();
        }

        private void btnRemove_Click(object sender, RoutedEventArgs e)
        {
            if (dgAdditives.SelectedItem is PumpingScheduleType.AdditiveType additive)
            {
                additives.Remove(additive);
                dgAdditives.Items.Refresh();
            }
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            // the edited cell, then its row
            dgAdditives.CommitEdit();
            dgAdditives.CommitEdit();
            if (additives.GroupBy(x => x.Identifier).Any(g => g.Count() > 1))
            {
                MessageBox.Show(dictionary.Translate("AdditiveDefinedTwice"), dictionary.Translate("Error"));
                return;
            }
            done = true;
            Close();
        }
    }
}
