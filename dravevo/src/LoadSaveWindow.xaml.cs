/*
 * A dialog that saves the current settings files as a named folder, or picks a saved folder to
 * load. It runs in save mode unless ShowWindow switches it to load mode before it opens.
 * Window_Loaded reads every saved folder into saveList for the sortable list view. In save mode it
 * also sets the data-reader checkboxes from the temp folder's files and has CreateComments write a
 * numbered summary into the comments box. btnSave_Click copies the temp folder into the named
 * folder and may add a desktop shortcut. In load mode, LoadSettings fills loadList with the chosen
 * folder's file paths, which ShowWindow returns once the dialog closes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Controls;

namespace dravevo
{
    /// <summary>
    /// Interaction logic for LoadSaveWindow.xaml
    /// </summary>
    /// 
    public partial class LoadSaveWindow : Window
    {
        /// <summary>
        /// Translator for every caption and message in the window; its resources also replace the
        /// window resources in the constructor.
        /// </summary>
        dct.LngDictionary dictionary;
        private MainData mainData;
        /// <summary>
        /// Rows shown in lvSaveList, one per saved folder; null until Window_Loaded, which the sort
        /// handler checks for.
        /// </summary>
        private List<SaveType> saveList;
        /// <summary>
        /// Full paths of the files in the folder picked for loading; empty unless LoadSettings ran
        /// before the window closed.
        /// </summary>
        private List<string> loadList = new List<string>();
        /// <summary>
        /// Cleared only by ShowWindow; Window_Loaded, the list selection handler and double-click
        /// branch on it.
        /// </summary>
        bool openedAsSaveWindow = true;
        /// <summary>
        /// Temp folder whose files are summarised and copied on save; set in Window_Loaded, so it
        /// is empty before the window loads.
        /// </summary>
        string srcFolderPath = "";

        const string COMMENTS_FILENAME = "comments.txt";
        const string LOADDATA = "LoadData:";

        public LoadSaveWindow(MainData mainData, dct.LngDictionary dictionary)
        {
            this.dictionary = dictionary;
            this.mainData = mainData;
            InitializeComponent();
            this.Resources = dictionary.SetLanguage();
        }

        /// <summary>
        /// Puts the controls into load mode before ShowDialog, so Window_Loaded, which runs during
        /// ShowDialog, takes the load branch. It blocks until the window closes and returns
        /// loadList, which is empty if the user cancels.
        /// </summary>
        public List<string> ShowWindow()
        {
            openedAsSaveWindow = false;
            this.Title = dictionary.Translate("WindowTitleLoad");
            gbAll.Header = dictionary.Translate("Load");
            btnSave.Visibility = Visibility.Hidden;
            btnLoad.Visibility = Visibility.Visible;
            lblName.Content = dictionary.Translate("Name:");
            tbName.IsReadOnly = true;
            spAdditionalSettings.Visibility = Visibility.Hidden;
            Height = 520;
            ShowDialog();
            return loadList;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Adding the sort entries and setting index 0 raises cbSortBy_SelectionChanged while
            // saveList is still null, so that handler returns early; ReadSaveList then sorts
            // newest first to match index 0.
            srcFolderPath = Path.Combine(mainData.mainDirectoryPath, mainData.LSTempFolder);
            cbSortBy.Items.Add(dictionary.Translate("dateNewestFirst"));
            cbSortBy.Items.Add(dictionary.Translate("dateOldestFirst"));
            cbSortBy.Items.Add(dictionary.Translate("nameAbc..."));
            cbSortBy.Items.Add(dictionary.Translate("nameZyx..."));
            cbSortBy.SelectedIndex = 0;
            saveList = ReadSaveList();
            RefreshlvSaveList(saveList);

            if (openedAsSaveWindow)
            {
                // Counts every temp file and notes whether any name starts with "srv".
                int i = 0;
                bool dataReaderExists = false;
                foreach (string file in Directory.GetFiles(srcFolderPath))
                {
                    i++;
                    if (Path.GetFileName(file).StartsWith("srv"))
                        dataReaderExists = true;
                }
                if (dataReaderExists)
                {
                    // With an srv file plus at least one more file, the user may untick saving the
                    // data reader. If the srv file is the only file, the box is locked checked and
                    // limited access is locked off.
                    if (i > 1)
                    {
                        cbSaveDataReader.IsEnabled = true;
                        cbSaveDataReader.IsChecked = true;
                        cbCreateShortcut.IsChecked = true;
                        cbLimitedAccess.IsChecked = false;
                    }
                    else
                    {
                        cbSaveDataReader.IsEnabled = false;
                        cbSaveDataReader.IsChecked = true;
                        cbCreateShortcut.IsChecked = true;
                        cbLimitedAccess.IsEnabled = false;
                        cbLimitedAccess.IsChecked = false;
                    }
                }
                else
                {
                    // With no srv file, saving the data reader cannot be chosen; its checked state
                    // is left as it was.
                    cbSaveDataReader.IsEnabled = false;
                }

                // CreateComments reads cbSaveDataReader.IsChecked, so it has to run after the
                // checkbox states above are set.
                CreateComments();
            }
            else
                tbComments.IsReadOnly = true;
        }

        /// <summary>
        /// Builds the summary in four passes over the temp folder. It collects units from view
        /// files, then window titles, then units from srv files, then flags for other file kinds.
        /// The result overwrites tbComments, so text typed there is lost each time this runs.
        /// </summary>
        private void CreateComments()
        {
            List<string> dataReaderList = new List<string>();
            List<string> windowList = new List<string>();

            foreach (string path in Directory.GetFiles(srcFolderPath))
            {
                try
                {
                    string file = Path.GetFileName(path);
                    // First pass: for these view files, each channel whose unitConnection is not
                    // "DC" adds "unitNameUser (unitConnection)", skipping duplicates. A file that
                    // fails to deserialize is logged and skipped.
                    if (file.StartsWith("chv") || file.StartsWith("dgv") || file.StartsWith("gsv") || file.StartsWith("dtv") || file.StartsWith("bhc"))
                    {
                        LDData ldData = Serialization.DeserializeObject<LDData>(path);
                        string tittle = "";
                        tittle = ldData.WindowTitle;
                        if (ldData.channelList != null)
                        {
                            foreach (ChannelViewType channel in ldData.channelList)
                            {
                                if (channel.unitConnection != "DC")
                                {
                                    string unit = channel.unitNameUser + " (" + channel.unitConnection + ")";
                                    if (!dataReaderList.Exists(x => x == unit))
                                        dataReaderList.Add(unit);

                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    MyLog.Write(mainData, "LoadSaveWindow_WindowLoaded1: " + ex.Message);
                }
            }

            // Window titles are listed in the order returned by GetFilesOrderById. As in the
            // other passes, a failure in one file is logged and does not stop the others.
            foreach (string path in Serialization.GetFilesOrderById(srcFolderPath))
            {
                try
                {
                    string file = Path.GetFileName(path);
                    if (file.StartsWith("chv") || file.StartsWith("dgv") || file.StartsWith("gsv") || file.StartsWith("dtv") || file.StartsWith("bhc") || file.StartsWith("psc"))
                    {
                        LDData ldData = Serialization.DeserializeObject<LDData>(path);
                        windowList.Add(ldData.WindowTitle);
                    }
                    else if (file.StartsWith("wir"))
                    {
                        // The result is discarded, but a file that fails to deserialize throws
                        // here, so its label is not added.
                        Serialization.DeserializeObject<LDData>(path);
                        windowList.Add(dictionary.Translate("Wireline"));
                    }
                    else if (file.StartsWith("elv"))
                    {
                        Serialization.DeserializeObject<LDData>(path);
                        windowList.Add(dictionary.Translate("EventLogger"));
                    }
                }
                catch (Exception ex)
                {
                    MyLog.Write(mainData, "LoadSaveWindow_CreateComment1: " + ex.Message);
                }
            }

            LDData ldr;
            bool dataCreatorExists = false;
            bool dataSenderExists = false;
            bool flangeTorqueTestingExists = false;

            // Units from an srv file replace the channel units from the first pass. The list is
            // cleared before deserializing, so a failed srv file leaves it empty. With several srv
            // files, the last one read decides the list.
            if (cbSaveDataReader.IsChecked == true)
            {
                foreach (string file in Directory.GetFiles(srcFolderPath))
                {
                    try
                    {
                        if (Path.GetFileName(file).StartsWith("srv"))
                        {
                            dataReaderList.Clear();
                            ldr = Serialization.DeserializeObject<LDData>(file);
                            if (ldr.dataReaderSettings != null)
                            {
                                if (ldr.dataReaderSettings.unitList != null)
                                {
                                    foreach (UnitListType unit in ldr.dataReaderSettings.unitList)
                                    {
                                        if (unit.isSelected)
                                        {
                                            // Only selected units are listed, as the name from
                                            // ExcludeTranslation followed by the unit id in
                                            // brackets.
                                            string unitString = dictionary.ExcludeTranslation(unit.nameUser, unit.name) + " (" + unit.id + ")";
                                            if (!dataReaderList.Exists(x => x == unitString))
                                                dataReaderList.Add(unitString);
                                        }
                                    }
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        MyLog.Write(mainData, "LoadSaveWindow_CreateComment2: " + ex.Message);
                    }
                }
            }

            /// Data creator.
            foreach (string file in Directory.GetFiles(srcFolderPath))
            {
                try
                {
                    if (Path.GetFileName(file).StartsWith("dcr"))
                    {
                        dataCreatorExists = true;
                    }

                    if (Path.GetFileName(file).StartsWith("dsr"))
                    {
                        dataSenderExists = true;
                    }

                    if (Path.GetFileName(file).StartsWith("ftt"))
                    {
                        flangeTorqueTestingExists = true;
                    }

                }
                catch (Exception ex)
                {
                    MyLog.Write(mainData, "LoadSaveWindow_CreateComment3: " + ex.Message);
                }
            }

            // Sections are numbered by j only when present. Example: data reader checked with one
            // unit, a data creator file, and two windows gives "1." with one unit line, "2." for
            // the data creator, and "3." with two window lines. The data reader heading appears
            // whenever the box is checked, even with no units.
            string comments = "";
            int j = 1;
            if (cbSaveDataReader.IsChecked == true)
            {
                comments += j++ + ". " + dictionary.Translate("DataReader") + ":" + Environment.NewLine;
                for (int i = 0; i < dataReaderList.Count; i++)
                    comments += " - " + dataReaderList[i] + Environment.NewLine;
            }
            if (dataCreatorExists)
            {
                comments += j++ + ". " + dictionary.Translate("DataCreator") + Environment.NewLine;
            }
            if(dataSenderExists)
            {
                comments += j++ + ". " + dictionary.Translate("DataSender") + Environment.NewLine;
            }
            if (flangeTorqueTestingExists)
            {
                comments += j++ + ". " + dictionary.Translate("FlangeTorqueTestingTitle") + Environment.NewLine;
            }

            if (windowList.Count > 0)
            {
                comments += j++ + ". " + dictionary.Translate("Windows") + ":" + Environment.NewLine;
                for (int i = 0; i < windowList.Count; i++)
                    comments += " - " + windowList[i] + Environment.NewLine;
            }
            tbComments.Text = comments;
        }

        /// <summary>
        /// Deletes the desktop shortcut named after a save, if there is one.
        /// </summary>
        private void RemoveShortcut(string name)
        {
            string strPath = Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory);
            string strNameOfShortcut = name + ".lnk";
            string fullPath = System.IO.Path.Combine(strPath, strNameOfShortcut);

            if (System.IO.File.Exists(fullPath))
                System.IO.File.Delete(fullPath);
        }

        /// <summary>
        /// Creates the desktop shortcut through the Windows Script Host COM object. It targets
        /// DMS.exe next to the running assembly, with dms_icon.ico from its images folder. Any
        /// exception returns false, so btnSave_Click falls back to CreateShortcutOnDesktop1.
        /// </summary>
        private bool CreateShortcutOnDesktop2(string name, string arguments)
        {
            try
            {
                string strPath = Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory);
                string strNameOfShortcut = name + ".lnk";
                string fullPath = Path.Combine(strPath, strNameOfShortcut);
                // An old shortcut of the same name is deleted first, so the saved one is built
                // from scratch.
                if (File.Exists(fullPath))
                    File.Delete(fullPath);
                IWshRuntimeLibrary.WshShell shell = new IWshRuntimeLibrary.WshShell();

                IWshRuntimeLibrary.IWshShortcut shortcut = (IWshRuntimeLibrary.IWshShortcut)shell.CreateShortcut(fullPath);

                string strExcPath = Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);
                shortcut.IconLocation = Path.Combine(strExcPath, "images", "dms_icon.ico");
                shortcut.Arguments = arguments;
                shortcut.TargetPath = Path.Combine(new string[] { strExcPath + @"\DMS.exe" });
                shortcut.Save();

                return true;
            } catch
            {
                return false;
            }
            


        }
        /// <summary>
        /// Second way to make the shortcut, through Shell32: an empty file is created, opened as a
        /// shell link and filled in. It also sets the working directory to the executable's folder
        /// and uses goes.ico as the icon. An exception is shown in a message box and the method
        /// still returns true.
        /// </summary>
        private bool CreateShortcutOnDesktop1(string name, string arguments)
        {

            try
            {
                string strNameOfShortcut = name + ".lnk";
                string strPath = Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory);
                string fullPath = Path.Combine(strPath, strNameOfShortcut);
                //create a file first, as it cannot create a shortcut for a nonexistent file
                if (File.Exists(fullPath))
                    File.Delete(fullPath);
                File.WriteAllBytes(fullPath, new byte[0]);
                Shell32.Shell shell;
                Shell32.Folder folder;
                Shell32.FolderItem folderItem;

                shell = new Shell32.Shell();
                folder = shell.NameSpace(strPath);
                // The folder item is looked up by the shortcut's file name in the desktop
                // namespace, which is why the empty file must exist first.
                folderItem = folder.Items().Item(strNameOfShortcut);

                Shell32.ShellLinkObject link = (Shell32.ShellLinkObject)folderItem.GetLink;

                string strExePath = Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);
                link.Path = Path.Combine(new string[] { strExePath + @"\DMS.exe" });
                link.SetIconLocation(Path.Combine(strExePath, "images", "goes.ico"), 0);
                link.Arguments = arguments;
                link.WorkingDirectory = strExePath;
                Shell32.IShellLinkDual2 shellLinkDual2 = (Shell32.IShellLinkDual2)link;
                shellLinkDual2.Save(fullPath);

                return true;
            } catch(Exception ex)
            {
                MessageBox.Show(ex.Message);
                return true;
            }

        }
        /// <summary>
        /// Makes one SaveType per subfolder of LSFolder, dated by the folder's last write time and
        /// sorted newest first. Items counts .cfg files minus one, so a folder with 4 .cfg files
        /// shows 3. DataReaderInSettings is set when any file name starts with "srv".
        /// </summary>
        private List<SaveType> ReadSaveList()
        {
            List<SaveType> saveList = new List<SaveType>();
            var settingsDir = Path.Combine(mainData.mainDirectoryPath, mainData.LSFolder);
            var dirs = Directory.GetDirectories(settingsDir);
            foreach (var dir in dirs)
            {
                DirectoryInfo directoryInfo = new DirectoryInfo(dir);
                DateTime lastUpdated = directoryInfo.LastWriteTime;
                string commentPath = Path.Combine(mainData.mainDirectoryPath, mainData.LSFolder, dir, COMMENTS_FILENAME);

                int items = 0;
                bool dataReaderExists = false;
                foreach (string file in Directory.GetFiles(dir))
                {
                    string fileName = Path.GetFileName(file);
                    if (Path.GetExtension(fileName) == ".cfg")
                        items++;
                    if (fileName.StartsWith("srv"))
                        dataReaderExists = true;
                }
                saveList.Add(new SaveType
                {
                    Name = directoryInfo.Name,
                    Items = items - 1,
                    Date = lastUpdated,
                    DataReaderInSettings = dataReaderExists
                });
            }
            SortByDate(saveList, true);
            return saveList;
        }
        /// <summary>
        /// Rebuilds the list view from the saveList field; every caller passes that same list.
        /// </summary>
        private void RefreshlvSaveList(List<SaveType> _saveList)
        {
            lvSaveList.Items.Clear();
            foreach (SaveType save in saveList)
            {
                lvSaveList.Items.Add(save);
            }
        }

        /// <summary>
        /// True sorts newest first, false oldest first. Example: with saves dated March and
        /// January, true gives March then January, because the comparer returns 1, placing save1
        /// later, whenever save2 is at least as new.
        /// </summary>
        public void SortByDate(List<SaveType> list, bool neverFirst)
        {
            if (!neverFirst)
            {
                list.Sort(delegate (SaveType save1, SaveType save2)
                {
                    if (save1.Date >= save2.Date)
                        return 1;
                    else
                        return -1;
                });
            }
            else
            {
                list.Sort(delegate (SaveType save1, SaveType save2)
                {
                    if (save2.Date >= save1.Date)
                        return 1;
                    else
                        return -1;
                });
            }

        }

        /// <summary>
        /// string.CompareTo compares by the current culture, so letter order follows the user's
        /// locale.
        /// </summary>
        public void SortByName(List<SaveType> list, bool InABCDirection)
        {
            if (InABCDirection)
                list.Sort((save1, save2) => save1.Name.CompareTo(save2.Name));
            else
                list.Sort((save1, save2) => save2.Name.CompareTo(save1.Name));
        }
        private void cbSortBy_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (saveList == null)
                return;
            if (cbSortBy.SelectedIndex == -1)
                return;

            // Index order matches the entries added in Window_Loaded: newest, oldest, A to Z, Z to
            // A.
            switch (cbSortBy.SelectedIndex)
            {
                case 0:
                    SortByDate(saveList, true);
                    break;
                case 1:
                    SortByDate(saveList, false);
                    break;
                case 2:
                    SortByName(saveList, true);
                    break;
                case 3:
                    SortByName(saveList, false);
                    break;
                default:
                    cbSortBy.SelectedIndex = 1;
                    break;
            }
            RefreshlvSaveList(saveList);
        }

        private void Window_SizeChanged(object sender, SizeChangedEventArgs e)
        {

        }

        /// <summary>
        /// An empty or blank name is refused. An existing folder of that name is replaced only
        /// after the user answers Yes. Files have their attributes reset to Normal before deletion
        /// so read-only files can be removed, then the folder is deleted.
        /// </summary>
        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrWhiteSpace(tbName.Text))
            {
                MessageBox.Show(dictionary.Translate("EnterFileName!"), dictionary.Translate("Error!"));
            }
            else
            {
                var fileDir = Path.Combine(mainData.mainDirectoryPath, mainData.LSFolder, tbName.Text);
                int index = saveList.FindIndex(x => x.Name == tbName.Text);
                if (index != -1)
                {
                    var dialogResult = System.Windows.Forms.MessageBox.Show(dictionary.Translate("File") + " " + tbName.Text + " " + dictionary.Translate("alreadyExists.DoYouWantToReplaceIt?"), dictionary.Translate("Save"), System.Windows.Forms.MessageBoxButtons.YesNo);
                    if (dialogResult == System.Windows.Forms.DialogResult.No)
                    {
                        return;
                    }
                    var files = Directory.GetFiles(fileDir);
                    foreach (var file in files)
                    {
                        File.SetAttributes(file, FileAttributes.Normal);
                        File.Delete(file);
                    }
                    Directory.Delete(fileDir, true);
                }
                Directory.CreateDirectory(fileDir);

                foreach (string srcFile in Directory.GetFiles(srcFolderPath))
                {
                    // srv files are copied only when saving the data reader is checked; every
                    // other temp file is always copied.
                    if (!Path.GetFileName(srcFile).StartsWith("srv") || cbSaveDataReader.IsChecked == true)
                    {
                        string destFile = Path.GetFileName(srcFile);
                        File.Copy(srcFile, Path.Combine(fileDir, destFile), true);
                        // comments.txt is written inside the loop, so it is saved only if at least
                        // one file was copied.
                        if (!string.IsNullOrWhiteSpace(tbComments.Text))
                            File.WriteAllText(Path.Combine(fileDir, COMMENTS_FILENAME), tbComments.Text);
                    }
                }
                // Any old shortcut of this name is removed even when no new one is made, so
                // re-saving without a shortcut drops the old one.
                RemoveShortcut(tbName.Text);
                if (cbCreateShortcut.IsChecked == true && cbSaveDataReader.IsChecked == true)
                {
                    // Example arguments: the quoted "LoadData:" plus the save folder path, then "
                    // LimitedAccess" and the autostart constant when those boxes are checked. A
                    // shortcut is made only when both the shortcut and data reader boxes are
                    // checked.
                    string arguments = "\"LoadData:" + Path.Combine(mainData.mainDirectoryPath, mainData.LSFolder, tbName.Text) + "\"";
                    if (cbLimitedAccess.IsChecked == true)
                        arguments += " LimitedAccess";
                    if (cbAutostart.IsChecked == true)
                        arguments += " " + Constants.AUTOSTART;
                    if (!CreateShortcutOnDesktop2(tbName.Text, arguments))
                        CreateShortcutOnDesktop1(tbName.Text, arguments);
                }
                Close();
            }
        }

        private void tbName_PreviewKeyUp(object sender, System.Windows.Input.KeyEventArgs e)
        {

        }

        /// <summary>
        /// Strips forbidden characters and cuts the name to 40 characters. Setting Text raises this
        /// handler again, but the second pass finds nothing to change and stops.
        /// </summary>
        private void tbName_TextChanged(object sender, TextChangedEventArgs e)
        {
            string str = tbName.Text;
            int caretIndex = tbName.CaretIndex;

            str = CheckSpelling.RemoveForbiddenChars(str);
            if (str.Length > 40)
            {
                str = str.Remove(40, str.Length - 40);
            }
            if (str != tbName.Text)
            {
                tbName.Text = str;
                // The caret moves back one place, as for a single removed character. Example:
                // typing a forbidden character at position 5 leaves the caret at 6, which becomes
                // 5. If the old caret is past the new end, it goes to the end.
                if (caretIndex > 0)
                {
                    if (caretIndex <= tbName.Text.Length)
                    {
                        tbName.CaretIndex = caretIndex - 1;
                    }
                    else
                        tbName.CaretIndex = tbName.Text.Length;
                }
            }
        }

        private void lvSaveList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (lvSaveList.SelectedIndex == -1)
                return;
            btnRemove.IsEnabled = true;
            btnLoad.IsEnabled = true;
            SaveType saveType = lvSaveList.SelectedItem as SaveType;
            // Copying the name into tbName means a save after selecting an entry targets that
            // folder and asks to replace it.
            tbName.Text = saveType.Name;

            if (!openedAsSaveWindow)
            {
                // In load mode, the comments box shows the saved comments.txt, or is cleared when
                // the folder has none.
                var commentsPath = Path.Combine(mainData.mainDirectoryPath, mainData.LSFolder, saveType.Name, COMMENTS_FILENAME);
                if (File.Exists(commentsPath))
                    tbComments.Text = File.ReadAllText(commentsPath);
                else
                    tbComments.Text = "";
            }
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void btnLoad_Click(object sender, RoutedEventArgs e)
        {
            LoadSettings();
        }

        private void btnRemove_Click(object sender, RoutedEventArgs e)
        {
            // Works from the typed name, not the list selection. Nothing is deleted unless the
            // name matches a saved folder and the user answers Yes. The folder, with attributes
            // reset first, and any desktop shortcut of the same name are then removed.
            var fileDir = Path.Combine(mainData.mainDirectoryPath, mainData.LSFolder, tbName.Text);
            var tempDir = Path.Combine(mainData.mainDirectoryPath, mainData.LSTempFolder);
            int index = saveList.FindIndex(x => x.Name == tbName.Text);
            if (index != -1)
            {
                var dialogResult = System.Windows.Forms.MessageBox.Show(dictionary.Translate("DoYouWantToRemoveFile") + ": '" + tbName.Text + "'?", dictionary.Translate("RemoveFile"), System.Windows.Forms.MessageBoxButtons.YesNo);
                if (dialogResult == System.Windows.Forms.DialogResult.No)
                {
                    return;
                }
                var files = Directory.GetFiles(fileDir);
                foreach (var file in files)
                {
                    File.SetAttributes(file, FileAttributes.Normal);
                    File.Delete(file);
                }
                Directory.Delete(fileDir, true);

                string strPath = Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory);
                string strNameOfShortcut = tbName.Text + ".lnk";
                string fullPath = Path.Combine(strPath, strNameOfShortcut);
                if (File.Exists(fullPath))
                    File.Delete(fullPath);
                tbName.Text = "";
            }
            // The list is reread in every case, which empties the selection, so both buttons are
            // disabled afterwards.
            saveList = ReadSaveList();
            RefreshlvSaveList(saveList);

            btnRemove.IsEnabled = false;
            btnLoad.IsEnabled = false;
        }

        /// <summary>
        /// Collects the full path of every file in the selected save, comments.txt included, then
        /// closes so ShowWindow returns them.
        /// </summary>
        private void LoadSettings()
        {
            if (lvSaveList.SelectedIndex == -1)
                return;
            SaveType saveType = lvSaveList.SelectedItem as SaveType;
            var fileDir = Path.Combine(mainData.mainDirectoryPath, mainData.LSFolder, saveType.Name);
            loadList.Clear();
            foreach (string file in Directory.GetFiles(fileDir))
            {
                loadList.Add(file);
            }
            Close();
        }

        /// <summary>
        /// Double-click loads only in load mode; in save mode it just selects the entry.
        /// </summary>
        private void lvSaveList_MouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (!openedAsSaveWindow)
                LoadSettings();
        }

        private void tbName_PreviewTextInput(object sender, System.Windows.Input.TextCompositionEventArgs e)
        {
        }

        /// <summary>
        /// Rebuilds the summary because the data reader section depends on this checkbox; user
        /// edits in the comments box are replaced.
        /// </summary>
        private void cbSaveDataReader_Click(object sender, RoutedEventArgs e)
        {
            CreateComments();
        }
    }
    /// <summary>
    /// A row in the save list: Name is the folder name, Date its last write time, Items the .cfg
    /// count minus one, and DataReaderInSettings whether an srv file is present.
    /// </summary>
    public class SaveType
    {
        public string Name { get; set; }
        public int Items { get; set; }
        public DateTime Date { get; set; }
        public bool DataReaderInSettings { get; set; }
    }
}
