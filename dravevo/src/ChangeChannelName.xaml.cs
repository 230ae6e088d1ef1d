/*
 * Dialog for editing the translated names of one unit's channels, for a job chosen by the caller
 * within a database also chosen by the caller. On load it opens a DB for the selected database and
 * fills the unit combo box. Selecting a unit builds one editor row per channel. Filter,
 * select-all, replace and clear act on the visible rows, and the edit actions act only on rows
 * that are also selected. Edited rows are written back through UpdateDatabase on OK or Apply, or
 * when the unit drop-down opens and the user agrees to save. ShowWindow then reports whether that
 * save pass completed with at least one row written.
 */
using System.Collections.Generic;
using System.Windows;
using dct;

namespace dravevo
{
    /// <summary>
    /// Interaction logic for ChangeChannelName.xaml
    /// </summary>
    public partial class ChangeChannelName : Window
    {
        /// <summary>
        /// Indices into dbList and that entry's jobList, supplied by the caller; UpdateDatabase
        /// treats -1 as nothing selected and saves nothing.
        /// </summary>
        private int selectedDbIndex = -1;
        private int selectedJobIndex = -1;
        private List<DatabaseType> dbList;
        private MainData mainData;
        /// <summary>
        /// Connection created by GetDB when the window loads and reused from then on.
        /// </summary>
        DB db = null;
        private LngDictionary dictionary;
        /// <summary>
        /// Units last read by RefreshUnitList; cbUnit lists them in the same order, so
        /// cbUnit.SelectedIndex indexes this list.
        /// </summary>
        List<UnitType> units;
        /// <summary>
        /// Set only by UpdateDatabase after a save pass in which at least one row was written;
        /// handed back by ShowWindow.
        /// </summary>
        private bool translationsChanged = false;

        public ChangeChannelName(MainData mainData, List<DatabaseType> dbList, int selectedDbIndex, int selectedJobIndex, LngDictionary dictionary)
        {
            this.mainData = mainData;
            this.dbList = dbList;
            this.selectedDbIndex = selectedDbIndex;
            this.selectedJobIndex = selectedJobIndex;
            this.dictionary = dictionary;
            InitializeComponent();
        }

        /// <summary>
        /// ShowDialog blocks until the window closes, so the copied flag covers every save made
        /// while it was open.
        /// </summary>
        public void ShowWindow(out bool translationsChanged)
        {
            ShowDialog();
            translationsChanged = this.translationsChanged;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // GetDB returns true in both branches, so the error message and Close depend only on
            // whether db ends up null.
            if (GetDB(out db))
            {
                if (db != null)
                {
                    RefreshUnitList();
                    return;
                }
            }
            MessageBox.Show("Error DB!");
            Close();
        }

        /// <summary>
        /// Builds a connection string from the selected database's ip only while the field is null,
        /// and otherwise hands back the stored instance. Window_Loaded passes the field itself as
        /// the out argument, so the first call also stores it.
        /// </summary>
        private bool GetDB(out DB db)
        {
            if (this.db == null)
            {
                string connString = DB.GetConnectionString(dbList[selectedDbIndex].ip, this.mainData);
                db = new DB(connString, mainData);
                return true;
            }
            else
            {
                db = this.db;
                return true;
            }
        }

        private void RefreshUnitList()
        {
            cbUnit.Items.Clear();
            List<UnitType> units = db.ReadUnitList(dbList[selectedDbIndex].jobList[selectedJobIndex].identifier, dictionary);
            // The fresh list is stored in the shared job entry only when that entry has no units
            // yet, so a list already there is kept; RefreshChannelList and UpdateDatabase index
            // the stored list by cbUnit.SelectedIndex and rely on its order matching units.
            if (dbList[selectedDbIndex].jobList[selectedJobIndex].unitList.Count == 0) dbList[selectedDbIndex].jobList[selectedJobIndex].unitList = units;
            foreach (UnitType unit in units)
            {
                cbUnit.Items.Add(unit.nameUser);
            }
            this.units = units;
            // Setting SelectedIndex raises cbUnit_SelectionChanged, which loads the first unit's
            // channels.
            if (cbUnit.Items.Count > 0) cbUnit.SelectedIndex = 0;
        }

        private void cbUnit_DropDownOpened(object sender, System.EventArgs e)
        {
            // Unsaved edits are offered for saving before the user can switch units; if declined,
            // they are lost when the new selection rebuilds the rows.
            if (CheckIfChanged())
            {
                if (MyMessageBox.ShowWindow(this, dictionary.Translate("DoYouWantToSaveChanges?"), dictionary.Translate("Save")))
                {
                    UpdateDatabase();
                }
            }
        }

        private bool CheckIfChanged()
        {
            foreach (ucChangeChannelNameField unit in icChannels.Items)
            {
                if (unit.TextChangedFlag)
                {
                    return true;
                }
            }
            return false;
        }

        private void cbUnit_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            RefreshChannelList();
        }

        private void RefreshChannelList()
        {
            // Returns early before units has been read, and when the combo box has no selection,
            // which is the case while its items are cleared.
            if (units == null) return;
            if (cbUnit.SelectedIndex == -1) return;
            icChannels.Items.Clear();
            // Channels are read using the job identifier and the selected unit's connection value.
            List<ChannelType> channels = db.ReadChannelList(dbList[selectedDbIndex].jobList[selectedJobIndex].identifier, units[cbUnit.SelectedIndex].connection, dictionary);
            // Same rule as for units: the read list goes into the shared unit entry only if that
            // entry has no channels yet.
            if (dbList[selectedDbIndex].jobList[selectedJobIndex].unitList[cbUnit.SelectedIndex].channelList.Count == 0) dbList[selectedDbIndex].jobList[selectedJobIndex].unitList[cbUnit.SelectedIndex].channelList = channels;

            for (int i = 0; i < channels.Count; i++)
            {
                icChannels.Items.Add(new ucChangeChannelNameField(channels[i], dictionary));
            }
            // New rows start under the current show-hidden setting with nothing selected.
            ShowAll();
        }

        private void cbSellectAll_Click(object sender, RoutedEventArgs e)
        {
            foreach (ucChangeChannelNameField unit in icChannels.Items)
            {
                // Checking select-all selects every visible row; unchecking it deselects all rows,
                // and collapsed rows are always deselected.
                if (unit.Visibility == System.Windows.Visibility.Visible && cbSellectAll.IsChecked == true)
                    unit.IsSelected = true;
                else unit.IsSelected = false;
            }
        }

        private void tbFilter_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            // Filtering starts automatically from two characters, and shorter text restores the
            // full list. The text is then copied into the replace field so that a replace targets
            // what was filtered.
            if (tbFilter.Text.Length >= 2)
                Filter();
            else ShowAll();
            tbReplaceWhat.Text = tbFilter.Text;
        }

        private void btnFilter_Click(object sender, RoutedEventArgs e)
        {
            Filter();
        }

        /// <summary>
        /// A row matches when its original name or its new name contains the filter text, compared
        /// case-sensitively. A match also requires that the row's parameters leave it visible,
        /// unless hidden channels are shown. Matching rows become visible and selected; all others
        /// are collapsed and deselected.
        /// </summary>
        private void Filter()
        {
            if (string.IsNullOrWhiteSpace(tbFilter.Text)) return;
            bool hasNonSelected = true;
            foreach (ucChangeChannelNameField unit in icChannels.Items)
            {
                if ((unit.lblChannelName.Content.ToString().Contains(tbFilter.Text) || unit.tbNewName.Text.Contains(tbFilter.Text))
                    && (cbShowHiddenChannels.IsChecked == true || UnitList.GetVisibilityFromParameters(unit.Channel.Parameters)))
                {
                    unit.Visibility = System.Windows.Visibility.Visible;
                    unit.IsSelected = true;
                }
                else
                {
                    unit.Visibility = System.Windows.Visibility.Collapsed;
                    unit.IsSelected = false;
                }
                if (unit.Visibility == System.Windows.Visibility.Visible && unit.IsSelected == false) hasNonSelected = false;
            }
            // Each visible row was selected in the loop above, so select-all ends up checked after
            // any filter that runs.
            cbSellectAll.IsChecked = hasNonSelected;
        }

        /// <summary>
        /// Both fields must be non-blank. The first pass looks at visible, selected rows whose
        /// original name contains the text, and sets their new name to the original with the text
        /// replaced; for example, "Temp 1" with "Temp" replaced by "T" gives "T 1".
        /// </summary>
        private void btnReplaceWith_Click(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrWhiteSpace(tbReplaceWhat.Text)) return;
            if (string.IsNullOrWhiteSpace(tbReplaceWith.Text)) return;
            bool done = false;
            foreach (ucChangeChannelNameField unit in icChannels.Items)
            {
                if (unit.Visibility == System.Windows.Visibility.Visible)
                {
                    if (unit.IsSelected)
                    {
                        if (unit.lblChannelName.Content.ToString().Contains(tbReplaceWhat.Text))
                        {
                            unit.tbNewName.Text = unit.lblChannelName.Content.ToString().Replace(tbReplaceWhat.Text, tbReplaceWith.Text);
                            done = true;
                        }
                    }
                }
            }
            // Only when no original name matched does the second pass apply the replacement to the
            // new-name text the rows already hold.
            if (!done)
            {
                foreach (ucChangeChannelNameField unit in icChannels.Items)
                {
                    if (unit.Visibility == System.Windows.Visibility.Visible)
                    {
                        if (unit.IsSelected)
                        {
                            if (unit.tbNewName.Text.ToString().Contains(tbReplaceWhat.Text))
                            {
                                unit.tbNewName.Text = unit.tbNewName.Text.Replace(tbReplaceWhat.Text, tbReplaceWith.Text);
                                done = true;
                            }
                        }
                    }
                }
            }
        }

        private void btnShowAll_Click(object sender, RoutedEventArgs e)
        {
            ShowAll();
            // Emptying the filter raises tbFilter_TextChanged, which runs ShowAll again and clears
            // the replace field.
            tbFilter.Text = "";
        }

        /// <summary>
        /// A row is visible unless its parameters mark it hidden and show-hidden is unchecked;
        /// every row is deselected and select-all is unchecked.
        /// </summary>
        private void ShowAll()
        {
            foreach (ucChangeChannelNameField unit in icChannels.Items)
            {
                if (cbShowHiddenChannels.IsChecked == true || UnitList.GetVisibilityFromParameters(unit.Channel.Parameters)) unit.Visibility = System.Windows.Visibility.Visible;
                else
                    unit.Visibility = System.Windows.Visibility.Collapsed;
                unit.IsSelected = false;
                cbSellectAll.IsChecked = false;
            }
        }

        /// <summary>
        /// The table name comes from the job identifier and the selected unit's connection in the
        /// stored unit list. Each edited row's new translations are written to that table under the
        /// channel's name. The first failed update shows an error and stops, leaving later rows
        /// unwritten.
        /// </summary>
        private void UpdateDatabase()
        {
            if (cbUnit.SelectedIndex == -1) return;
            if (selectedDbIndex == -1) return;
            if (selectedJobIndex == -1) return;
            // Without stored units the SelectedIndex lookup below could not be done.
            if (dbList[selectedDbIndex].jobList[selectedJobIndex].unitList.Count == 0) return;
            string table = DB.GetChannelTableName(dbList[selectedDbIndex].jobList[selectedJobIndex].identifier, dbList[selectedDbIndex].jobList[selectedJobIndex].unitList[cbUnit.SelectedIndex].connection);
            bool done = false;
            foreach (ucChangeChannelNameField unit in icChannels.Items)
            {
                if (unit.TextChangedFlag)
                {
                    if (db != null)
                    {
                        if (db.UpdateTranslationInChannelNamesTable(table, unit.Channel.name, unit.GetNewTranslations()))
                        {
                            // Called only after the update for this row reported success.
                            unit.SavedChanges();
                            done = true;
                        }
                        else
                        {
                            MessageBox.Show(dictionary.Translate("Error!"), dictionary.Translate("SaveChanges"));
                            return;
                        }
                    }
                }
            }
            if (done) translationsChanged = true;
        }

        /// <summary>
        /// OK writes pending edits and then closes, even if a write failed; Cancel closes without
        /// writing or asking.
        /// </summary>
        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            if (CheckIfChanged())
            {
                UpdateDatabase();
            }
            Close();
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void btnClear_Click(object sender, RoutedEventArgs e)
        {
            foreach (ucChangeChannelNameField unit in icChannels.Items)
            {
                // Only rows that are both visible and selected have their new name emptied.
                if (unit.Visibility == System.Windows.Visibility.Visible && unit.IsSelected)
                    unit.tbNewName.Text = "";
            }
        }

        private void cbShowHiddenChannels_Click(object sender, RoutedEventArgs e)
        {
            // Toggling show-hidden reapplies visibility to all rows and drops the selection; an
            // active filter is not reapplied.
            ShowAll();
        }

        /// <summary>
        /// Same save as OK, but the window stays open.
        /// </summary>
        private void btnApply_Click(object sender, RoutedEventArgs e)
        {
            if (CheckIfChanged())
            {
                UpdateDatabase();
            }
        }
    }
}
