/*
 * A modal dialog that builds a preferred-crew list from a full crew list. ShowWindow copies the
 * caller's lists into two observable collections bound through DataContext, blocks in ShowDialog,
 * then reads the checkbox and the preferred collection back. The add and remove handlers edit
 * those collections from the selected list-box item, and OK or Close sets DialogResult to end the
 * modal loop.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;

namespace dravevo
{
    public partial class SelectPrefferedCrews : Window
    {
        public ObservableCollection<string> AllCrews { get; set; } = new ObservableCollection<string>();
        public ObservableCollection<string> PreferredCrews { get; set; } = new ObservableCollection<string>();

        public SelectPrefferedCrews()
        {
            InitializeComponent();
            // Binding to the window itself lets the XAML reach AllCrews and PreferredCrews.
            this.DataContext = this;
        }

        /// <summary>
        /// Показывает окно и возвращает результат в виде обновленных списков.
        /// </summary>
        /// <param name="allCrews">Полный список экипажей</param>
        /// <param name="preferredCrews">Предпочтительные экипажи</param>
        /// <param name="showAll">Состояние чекбокса "Показать все экипажи"</param>
        /// <returns>True если нажата OK, False при закрытии</returns>
        public bool ShowWindow(List<string> allCrews, bool showAll, List<string> preferredCrews, out bool showAllResult, out List<string> newPrefferredCrews)
        {
            CbShowAllCrews.IsChecked = showAll;

            // Clearing first drops items left over from an earlier fill, since the collections
            // belong to the window instance.
            AllCrews.Clear();
            foreach (var crew in allCrews)
                AllCrews.Add(crew);

            PreferredCrews.Clear();
            foreach (var crew in preferredCrews)
                PreferredCrews.Add(crew);

            bool? dialogResult = this.ShowDialog();

            // Outputs are set on either outcome, so only the return value tells whether they were
            // accepted.
            showAllResult = CbShowAllCrews.IsChecked == true;
            newPrefferredCrews = PreferredCrews.ToList();
            return dialogResult == true;
        }     

        private void AddPreferredCrew_Click(object sender, RoutedEventArgs e)
        {
            var selected = LbAllCrews.SelectedItem as string;
            if (string.IsNullOrEmpty(selected)) return;

            // Contains skips duplicates, so adding the same crew twice leaves one entry.
            if (!PreferredCrews.Contains(selected))
                PreferredCrews.Add(selected);
        }

        private void RemovePreferredCrew_Click(object sender, RoutedEventArgs e)
        {
            var selected = LbPreferredCrews.SelectedItem as string;
            if (string.IsNullOrEmpty(selected)) return;

            PreferredCrews.Remove(selected);
            // A removed crew goes back to AllCrews only when absent there; adding never takes
            // crews out of AllCrews.
            if (!AllCrews.Contains(selected))
                AllCrews.Add(selected);
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult closes the modal window and makes ShowDialog return true.
            this.DialogResult = true;
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }
    }
}
