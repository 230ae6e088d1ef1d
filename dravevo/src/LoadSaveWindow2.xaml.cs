/*
 * Lets the user pick a named save file in one directory, either to load a DMSSaves object from it
 * or to write the current one to it, in a modal window whose layout switches on LsOption.
 * Window_Loaded builds the file list from the directory, and the sort box and list view redraw it
 * from the shared saveList field. Selecting an entry copies its name into tbName, and the load,
 * remove and save handlers all build their path from that text plus ".cfg". ShowWindow blocks
 * until the window closes and then returns dsData, which only a load replaces.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using dct;
using MessageBox = System.Windows.Forms.MessageBox;

namespace dravevo
{
    public partial class LoadSaveWindow2 : Window
    {
        public enum LsOption : int
        {
            Load,
            Save
        }
        /// <summary>
        /// Supplies the translated UI strings and the window's resource dictionary.
        /// </summary>
        LngDictionary dictionary;

        string directory;
        /// <summary>
        /// Shared by the sort, remove and save handlers; it stays null until Window_Loaded reads
        /// the directory, and cbSortBy_SelectionChanged checks for that.
        /// </summary>
        List<SaveType> saveList = null;
        /// <summary>
        /// Set true only by btnLoad_Click, so ShowWindow(out done) can tell a load apart from a
        /// save, a cancel or a closed window.
        /// </summary>
        private bool done = false;
        LsOption lsoption;

        /// <summary>
        /// Holds the data passed in for saving, or the object read by a load; ShowWindow returns
        /// it.
        /// </summary>
        DMSSaves dsData;

        public LoadSaveWindow2(
            LsOption lsoption,
            DMSSaves dsData,
            LngDictionary dictionary,
            string directory)
        {
            this.dictionary = dictionary;
            this.directory = directory;
            this.lsoption = lsoption;
            this.dsData = dsData;

            InitializeComponent();

            this.Resources = dictionary.SetLanguage();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            if (lsoption == LsOption.Load)
            {
                Title = dictionary.Translate("Load");
                gbAll.Header = dictionary.Translate("Load");

                lblName.Content = dictionary.Translate("Name:");
                // In Load mode the name can only come from a list selection, not from typing.
                tbName.IsReadOnly = true;

                btnLoad.Visibility = Visibility.Visible;
                btnSave.Visibility = Visibility.Hidden;
            }
            else
            {
                Title = dictionary.Translate("Save");
                gbAll.Header = dictionary.Translate("Save");

                btnLoad.Visibility = Visibility.Hidden;
                btnSave.Visibility = Visibility.Visible;
            }

            // Creating the directory first keeps Directory.GetFiles in ReadSaveList from throwing
            // on a first run.
            if (!Directory.Exists(directory)) Directory.CreateDirectory(directory);

            cbSortBy.Items.Add(dictionary.Translate("dateNewestFirst"));
            cbSortBy.Items.Add(dictionary.Translate("dateOldestFirst"));
            cbSortBy.Items.Add(dictionary.Translate("nameAbc..."));
            cbSortBy.Items.Add(dictionary.Translate("nameZyx..."));
            // Setting this raises cbSortBy_SelectionChanged while saveList is still null, so that
            // handler returns early; ReadSaveList applies the same newest-first order itself.
            cbSortBy.SelectedIndex = 0;

            saveList = ReadSaveList();
            RefreshlvSaveList(saveList);
        }

        public DMSSaves ShowWindow()
        {
            // ShowDialog blocks until a button handler or the user closes the window.
            ShowDialog();
            Close();
            return dsData;
        }

        /// <summary>
        /// done comes back true only after a load; otherwise the returned object is the one passed
        /// to the constructor.
        /// </summary>
        public DMSSaves ShowWindow(out bool done)
        {
            ShowDialog();
            Close();
            done = this.done;
            return dsData;
        }

        List<SaveType> ReadSaveList()
        {
            List<SaveType> saveList = new List<SaveType>();

            // Every file in the directory becomes an entry, whatever its extension; the name drops
            // the extension and the date is the last write time.
            string[] files = Directory.GetFiles(directory);
            foreach (string file in files)
            {
                FileInfo fi = new FileInfo(file);
                saveList.Add(new SaveType()
                {
                    Name = Path.GetFileNameWithoutExtension(file),
                    Date = fi.LastWriteTime
                });
            }

            // Newest first, matching the sort box's default index 0.
            SortByDate(saveList, true);
            return saveList;
        }

        /// <summary>
        /// Clears the list view and re-adds the saveList field's entries in their current order, so
        /// it has to run after any sort or change to that list.
        /// </summary>
        void RefreshlvSaveList(List<SaveType> _saveList)
        {
            lvSaveList.Items.Clear();
            foreach (SaveType save in this.saveList)
            {
                lvSaveList.Items.Add(save);
            }
        }

        /// <summary>
        /// Sorts in place; with newerFirst true, a save written later compares as smaller and lands
        /// first.
        /// </summary>
        public void SortByDate(List<SaveType> list, bool newerFirst)
        {
            if (!newerFirst)
            {
                list.Sort(new Comparison<SaveType>((save1, save2) =>
                {
                    if (save1.Date >= save2.Date) return 1;
                    else return -1;
                }));
            }
            else
            {
                list.Sort(new Comparison<SaveType>((save1, save2) =>
                {
                    if (save2.Date >= save1.Date) return 1;
                    else return -1;
                }));
            }
        }

        /// <summary>
        /// Uses string.CompareTo, so the order follows the current culture's comparison rules.
        /// </summary>
        public void SortByName(List<SaveType> list, bool InABCDirection)
        {
            if (InABCDirection)
                list.Sort(new Comparison<SaveType>((save1, save2) =>
                {
                    return save1.Name.CompareTo(save2.Name);
                }));
            else
                list.Sort(new Comparison<SaveType>((save1, save2) =>
                {
                    return save2.Name.CompareTo(save1.Name);
                }));
        }

        private void cbSortBy_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (saveList == null) return;
            if (cbSortBy.SelectedIndex == -1) return;

            // Indices follow the order the items were added in Window_Loaded: 0 newest, 1 oldest,
            // 2 A to Z, 3 Z to A.
            switch (cbSortBy.SelectedIndex)
            {
                case 0:
                    SortByDate(saveList, true); break;
                case 1:
                    SortByDate(saveList, false); break;
                case 2:
                    SortByName(saveList, true); break;
                case 3:
                    SortByName(saveList, false); break;
                default:
                    cbSortBy.SelectedIndex = 1; break;
            }

            RefreshlvSaveList(saveList);
        }

        private void btnRemove_Click(object sender, RoutedEventArgs e)
        {
            SaveType save = lvSaveList.SelectedItem as SaveType;
            // The path comes from the name box, which lvSaveList_SelectionChanged fills from the
            // selected entry.
            string filename = Path.Combine(directory, tbName.Text + ".cfg");

            DialogResult dialogResult = System.Windows.Forms.MessageBox.Show(
                dictionary.Translate("DoYouWantToRemoveFile") + ": '" + tbName.Text + "'?", 
                dictionary.Translate("RemoveFile"),
                MessageBoxButtons.YesNo);

            if (dialogResult == System.Windows.Forms.DialogResult.No)
            {
                return;
            }
            
            // The entry is removed from both the visible list and saveList, so a later re-sort
            // redraws without it.
            saveList.Remove(save);
            lvSaveList.Items.Remove(lvSaveList.SelectedItem);
            File.Delete(filename);
            tbName.Text = "";
        }

        private void btnLoad_Click(object sender, RoutedEventArgs e)
        {
            // Loading needs a selected entry, but the path is still built from tbName.
            if (lvSaveList.SelectedIndex == -1) return;

            SaveType save = lvSaveList.SelectedItem as SaveType;
            string filename = Path.Combine(directory, tbName.Text + ".cfg");

            // The deserialized object replaces dsData and is what ShowWindow returns.
            dsData = Serialization.DeserializeObject<DMSSaves>(filename);

            done = true;
            Close();
        }

        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            // Exact, case-sensitive match against the entries read when the window loaded.
            int id = saveList.FindIndex(x => x.Name == tbName.Text);
            if (id != -1)
            {
                DialogResult dialogResult = System.Windows.Forms.MessageBox.Show(
                    dictionary.Translate("File") + " " + tbName.Text + " " + dictionary.Translate("alreadyExists.DoYouWantToReplaceIt?"),
                    dictionary.Translate("Save"),
                    MessageBoxButtons.YesNo);

                if (dialogResult == System.Windows.Forms.DialogResult.No)
                {
                    return;
                }

                string filename = Path.Combine(directory, tbName.Text + ".cfg");
                // The old file is deleted before SaveAndClose writes the new one.
                if (File.Exists(filename)) File.Delete(filename);

                SaveAndClose();
            }
            SaveAndClose();
        }

        void SaveAndClose()
        {
            string filename = "";
            // An empty name writes nothing but still closes the window.
            if (!string.IsNullOrEmpty(tbName.Text))
            {
                filename = Path.Combine(directory, tbName.Text + ".cfg");
                Serialization.SerializeObject(filename, dsData);
            }
            Close();
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void lvSaveList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Ignores the deselection raised when an item is removed or the list is cleared.
            if (lvSaveList.SelectedIndex == -1) return;
            btnRemove.IsEnabled = true;
            btnLoad.IsEnabled = true;
            SaveType save = lvSaveList.SelectedItem as SaveType;
            // Filling tbName makes load, remove and save act on this entry.
            tbName.Text = save.Name;
        }

        /// <summary>
        /// Runs on every edit, including the one it causes itself by assigning tbName.Text; that
        /// second run finds nothing to change and stops.
        /// </summary>
        private void tbName_TextChanged(object sender, TextChangedEventArgs e)
        {
            string name = tbName.Text;
            int sel_start = tbName.CaretIndex;
            // Strips whatever CheckSpelling.RemoveForbiddenChars drops, then cuts the name to 40
            // characters.
            name = CheckSpelling.RemoveForbiddenChars(name);

            if (name.Length > 40)
            {
                name = name.Remove(40, name.Length - 40);
            }

            if (name != tbName.Text)
            {
                tbName.Text = name;
                // If a paste pushed the caret past the cut, say to 45, it goes to the end at 40;
                // otherwise it steps back one, e.g. from 6 to 5 when a single forbidden character
                // typed at index 5 is removed.
                if (sel_start > tbName.Text.Length)
                {
                    tbName.CaretIndex = tbName.Text.Length;
                }
                else tbName.CaretIndex = Math.Max(0, sel_start - 1);
            }
                

            // Saving needs a non-empty name.
            if (tbName.Text.Length > 0) btnSave.IsEnabled = true;
            else btnSave.IsEnabled = false;

        }
    }
}
