/*
 * Lets the user build a new channel list or edit an existing one, with each channel shown as an
 * EditChannelField row in lvChannelList carrying a name, unit, per-language translations,
 * visibility and color. The constructor used and Window_Loaded choose the starting rows: an empty
 * list, a count of generated numbered channels, a supplied list with a fixed count, or a list read
 * from file. Rows are built on a background thread that hands each one to the UI dispatcher, and
 * each row's allLoaded event stores a serialized snapshot in oldData. On OK, CheckData validates
 * the rows and CreateData serializes them one line per channel. The text is written only when it
 * differs from the snapshot or the file is missing, and only if the user confirms; ShowWindow then
 * reports whether a file was written.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.IO;
using System.Collections.Generic;
using System;
using System.Threading;
using System.Text;
using System.Linq;

namespace dravevo
{
    /// <summary>
    /// Interaction logic for AddEditChannelList.xaml
    /// </summary>
    public partial class AddEditChannelList : Window
    {

        /// <summary>
        /// True when creating a new list: it keeps the filename box editable and makes CheckData
        /// reject a name whose ".txt" file already exists.
        /// </summary>
        bool addNew = false;
        /// <summary>
        /// Kept in sync with tbFilename and may lack the ".txt" extension until btnOK_Click appends
        /// it before writing.
        /// </summary>
        string channelListFilename = "";
        string channelListsDirectory = "";
        dct.LngDictionary dictionary;
        UnitConverter unitConverter;
        string defaultDatabaseName = "";
        /// <summary>
        /// Stays null unless the third constructor supplies it; Window_Loaded fills it with an
        /// empty, generated or file-read list.
        /// </summary>
        List<ChannelListType> channelList = null;
        /// <summary>
        /// Any channel name starting with this prefix is treated as a default name and renumbered
        /// by RefreshIds.
        /// </summary>
        const string DEFAULT_CHANNEL_NAME = "Channel ";
        /// <summary>
        /// Serialized snapshot taken after loading; while it is still empty, any valid data at OK
        /// counts as changed.
        /// </summary>
        string oldData = "";
        string connectionString = "";
        bool channelListCreated = false;
        /// <summary>
        /// The value -1 means no default channels are generated; any other value makes
        /// Window_Loaded create that many.
        /// </summary>
        int numberOfChannels = -1;
        /// <summary>
        /// Stops lvChannelList_SelectionChanged from re-enabling Remove when the channel count must
        /// stay fixed.
        /// </summary>
        bool fixedChannelCount = false;

        /// <summary>
        /// Create new channels within set number of channels. Channels are named "Channel" + index suffix.
        /// </summary>
        /// <param name="addNew"></param>
        /// <param name="channelListsDirectory"></param>
        /// <param name="channelListFilename"></param>
        /// <param name="dictionary"></param>
        /// <param name="connectionString"></param>
        /// <param name="defaultDatabaseName"></param>
        /// <param name="numberOfChannels"></param>
        public AddEditChannelList(bool addNew, string channelListsDirectory, string channelListFilename, dct.LngDictionary dictionary, string connectionString, string defaultDatabaseName, int numberOfChannels)
        {
            InitializeComponent();
            this.dictionary = dictionary;
            // Replaces the window's resources with those of the current language, so translated
            // texts are in place before loading.
            Resources = dictionary.SetLanguage();
            this.addNew = addNew;
            this.channelListFilename = channelListFilename;
            this.channelListsDirectory = channelListsDirectory;
            this.connectionString = connectionString;
            this.defaultDatabaseName = defaultDatabaseName;
            // Even with addNew true, a count other than -1 sends Window_Loaded into the generating
            // branch with the filename box disabled, while CheckData still performs the existence
            // check.
            this.numberOfChannels = numberOfChannels;
        }

        /// <summary>
        /// Create a new channel list - send addNew for creation of new list.
        /// </summary>
        /// <param name="addNew"></param>
        /// <param name="channelListsDirectory"></param>
        /// <param name="channelListFilename"></param>
        /// <param name="dictionary"></param>
        /// <param name="connectionString"></param>
        /// <param name="defaultDatabaseName"></param>
        public AddEditChannelList(bool addNew, string channelListsDirectory, string channelListFilename, dct.LngDictionary dictionary, string connectionString, string defaultDatabaseName)
        {
            // Leaves numberOfChannels at -1 and channelList null, so with addNew false
            // Window_Loaded reads the list from the file.
            InitializeComponent();
            this.dictionary = dictionary;
            Resources = dictionary.SetLanguage();
            this.addNew = addNew;
            this.channelListFilename = channelListFilename;
            this.channelListsDirectory = channelListsDirectory;
            this.connectionString = connectionString;
            this.defaultDatabaseName = defaultDatabaseName;
        }

        /// <summary>
        /// Create a window with channels from channelList.
        /// </summary>
        /// <param name="addNew"></param>
        /// <param name="channelListsDirectory"></param>
        /// <param name="channelListFilename"></param>
        /// <param name="dictionary"></param>
        /// <param name="connectionString"></param>
        /// <param name="defaultDatabaseName"></param>
        /// <param name="channelList"></param>
        public AddEditChannelList(bool addNew, string channelListsDirectory, string channelListFilename, dct.LngDictionary dictionary, string connectionString, string defaultDatabaseName, List<ChannelListType> channelList)
        {
            InitializeComponent();
            this.dictionary = dictionary;
            Resources = dictionary.SetLanguage();
            this.addNew = addNew;
            this.channelListFilename = channelListFilename;
            this.channelListsDirectory = channelListsDirectory;
            this.connectionString = connectionString;
            this.defaultDatabaseName = defaultDatabaseName;
            this.channelList = channelList;
            // With a supplied list the count is fixed: Add and Remove start disabled, and
            // fixedChannelCount keeps Remove off after later selections.
            btnAdd.IsEnabled = false;
            fixedChannelCount = true;
            btnRemove.IsEnabled = false;
        }

        /// <summary>
        /// Blocks until the dialog closes and returns true only if btnOK_Click wrote the file.
        /// </summary>
        public bool ShowWindow()
        {
            ShowDialog();
            return channelListCreated;
        }

        /// <summary>
        /// On closing window.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
        }

        /// <summary>
        /// Show window - either empty or loaded with channels, depends on addNew.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {

            
            // The converter is created here, before any row, because every EditChannelField built
            // below receives it.
            unitConverter = new UnitConverter(Path.Combine(channelListsDirectory, "UnitConverter.txt"));

            //Set the language list.
            foreach (var lang in dictionary.GetLanguageList())
                cbLanguages.Items.Add(lang.shortCut);
            // Selecting the language fires cbLanguages_SelectionChanged while no rows exist yet,
            // so each row created later copies this index itself.
            cbLanguages.SelectedIndex = dictionary.GetLanguage();

            // An empty list is used only for a new list with no count; every other case goes to
            // the editing branch.
            if (addNew && numberOfChannels == -1)
            {
                //Create a new list for new channels.
                tbFilename.Text = channelListFilename;
                tbFilename.IsEnabled = true;

                channelList = new List<ChannelListType>();
            }
            else
            {
                //Edit channels in the channel list.
                tbFilename.Text = channelListFilename;
                tbFilename.IsEnabled = false;

                // Generated channels replace any supplied list: for example, a count of 3 gives
                // "Channel 1", "Channel 2" and "Channel 3", each with unit "-".
                if (numberOfChannels != -1)
                {
                    channelList = new List<ChannelListType>();

                    for (int i = 0; i < numberOfChannels; i++)
                    {
                        channelList.Add(new ChannelListType()
                        {
                            name = DEFAULT_CHANNEL_NAME+(i+1).ToString(),
                            unit = "-"
                        });
                    }
                }
                    
                // The file is read only when neither a count nor a list supplied a set of
                // channels.
                if(channelList == null)
                {
                    UnitList unitList = new UnitList();
                    channelList = unitList.ReadChannelList(Path.Combine(channelListsDirectory, channelListFilename));
                }

                // The rows are built off the UI thread, one Dispatcher.Invoke per channel with a 1
                // ms pause between, so the window can repaint between rows. Invoke waits for each
                // row, so rows are added in list order.
                Thread th = new Thread(new ThreadStart(() => {
                    EditChannelField lastEf = null;
                    foreach (var channel in channelList)
                    {
                        lvChannelList.Dispatcher.Invoke(() =>
                        {
                            EditChannelField ef;
                            // A unit the converter recognizes opens the row with its unit type
                            // preselected; otherwise the row is created without one.
                            if (unitConverter.TryGetUnitParameters(channel.unit, out UnitConverter.unitType unitType))
                                ef = new EditChannelField(this, dictionary, unitConverter, connectionString, unitType, defaultDatabaseName, channel.parameters);
                            else
                                ef = new EditChannelField(this, dictionary, unitConverter, connectionString, defaultDatabaseName, channel.parameters);
                            ef.selectedItem += ef_SelectedItem;
                            ef.tbName.Text = channel.name;
                            // Shows the user name without its translations, falling back on
                            // channel.name as the second argument.
                            ef.tbDefaultName.Text = dictionary.ExcludeTranslation(channel.nameUser,channel.name);
                            lastEf = ef;
                            int j = 0;
                            // One hidden tab per language, in the order GetLanguageList returns,
                            // so a tab index equals a language index in cbLanguages. The
                            // post-increment of j passes 0, 1, 2… to ShowTranslation.
                            foreach (var lang in dictionary.GetLanguageList())
                            {
                                TabItem tabItem = new TabItem();
                                tabItem.Visibility = Visibility.Collapsed;

                                TextBox tbTranslation = new TextBox();
                                tbTranslation.Height = 26;
                                tbTranslation.Margin = new Thickness(1);
                                tbTranslation.FontWeight = FontWeights.Bold;
                                tbTranslation.HorizontalAlignment = HorizontalAlignment.Stretch;
                                tbTranslation.VerticalAlignment = VerticalAlignment.Center;
                                tbTranslation.HorizontalContentAlignment = HorizontalAlignment.Center;
                                tbTranslation.VerticalContentAlignment = VerticalAlignment.Center;
                                // The filter is attached before the text is set, so translations
                                // loaded from the file are also stripped of disallowed characters.
                                tbTranslation.TextChanged += tb_TextChanged;
                                tbTranslation.Text = dictionary.ShowTranslation(channel.nameUser,"",j++);
                                tbTranslation.KeyUp += tb_KeyUp;
                                tabItem.Content = tbTranslation;

                                ef.tcTranslations.Items.Add(tabItem);
                            }

                            ef.tcTranslations.SelectedIndex = cbLanguages.SelectedIndex;

                            lvChannelList.Items.Add(ef);
                            // lastEf has just been set to the current row, so every row subscribes
                            // its own allLoaded, and the snapshot is retaken whenever a row
                            // finishes loading with valid data.
                            if (lastEf != null)
                                lastEf.allLoaded += lastEf_allLoaded;
                            // Called after each row, so labels and default names are renumbered as
                            // the list grows.
                            RefreshIds();
                        });
                        Thread.Sleep(1);
                    }                   
                }));
                th.Start();
            }
        }

        /// <summary>
        /// These keys match the separators GetStringFromChannelInfo uses: ';' between fields and
        /// ',' between translations. Only translation boxes built in Window_Loaded subscribe this;
        /// those from btnAdd_Click do not.
        /// </summary>
        private void tb_KeyUp(object sender, KeyEventArgs e)
        {
            //Block symbols ';' and ','.
            if (e.Key == Key.OemComma)
                e.Handled = true;
            if (e.Key == Key.Oem1)
                e.Handled = true;
        }

        /// <summary>
        /// Rebuilds the text from characters CheckIfCharAllowed accepts. Assigning the result
        /// raises TextChanged once more only if characters were removed, and that second pass
        /// changes nothing. The caret always jumps to the end, even after typing in the middle.
        /// </summary>
        private void tb_TextChanged(object sender, TextChangedEventArgs e)
        {
            TextBox tb = sender as TextBox;

            //Remove characters that are not allowed.
            string text = "";
            for (int i = 0; i < tb.Text.Length; i++)
            {
                if (CheckSpelling.CheckIfCharAllowed(tb.Text[i]))
                    text += tb.Text[i].ToString();
            }
            tb.Text = text;
            tb.CaretIndex = tb.Text.Length;
        }

        private void tbFilename_TextChanged(object sender, TextChangedEventArgs e)
        {
            //Save typed filename.
            channelListFilename = tbFilename.Text;
        }

        /// <summary>
        /// Guards against -1 during list changes; otherwise every row's tab control shows the
        /// translation for the chosen language.
        /// </summary>
        private void cbLanguages_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (cbLanguages.SelectedIndex == -1)
                return;

            foreach (EditChannelField ef in lvChannelList.Items)
                ef.tcTranslations.SelectedIndex = cbLanguages.SelectedIndex;
        }

        /// <summary>
        /// Enable buttons "MoveUp/MoveDown/Remove" if one or more channels are selected.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void lvChannelList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // This handler only enables buttons; losing the selection does not disable them, and
            // the move and remove handlers guard against -1 themselves.
            if (lvChannelList.SelectedIndex != -1)
            {
                if (btnMoveUp != null)
                    btnMoveUp.IsEnabled = true;
                if (btnMoveDown != null)
                    btnMoveDown.IsEnabled = true;
                if (btnRemove != null && !fixedChannelCount)
                    btnRemove.IsEnabled = true;
            }
        }

        /// <summary>
        /// Raised by the row itself, so clicking inside a row's controls also selects that row in
        /// the list.
        /// </summary>
        private void ef_SelectedItem(object sender, RoutedEventArgs e)
        {
            EditChannelField ef = sender as EditChannelField;
            lvChannelList.SelectedItem = ef;
        }

        /// <summary>
        /// Takes the snapshot silently, and only when the data passes validation.
        /// </summary>
        private void lastEf_allLoaded(object sender, RoutedEventArgs e)
        {
            if (CheckData(false))
                oldData = CreateData();
        }

        /// <summary>
        /// Move one channel up in the list.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnMoveUp_Click(object sender, RoutedEventArgs e)
        {
            if (lvChannelList.SelectedIndex == -1)
                return;

            EditChannelField ef = lvChannelList.SelectedItem as EditChannelField;
            int index = lvChannelList.SelectedIndex;
            // The first row cannot move up. Otherwise, for example, the row at index 2 is removed,
            // reinserted at 1 and reselected, and RefreshIds relabels both affected rows.
            if (lvChannelList.SelectedIndex > 0)
            {
                lvChannelList.Items.Remove(lvChannelList.SelectedItem);
                lvChannelList.Items.Insert(index - 1, ef);
                lvChannelList.SelectedIndex = index - 1;

                RefreshIds();
            }
        }

        /// <summary>
        /// Move one channel down in the list.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnMoveDown_Click(object sender, RoutedEventArgs e)
        {
            if (lvChannelList.SelectedIndex == -1)
                return;

            EditChannelField ef = lvChannelList.SelectedItem as EditChannelField;
            int index = lvChannelList.SelectedIndex;
            // The last row cannot move down; otherwise the row is reinserted one place lower and
            // reselected.
            if (lvChannelList.SelectedIndex < lvChannelList.Items.Count - 1)
            {
                lvChannelList.Items.Remove(lvChannelList.SelectedItem);
                lvChannelList.Items.Insert(index + 1, ef);
                lvChannelList.SelectedIndex = index + 1;

                RefreshIds();
            }
        }

        /// <summary>
        /// Remove the channel from the list.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnRemove_Click(object sender, RoutedEventArgs e)
        {
            if (lvChannelList.SelectedIndex == -1)
                return;

            // Deleting a row renumbers the rows after it; a default name such as "Channel 3"
            // becomes "Channel 2".
            lvChannelList.Items.Remove(lvChannelList.SelectedItem);

            RefreshIds();

            // The selection is gone after the removal, so all three buttons are disabled until a
            // new row is selected.
            btnMoveUp.IsEnabled = false;
            btnMoveDown.IsEnabled = false;
            btnRemove.IsEnabled = false;
        }

        /// <summary>
        /// Refresh channels index numbers.
        /// </summary>
        private void RefreshIds()
        {
            // Labels are 1-based list positions. A name starting with the default prefix is
            // rewritten even when the user typed it, so "Channel A" at the second position becomes
            // "Channel 2".
            for (int i = 0; i < lvChannelList.Items.Count; i++)
            {
                EditChannelField ef = lvChannelList.Items[i] as EditChannelField;
                ef.lblId.Content = (i + 1).ToString();
                if (ef.tbName.Text.StartsWith(DEFAULT_CHANNEL_NAME))
                {
                    ef.tbName.Text = DEFAULT_CHANNEL_NAME + (i + 1).ToString();
                    ef.tbDefaultName.Text = DEFAULT_CHANNEL_NAME + (i + 1).ToString();
                }
            }
        }

        /// <summary>
        /// Add a new channel to the list.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnAdd_Click(object sender, RoutedEventArgs e)
        {
            // The new row starts without unit parameters; with four rows it is named "Channel 5".
            // tbName is appended to rather than replaced.
            EditChannelField ef = new EditChannelField(this, dictionary, unitConverter, connectionString, defaultDatabaseName, "");
            ef.selectedItem += ef_SelectedItem;
            ef.tbName.Text += DEFAULT_CHANNEL_NAME + (lvChannelList.Items.Count + 1);
            ef.tbDefaultName.Text = DEFAULT_CHANNEL_NAME + (lvChannelList.Items.Count + 1);
            // Builds the same hidden per-language tabs as loading does, left empty and with only
            // the character filter attached.
            foreach (var lang in dictionary.GetLanguageList())
            {
                TabItem tabItem = new TabItem();
                tabItem.Visibility = Visibility.Collapsed;

                TextBox tbTranslation = new TextBox();
                tbTranslation.Height = 26;
                tbTranslation.Margin = new Thickness(1);
                tbTranslation.FontWeight = FontWeights.Bold;
                tbTranslation.HorizontalAlignment = HorizontalAlignment.Stretch;
                tbTranslation.VerticalAlignment = VerticalAlignment.Center;
                tbTranslation.HorizontalContentAlignment = HorizontalAlignment.Center;
                tbTranslation.VerticalContentAlignment = VerticalAlignment.Center;
                tbTranslation.TextChanged += tb_TextChanged;
                tabItem.Content = tbTranslation;

                ef.tcTranslations.Items.Add(tabItem);
            }

            lvChannelList.Items.Add(ef);

            // Always true after an Add; scrolls so the new row is visible.
            if (lvChannelList.Items.Count > 0)
                lvChannelList.ScrollIntoView(lvChannelList.Items[lvChannelList.Items.Count - 1]);

            RefreshIds();
        }

        /// <summary>
        /// Check data for errors. Showing warning messages when data is incorrect.
        /// </summary>
        /// <returns></returns>
        private bool CheckData(bool showWarningWindow)
        {
            // Collects every problem into one text instead of stopping at the first one. Names are
            // compared in lower case, so "Flow" and "flow" count as duplicates.
            List<string> names = new List<string>();
            string missedParameters = "";
            if (addNew)
            {
                // The check appends ".txt" itself, because the typed filename may not include it.
                if (File.Exists(Path.Combine(channelListsDirectory, channelListFilename + ".txt")))
                    missedParameters += "- '" + channelListFilename + ".txt' " + dictionary.Translate("alreadyExists") + Environment.NewLine;
            }
            foreach (EditChannelField channel in lvChannelList.Items)
            {
                if (channel.tbName.Text == "")
                    missedParameters += "- (" + channel.lblId.Content + ") '" + lblNameOrDefaultName.Content + "' " + dictionary.Translate("cannotBeEmpty") + Environment.NewLine;

                // The helper supplies its own message text for a name it rejects.
                if (!UnitList.CheckStringInChannelList(channel.tbName.Text, dictionary, out string tempMissedParameters))
                    missedParameters += tempMissedParameters + Environment.NewLine;

                if (names.FindIndex(x => x == channel.tbName.Text.ToLower()) != -1)
                    missedParameters += "- (" + channel.tbName.Text + ") '" + lblNameOrDefaultName.Content + "' " + dictionary.Translate("alreadyExists") + Environment.NewLine;
                names.Add(channel.tbName.Text.ToLower());


                // The last combo item counts as not selected, like -1. The unit is checked only
                // when the physical size passes, so each row reports at most one unit error.
                if (channel.cbUnitPhysicalSize.SelectedIndex == -1 || channel.cbUnitPhysicalSize.SelectedIndex == channel.cbUnitPhysicalSize.Items.Count - 1)
                    missedParameters += "- (" + channel.lblId.Content + ") '" + lblUnit.Content + "' " + dictionary.Translate("notSelected") + Environment.NewLine;
                else if (channel.cbUnit.SelectedIndex == -1 || channel.cbUnit.SelectedIndex == channel.cbUnit.Items.Count - 1)
                    missedParameters += "- (" + channel.lblId.Content + ") '" + lblUnit.Content + "' " + dictionary.Translate("notSelected") + Environment.NewLine;

            }

            // Any collected text means failure; the message box appears only when
            // showWarningWindow is true, as it is for OK.
            if (missedParameters != "")
            {
                if (showWarningWindow)
                    MessageBox.Show(dictionary.Translate("WrongParameters!") + Environment.NewLine + missedParameters, dictionary.Translate("Warning!"));
                return false;
            }

            return true;
        }
        
        //Name + unit (ml/min ...) + translations + isVisible + color.
        private string CreateData()
        {
            // One line per row in display order; the same text is compared with oldData and
            // written to the file.
            string newText = "";
            foreach (EditChannelField channel in lvChannelList.Items)
            {
                newText += GetStringFromChannelInfo(channel) + Environment.NewLine;
            }
            return newText;
        }

        /// <summary>
        /// The line has the form name;unit;translations;Visible:…, with an optional Color entry.
        /// For example, "Flow;ml/min;de:Fluss,;Visible:True,". The unit lookup uses
        /// cbUnit.SelectedIndex, which both callers only reach after CheckData has passed.
        /// </summary>
        private string GetStringFromChannelInfo(EditChannelField channel)
        {
            //Name + unit.
            string newText = channel.tbName.Text + ";" + channel.unitNames[channel.cbUnit.SelectedIndex][0] + ";";
                       
            //Translations.
            int j = 0;
            // j follows the tab position to find each language shortcut; it still advances past
            // empty translations, which are left out.
            foreach (TabItem tabItem in channel.tcTranslations.Items)
            {
                TextBox tbTranslation = tabItem.Content as TextBox;
                if (tbTranslation.Text != "")
                    newText += dictionary.GetLanguageList()[j].shortCut + ":" + tbTranslation.Text + ",";
                j++;
            }

            newText += ";";

            if (channel.isVisible)
                newText += "Visible:" + true.ToString() + ",";
            else
                newText += "Visible:" + false.ToString() + ",";

            //Color.
            if (channel.color != null)
                newText += "Color:" + UnitList.GetStringFromBrush(channel.color);

            return newText;
        }

        /// <summary>
        /// Show question window to save changes on closing.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            // Invalid data shows the warning and keeps the window open.
            if (!CheckData(true))
                return;
            //Check if data changed.
            string newData = CreateData();
            // The existence check uses the filename as typed, so a name without ".txt" looks
            // missing and always leads to the save prompt.
            if (oldData != newData || !System.IO.File.Exists(System.IO.Path.Combine(channelListsDirectory, channelListFilename)))
            {
                // Declining the prompt leaves the window open with the edits kept.
                if (MyMessageBox.ShowWindow(this, dictionary.Translate("DoYouWantToSaveChanges?"), dictionary.Translate("Save")))
                {
                    //Save channel list.
                    foreach (EditChannelField channel in lvChannelList.Items)
                    {
                        // Adds the extension only when ".txt" appears nowhere in the name, so
                        // "Pumps" is saved as "Pumps.txt".
                        if (!channelListFilename.Contains(".txt"))
                            channelListFilename += ".txt";
                        // Encoding.Unicode writes UTF-16 little-endian text with a byte-order
                        // mark.
                        System.IO.File.WriteAllText(Path.Combine(channelListsDirectory, channelListFilename), newData, Encoding.Unicode);
                        channelListCreated = true;
                    }

                    Close();
                }
            }
            else
                Close();
        }

        /// <summary>
        /// Closes without validation or a save prompt, so channelListCreated keeps its current
        /// value.
        /// </summary>
        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

    }
}
