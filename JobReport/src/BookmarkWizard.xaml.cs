/*
 * A modal dialog that builds a special bookmark string from a chosen function, unit channels and
 * an optional condition. On load it fills the function and condition boxes from SpecialBookmarks.
 * It builds the units list from UnitList.txt and each unit's channel list file, and feeds both
 * unit boxes from it. Each selection, click or text change calls GenerateBookmark, which runs
 * CheckData to rebuild tbBookmark and then stores the text and a done flag. ShowWindow blocks
 * until the window closes and returns the last stored bookmark and flag.
 */
using dravevo;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;

namespace JobReport
{
    /// <summary>
    /// Interaction logic for BookmarkWizard.xaml
    /// </summary>
    public partial class BookmarkWizard : Window
    {
        /// <summary>
        /// Created in Window_Loaded, so it stays null until the window has loaded.
        /// </summary>
        private SpecialBookmarks? specialBookmarks = null;
        private MainData? mainData = null;
        private dct.LngDictionary? dictionary = null;
        /// <summary>
        /// Index order matches the items of cbArg1_Unit and cbArg2_Unit, because both boxes are
        /// filled from this list in the same order; the unit handlers and CheckData index it with
        /// SelectedIndex.
        /// </summary>
        private List<UnitType?> units = new List<UnitType?>();

        /// <summary>
        /// Last result of GenerateBookmark: the bookmark text with done true, or "" with done false
        /// while the input is incomplete.
        /// </summary>
        private string bookmark = "";
        private bool done = false;

        public BookmarkWizard(MainData mainData, dct.LngDictionary dictionary)
        {
            this.mainData = mainData;
            this.dictionary = dictionary;

            InitializeComponent();
        }

        /// <summary>
        /// Show bookmark wizard window.
        /// </summary>
        /// <param name="bookmark"></param>
        /// <returns></returns>
        public bool ShowWindow(out string bookmark)
        {
            // ShowDialog blocks until the window closes, so the out value and result reflect the
            // state at close; closing before any valid bookmark gives "" and false.
            this.ShowDialog();
            bookmark = this.bookmark;
            return this.done;
        }

        /// <summary>
        /// Setup special bookmarks, load unit list and setup comboboxes.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // The constructor always sets the dictionary, so the null-forgiving operator holds
            // here.
            specialBookmarks = new SpecialBookmarks(this.dictionary!);

            cbFunction.ItemsSource = specialBookmarks.Functions;
            cbCondition.ItemsSource = specialBookmarks.Conditions;

            //load units and fill unit comboboxes
            try
            {
                UnitList unitList = new UnitList();

                List<UnitListType>? unitListTypes = new List<UnitListType>();
                // ReadFromFile fills the passed list; the file is read from
                // mainDirectoryPath/unitsFolder/UnitList.txt.
                unitList.ReadFromFile(Path.Combine(this.mainData!.mainDirectoryPath,
                                                this.mainData.unitsFolder,
                                                "UnitList.txt"), unitListTypes, this.dictionary!);
                if (unitListTypes != null)
                {
                    foreach (UnitListType unitListType in unitListTypes)
                    {
                        UnitType unitType = new UnitType()
                        {
                            connection = unitListType.id,
                            name = unitListType.name,
                            nameUser = unitListType.nameTranslation
                        };
                        string fullpath = Path.Combine(this.mainData.mainDirectoryPath,
                                                                       this.mainData.unitsFolder,
                                                                       unitListType.channelListFilename);
                        // A unit whose channel list file is missing is logged and never added to
                        // units, so it never appears in either unit box and the indexes stay
                        // aligned.
                        if (File.Exists(fullpath))
                        {
                            List<ChannelListType>? channelListTypes = unitList.ReadChannelList(fullpath);
                            unitType.channelList = new List<ChannelType>();
                            foreach (ChannelListType channelListType in channelListTypes)
                            {
                                // The order of this list is the channel numbering: CheckData
                                // writes the selected position plus one, so the third channel here
                                // becomes "3".
                                unitType.channelList.Add(new ChannelType
                                {
                                    name = channelListType.name,
                                    nameUser = channelListType.nameUser
                                });
                            }
                            units.Add(unitType);
                        }
                        else
                        {
                            MyLog.Write(this.mainData, $"Read channel list error: +{fullpath} does not exists!");
                        }
                    }
                }

                // Clearing before refilling keeps the boxes in step with units; an item reads like
                // "Unit A (2)" for nameUser "Unit A" and connection 2.
                cbArg1_Unit.Items.Clear();
                cbArg2_Unit.Items.Clear();
                foreach (UnitType? unitType in units)
                {
                    cbArg1_Unit.Items.Add($"{unitType!.nameUser} ({unitType.connection})");
                    cbArg2_Unit.Items.Add($"{unitType!.nameUser} ({unitType.connection})");
                }
            }
            catch (Exception ex)
            {
                // Any failure while loading only shows its message; units already added stay
                // available.
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Update page on selected function change.
        /// </summary>
        private void cbFunction_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The box is bound to specialBookmarks.Functions, so the selected item is a
            // FunctionType.
            SpecialBookmarks.FunctionType? functionType = cbFunction.SelectedItem as SpecialBookmarks.FunctionType;
            //Generate bookmark
            if (functionType!.IsComplete)
            {
                //Disable arg1 controls and advanced, uncheck advanced.
                spArg1.IsEnabled = false;
                // A complete function is the whole bookmark on its own (CheckData emits just its
                // Key), so the argument and advanced inputs are switched off and advanced is
                // cleared.
                cbAdvanced.IsEnabled = false;
                cbAdvanced.IsChecked = false;
            }
            else
            {
                //Enable arg1 controls and advanced.
                spArg1.IsEnabled = true;
                // Advanced is re-enabled but not re-checked; the user decides whether to add a
                // condition.
                cbAdvanced.IsEnabled = true;
            }
            GenerateBookmark();
        }

        /// <summary>
        /// Fill channels combobox, when unit is selected. Its for arg1.
        /// </summary>
        private void cbArg1_Unit_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            cbArg1_Channel.Items.Clear();
            // Rebuilds the channel box from the selected unit's channel list; the item position is
            // what CheckData turns into the channel number.
            foreach (ChannelType? channelType in units[cbArg1_Unit.SelectedIndex]!.channelList)
            {
                cbArg1_Channel.Items.Add(this.dictionary!.ExcludeTranslation(channelType!.nameUser, channelType.name));
            }

            GenerateBookmark();
        }

        /// <summary>
        /// Create bookmark when arg1 channel changed.
        /// </summary>
        private void cbArg1_Channel_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            GenerateBookmark();
        }

        /// <summary>
        /// Fill channels combobox, when unit is selected. Its for arg2.
        /// </summary>
        private void cbArg2_Unit_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Same as for arg1, but for the unit and channel used in the advanced WHERE part.
            cbArg2_Channel.Items.Clear();
            foreach (ChannelType? channelType in units[cbArg2_Unit.SelectedIndex]!.channelList)
            {
                cbArg2_Channel.Items.Add(this.dictionary!.ExcludeTranslation(channelType!.nameUser, channelType.name));
            }
            GenerateBookmark();
        }

        /// <summary>
        /// Create bookmark when arg2 channel changed.
        /// </summary>
        private void cbArg2_Channel_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            GenerateBookmark();
        }

        /// <summary>
        /// Create bookmark when advanced condition changed.
        /// </summary>
        private void cbCondition_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            GenerateBookmark();
        }

        /// <summary>
        /// Create bookmark when advanced value changed.
        /// </summary>
        private void tbValue_TextChanged(object sender, TextChangedEventArgs e)
        {
            GenerateBookmark();
        }

        /// <summary>
        /// Create bookmark when advanced checkbox changed state.
        /// </summary>
        private void cbAdvanced_Click(object sender, RoutedEventArgs e)
        {
            GenerateBookmark();
        }

        /// <summary>
        /// Check data from page and create bookmark text.
        /// </summary>
        /// <returns>True, if bookmark is done.</returns>
        private bool CheckData()
        {
            //function
            if (cbFunction.SelectedIndex == -1) return false;
            // The text is built step by step, so on failure tbBookmark keeps the part built so
            // far, which GenerateBookmark shows in red.
            SpecialBookmarks.FunctionType? functionType = cbFunction.SelectedItem as SpecialBookmarks.FunctionType;
            if (functionType!.IsComplete)
            {
                tbBookmark.Text = functionType.Key;
                return true;
            }
            else
            {
                // Example: function key F, arg1 unit connection 2 and third channel give "F_2_3";
                // with advanced, arg2 connection 1, first channel, condition key C and value 4.5
                // it becomes "F_2_3_WHERE_1_1_C_4d5".
                tbBookmark.Text = functionType.Key + "_";

                //arg1 connection and channel
                if (cbArg1_Unit.SelectedIndex == -1) return false;
                tbBookmark.Text += units[cbArg1_Unit.SelectedIndex]!.connection + "_";

                if (cbArg1_Channel.SelectedIndex == -1) return false;
                // Channel numbers are one-based positions in the unit's channel list, not channel
                // names.
                tbBookmark.Text += (cbArg1_Channel.SelectedIndex + 1).ToString();

                //advanced
                if (cbAdvanced.IsChecked!.Value)
                {
                    tbBookmark.Text += "_WHERE_";

                    //arg2 connection and channel
                    if (cbArg2_Unit.SelectedIndex == -1) return false;
                    tbBookmark.Text += units[cbArg2_Unit.SelectedIndex]!.connection + "_";

                    if (cbArg2_Channel.SelectedIndex == -1) return false;
                    tbBookmark.Text += (cbArg2_Channel.SelectedIndex + 1).ToString() + "_";

                    //condition
                    if (cbCondition.SelectedIndex == -1) return false;
                    tbBookmark.Text += (cbCondition.SelectedItem as SpecialBookmarks.ConditionType)!.Key + "_";

                    //value
                    double d = 0.0;
                    // An unparsable value turns the value box red and fails before the reset to
                    // black below.
                    if (!ConvertDouble.TryConvertToDouble(tbValue.Text, out d))
                    {
                        tbValue.Foreground = Brushes.Red;
                        return false;
                    }
                    else
                    {
                        // Either decimal separator the current culture produces is replaced by
                        // 'd', so 4.5 is written as "4d5".
                        tbBookmark.Text += d.ToString().Replace(".", "d").Replace(",", "d");
                    }
                    // Reached only after a valid value, so a corrected value loses its red colour.
                    tbValue.Foreground = Brushes.Black;
                }
                return true;
            }
        }

        /// <summary>
        /// Check data and generate bookmark if everything is correct.
        /// </summary>
        private void GenerateBookmark()
        {
            // On success the text is kept and copying is enabled; on failure the partial text
            // stays visible in red and the stored bookmark is cleared.
            if (this.CheckData())
            {
                this.bookmark = tbBookmark.Text;
                tbBookmark.Foreground = Brushes.Black;
                btnCopyText.IsEnabled = true;

                this.done = true;
            }
            else
            {
                this.bookmark = "";
                tbBookmark.Foreground = Brushes.Red;
                btnCopyText.IsEnabled = false;

                this.done = false;
            }
        }

        /// <summary>
        /// Copy bookmark to clipboard.
        /// </summary>
        private void btnCopyText_Click(object sender, RoutedEventArgs e)
        {
            // Copies the displayed text; the button is enabled only after CheckData succeeded.
            Clipboard.SetText(tbBookmark.Text);
        }

        /// <summary>
        /// Close window.
        /// </summary>
        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            // Closing ends ShowDialog in ShowWindow, which then returns whatever GenerateBookmark
            // stored last.
            this.Close();
        }
    }
}
