/*
 * Runs a modal two-step dialog that creates or edits one unit and its channel list. The first tab
 * collects the name, translations, connection, protocol, serial or network settings and timeout.
 * CheckDataUnitParameters must pass before CreateUnit turns those controls into newUnit, because
 * CreateUnit indexes the static arrays by selected index. The second tab fills lvChannelList with
 * one channel control per channel, loaded from a file or added by hand, and GetChannelList reads
 * them back. ShowAddOrEditUnitWindow blocks on ShowDialog and then returns newUnit, channelList
 * and done, which the button handlers set while the window is open.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.IO.Ports;
using LibplctagWrapper;
using System.Collections.Generic;
using dct;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Input;
using System.Runtime.CompilerServices;

namespace dravevo
{
    /// <summary>
    /// Interaction logic for AddOrEditUnit.xaml
    /// </summary>
    public partial class AddOrEditUnit : Window
    {
        string connectionString = "";
        /// <summary>
        /// Set to true only after the user confirms saving in btnOK_0_Click or btnOK_Click. Cancel
        /// or closing the window leaves it false, and ShowAddOrEditUnitWindow returns it.
        /// </summary>
        bool done = false;
        MainData mainData = null;

        /// <summary>
        /// Rebuilt by CreateUnit on Next, save from the first tab and each connection test. It
        /// stays null until then, so a dialog cancelled at once returns a null unit.
        /// </summary>
        UnitListType newUnit = null;
        /// <summary>
        /// Unit whose values fill the controls in Window_Loaded. A unit with a null id takes the
        /// defaults branch there.
        /// </summary>
        UnitListType oldUnit = null;
        /// <summary>
        /// Null means no channel list has been loaded yet. ChannelListInit reads the file only in
        /// that case, and protocol or unit-type changes reset the list so stale channels are not
        /// shown for a different setup.
        /// </summary>
        List<ChannelListType> channelList = null;
        LngDictionary dictionary = null;

        /// <summary>
        /// Chooses in CreateUnit between generating a fresh id and keeping oldUnit's id. It is
        /// independent of whether oldUnit was null, so an existing unit's values can seed a new
        /// unit.
        /// </summary>
        bool createNewUnit = false;

        /// <summary>
        /// Existing units, searched by GetUnitId so a generated id does not repeat one already in
        /// use. It is also handed to every channel control.
        /// </summary>
        List<UnitListType> unitList = null;

        /// <summary>
        /// Holds the ConnectionTest window opened by btnConnectionTest_Click so that
        /// btnConnectionTestRestart_Click can stop and restart it. It is null until the first test.
        /// </summary>
        ConnectionTest ct = null;

        public AddOrEditUnit(MainData mainData, UnitListType oldUnit, List<UnitListType> unitList, LngDictionary dictionary, string connectionString)
        {
            this.mainData = mainData;
            this.oldUnit = oldUnit;
            this.dictionary = dictionary;
            this.unitList = unitList;
            this.connectionString = connectionString;
            InitializeComponent();
            // Assigned after InitializeComponent, so the language resources from SetLanguage
            // replace the window-level resources set in XAML. Later FindResource calls and the
            // channel controls use this set.
            Resources = dictionary.SetLanguage();
        }

        /// <summary>
        /// The out values are assigned only after ShowDialog returns, so they reflect the state the
        /// button handlers left behind. For example, Cancel after Next still hands back the unit
        /// built on Next, with done false.
        /// </summary>
        public bool ShowAddOrEditUnitWindow(out UnitListType unit, out List<ChannelListType> channelList, bool createNewUnit)
        {
            this.createNewUnit = createNewUnit;

            if (oldUnit == null)
            {
                // Gives Window_Loaded a blank unit to read from, so it never dereferences null.
                oldUnit = new UnitListType();
            }
            else
            {
                // Saving straight from the first tab is offered only when an existing unit was
                // passed in.
                btnOK_0.Visibility = Visibility.Visible;
            }

            this.ShowDialog();

            unit = newUnit;
            channelList = this.channelList;

            return done;
        }

        /// <summary>
        /// Each combo box is filled in the same order as its source array, so a SelectedIndex maps
        /// back to the same array position in CreateUnit and CheckDataUnitParameters.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            foreach (String connection in UnitList.connectionsTexts) cbConnections.Items.Add(dictionary.Translate(connection));
            foreach (String sep in ComConvert.separators)
            {
                cbSeparators.Items.Add(dictionary.Translate(sep));
                cbDateTimeSeparators.Items.Add(dictionary.Translate(sep));
            }
            cbSeparators.SelectedIndex = 0;
            cbDateTimeSeparators.SelectedIndex = 0;
            foreach (String port in ComConvert.comPorts) cbDefaultPort.Items.Add(port);
            foreach (int baud in ComConvert.baudrates) cbBaudrate.Items.Add(baud.ToString());
            foreach (int bits in ComConvert.databits) cbDataBits.Items.Add(bits.ToString());
            foreach (System.IO.Ports.Parity par in ComConvert.paritys) cbParity.Items.Add(dictionary.Translate(par.ToString()));
            foreach (string stop in ComConvert.stopBits) cbStopBits.Items.Add(stop);
            // Adds one hidden translation tab per language, in the language list order.
            // CheckDataUnitParameters and CreateUnit rely on tab index j matching that order when
            // they prefix each text with the language shortcut.
            foreach (LangType lang in dictionary.GetLanguageList())
            {
                cbLanguages.Items.Add(lang.shortCut);
                tcTranslations.Items.Add(new TabItem());
                TabItem ti = tcTranslations.Items[tcTranslations.Items.Count - 1] as TabItem;
                ti.Visibility = Visibility.Hidden;
                TextBox tb = new TextBox();
                tb.Style = (Style)FindResource("textBoxStyle1");
                tb.Text = "";
                ti.Content = tb;
            }
            cbLanguages.SelectedIndex = dictionary.GetLanguage();
            tbPlcPath.Text = this.oldUnit.PlcPath;
            foreach (CpuType cputype in Enum.GetValues(typeof(CpuType)))
            {
                cbCpuType.Items.Add(cputype);
            }
            cbCpuType.SelectedItem = this.oldUnit.CpuType;
            // If the stored CpuType is not among the enum values, the selection stays at -1 and
            // falls back to the first CPU type.
            if (cbCpuType.SelectedIndex == -1) cbCpuType.SelectedIndex = 0;
            cbUnitType.ItemsSource = UnitList.mpcUnitTypes;
            if (oldUnit.id != null)
            {
                tbName.Text = oldUnit.name;
                // A timeout of zero or less is shown as the 5000 default instead.
                if (oldUnit.timeout > 0) tbTimeout.Text = oldUnit.timeout.ToString();
                else tbTimeout.Text = "5000";
                int index = -1;
                // FindIndex returns -1 for an unknown connection text, which leaves the combo box
                // empty; CheckDataUnitParameters then reports it as not selected.
                index = Array.FindIndex(UnitList.connectionsTexts, x => x == oldUnit.connectionType);
                cbConnections.SelectedIndex = index;
                int i = 0;
                foreach (TabItem ti in tcTranslations.Items)
                {
                    TextBox tb = ti.Content as TextBox;
                    // Tab i holds the stored user name for language i.
                    tb.Text = dictionary.ShowTranslation(oldUnit.nameUser, "", i);
                    i++;
                }
                UnitList.Connections connection = UnitList.GetConnection(oldUnit.connectionType);
                UnitList.Protocols protocol = UnitList.GetProtocol(oldUnit.protocol);
                if (connection == UnitList.Connections.COM)
                {
                    // The protocol list is rebuilt for the stored connection so that the saved
                    // protocol can be selected by its position. If no entry matches, the loop
                    // selects nothing.
                    cbProtocols.Items.Clear();
                    for (int i2 = 0; i2 < UnitList.protocolsCOMTexts.Length; i2++)
                    {
                        cbProtocols.Items.Add(UnitList.protocolsCOMTexts[i2]);
                        if (oldUnit.protocol == UnitList.protocolsCOMTexts[i2]) cbProtocols.SelectedIndex = i2;
                    }
                    tcConnectionTab.SelectedIndex = 0;
                    index = Array.FindIndex(ComConvert.comPorts, x => x == oldUnit.comPortName);
                    cbDefaultPort.SelectedIndex = index;
                    index = Array.FindIndex(ComConvert.baudrates, x => x == oldUnit.comPortBaudRate);
                    cbBaudrate.SelectedIndex = index;
                    index = Array.FindIndex(ComConvert.databits, x => x == oldUnit.comPortDataBits);
                    cbDataBits.SelectedIndex = index;
                    index = Array.FindIndex(ComConvert.paritys, x => x == oldUnit.comPortParity);
                    cbParity.SelectedIndex = index;
                    // The stop-bits list holds strings, so the stored value is converted with
                    // StopBitsToString before matching.
                    index = Array.FindIndex(ComConvert.stopBits, x => x == ComConvert.StopBitsToString(oldUnit.comPortStopBits));
                    cbStopBits.SelectedIndex = index;
                }
                else if (connection == UnitList.Connections.ETH)
                {
                    cbProtocols.Items.Clear();
                    for (int i2 = 0; i2 < UnitList.protocolsETHTexts.Length; i2++)
                    {
                        cbProtocols.Items.Add(UnitList.protocolsETHTexts[i2]);
                        if (oldUnit.protocol == UnitList.protocolsETHTexts[i2]) cbProtocols.SelectedIndex = i2;
                    }
                    tcConnectionTab.SelectedIndex = 1;
                    tbIP.Text = oldUnit.ethIP;
                    // Saved ports are written after the protocol is selected, so they replace the
                    // defaults that cbProtocols_SelectionChanged puts into tbPorts. For example,
                    // stored ports [2002, 2003] appear as "2002, 2003, ", and CreateUnit later
                    // drops the empty last piece.
                    tbPorts.Text = "";
                    foreach (int port in oldUnit.ethPorts)
                    {
                        tbPorts.Text += port.ToString() + ", ";
                    }
                    if (protocol == UnitList.Protocols.Ascii)
                    {
                        index = Array.FindIndex(ComConvert.separators, x => x == ComConvert.GetSeparatorName(oldUnit.separatorString));
                        cbSeparators.SelectedIndex = index;
                        // The time format keeps its separator after a one-character prefix, and
                        // GetSerparatorFromFormat strips that prefix before the name lookup.
                        index = Array.FindIndex(ComConvert.separators, x => x == ComConvert.GetSeparatorName(GetSerparatorFromFormat(oldUnit.timeFormat)));
                        cbDateTimeSeparators.SelectedIndex = index;
                    }
                }
                if (protocol == UnitList.Protocols.Ascii)
                {
                    index = Array.FindIndex(ComConvert.separators, x => x == ComConvert.GetSeparatorName(oldUnit.separatorString));
                    cbSeparators.SelectedIndex = index;
                    index = Array.FindIndex(ComConvert.separators, x => x == ComConvert.GetSeparatorName(GetSerparatorFromFormat(oldUnit.timeFormat)));
                    cbDateTimeSeparators.SelectedIndex = index;
                    // A non-empty time format means the date-and-time option was on. The Checked
                    // handler is attached only at the end of this method, so restoring this state
                    // shows no warning.
                    if (oldUnit.timeFormat != "") cbDateAndTimeFormat.IsChecked = true;
                    // A dataTimeout of -1 encodes end-of-line record termination. CreateUnit
                    // writes either -1 or 100.
                    if (oldUnit.dataTimeout == -1) rbEndLine.IsChecked = true;
                    else rbTimeout.IsChecked = true;
                }

                if (protocol == UnitList.Protocols.MPC)
                {
                    cbUnitType.SelectedItem = oldUnit.MPCUnit;
                    // cbUnitNumber holds the integers from cbUnitType_SelectionChanged, so the
                    // stored number is selected as an item value. CreateUnit stores SelectedIndex
                    // + 1, which is the same number because the range starts at 1.
                    cbUnitNumber.SelectedItem = oldUnit.MPCUnitIndex;
                    cbUnitSystem.SelectedIndex = oldUnit.MPCUnitSystem;
                }
            }
            else
            {
                // These defaults are positions in the arrays loaded above, not the values
                // themselves.
                cbConnections.SelectedIndex = 1;
                cbProtocols.SelectedIndex = 1;
                tbTimeout.Text = "5000";
                cbDefaultPort.SelectedIndex = 0;
                cbBaudrate.SelectedIndex = 8;
                cbDataBits.SelectedIndex = 3;
                cbParity.SelectedIndex = 0;
                cbStopBits.SelectedIndex = 0;
                cbUnitType.SelectedItem = "Pump";
                cbUnitNumber.SelectedItem = 1;
                cbUnitSystem.SelectedIndex = 0;
            }
            // Attached last so that loading a stored unit does not trigger the warning message.
            cbDateAndTimeFormat.Checked += new RoutedEventHandler(cbDateAndTimeFormat_Checked);
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {

        }

        /// <summary>
        /// Reverses GetFormatFromSelectedSeparator: for a format "?x" it returns "x". A format of
        /// length 0 or 1 falls back to the first entry of the separators array.
        /// </summary>
        private string GetSerparatorFromFormat(string format)
        {
            if (format.Length > 1)
            {
                return format.Remove(0, 1);
            }
            else return ComConvert.separators[0];
        }

        /// <summary>
        /// -1 gives an empty format, which Window_Loaded later reads as the date-and-time option
        /// being off.
        /// </summary>
        private string GetFormatFromSelectedSeparator(int selectedSeparator)
        {
            if (selectedSeparator == -1) return "";
            else return "?" + ComConvert.GetSeparator(ComConvert.separators[selectedSeparator]);
        }

        /// <summary>
        /// Maps the selection through connectionsTexts, then refills the protocol list and shows
        /// the matching settings tab: 0 for COM, 1 for ETH. Clearing the items leaves no protocol
        /// selected, which is why cbProtocols_SelectionChanged ignores -1 before the first entry is
        /// reselected.
        /// </summary>
        private void cbConnections_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ComboBox cb = sender as ComboBox;
            if (cb.SelectedIndex == -1) return;
            UnitList.Connections connection = UnitList.GetConnection(UnitList.connectionsTexts[cb.SelectedIndex]);
            if (connection == UnitList.Connections.COM)
            {
                cbProtocols.Items.Clear();
                for (int i = 0; i < UnitList.protocolsCOMTexts.Length; i++)
                {
                    cbProtocols.Items.Add(UnitList.protocolsCOMTexts[i]);
                }
                tcConnectionTab.SelectedIndex = 0;
            }
            else if (connection == UnitList.Connections.ETH)
            {
                cbProtocols.Items.Clear();
                for (int i = 0; i < UnitList.protocolsETHTexts.Length; i++)
                {
                    cbProtocols.Items.Add(UnitList.protocolsETHTexts[i]);
                }
                tcConnectionTab.SelectedIndex = 1;
            }
            cbProtocols.SelectedIndex = 0;
        }

        /// <summary>
        /// The protocol index is read from the COM or ETH text array, depending on the current
        /// connection. The same position can mean different protocols in the two arrays.
        /// </summary>
        private void cbProtocols_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ComboBox cb = sender as ComboBox;
            if (cb.SelectedIndex == -1) return;
            UnitList.Protocols protocol = UnitList.Protocols.Unknown;
            UnitList.Connections connection = UnitList.GetConnection(UnitList.connectionsTexts[cbConnections.SelectedIndex]);
            if (connection == UnitList.Connections.COM) protocol = UnitList.GetProtocol(UnitList.protocolsCOMTexts[cb.SelectedIndex]);
            else if (connection == UnitList.Connections.ETH) protocol = UnitList.GetProtocol(UnitList.protocolsETHTexts[cb.SelectedIndex]);
            // The data format and record termination groups apply only to Ascii, and CreateUnit
            // reads them only for that protocol.
            if (protocol == UnitList.Protocols.Ascii)
            {
                gbDataFormat.IsEnabled = true;
                gbRecordTermination.IsEnabled = true;
            }
            else
            {
                gbDataFormat.IsEnabled = false;
                gbRecordTermination.IsEnabled = false;
            }
            // Fills in default ports for the chosen protocol. WITS clears the field, and protocols
            // not listed keep whatever text was there.
            if (protocol == UnitList.Protocols.Ascii) tbPorts.Text = "2002, 2003";
            else if (protocol == UnitList.Protocols.Goes) tbPorts.Text = "2000, 2001";
            else if (protocol == UnitList.Protocols.ModbusTCP) tbPorts.Text = "502";
            else if (protocol == UnitList.Protocols.WITS) tbPorts.Text = "";
            else if (protocol == UnitList.Protocols.HTTP_mCTU) tbPorts.Text = "3000";
            else if (protocol == UnitList.Protocols.MPC)
            {
                // MPC also forces the local loopback address.
                tbIP.Text = "127.0.0.1";
                tbPorts.Text = "38300";
            }
            // ABPLC uses the PLC path and CPU type instead of ports, and MPC shows unit type and
            // system. Every other protocol shows only the ports field.
            if (protocol == UnitList.Protocols.ABPLC)
            {
                lblPort.Visibility = Visibility.Collapsed;
                tbPorts.Visibility = Visibility.Collapsed;
                lblPlcPath.Visibility = Visibility.Visible;
                tbPlcPath.Visibility = Visibility.Visible;
                lblPlcType.Visibility = Visibility.Visible;
                cbCpuType.Visibility = Visibility.Visible;
                lbUnitType.Visibility = Visibility.Collapsed;
                lbUnitSystem.Visibility = Visibility.Collapsed;
                cbUnitType.Visibility = Visibility.Collapsed;
                cbUnitSystem.Visibility = Visibility.Collapsed;
            }
            else if (protocol == UnitList.Protocols.MPC)
            {
                lblPort.Visibility = Visibility.Visible;
                tbPorts.Visibility = Visibility.Visible;
                lblPlcPath.Visibility = Visibility.Collapsed;
                tbPlcPath.Visibility = Visibility.Collapsed;
                lblPlcType.Visibility = Visibility.Collapsed;
                cbCpuType.Visibility = Visibility.Collapsed;
                lbUnitType.Visibility = Visibility.Visible;
                lbUnitSystem.Visibility = Visibility.Visible;
                cbUnitType.Visibility = Visibility.Visible;
                cbUnitSystem.Visibility = Visibility.Visible;
            }
            else
            {
                lblPort.Visibility = Visibility.Visible;
                tbPorts.Visibility = Visibility.Visible;
                lblPlcPath.Visibility = Visibility.Collapsed;
                tbPlcPath.Visibility = Visibility.Collapsed;
                lblPlcType.Visibility = Visibility.Collapsed;
                cbCpuType.Visibility = Visibility.Collapsed;
                lbUnitType.Visibility = Visibility.Collapsed;
                lbUnitSystem.Visibility = Visibility.Collapsed;
                cbUnitType.Visibility = Visibility.Collapsed;
                cbUnitSystem.Visibility = Visibility.Collapsed;
            }

            // A protocol change discards loaded channels, both in memory and on screen, so
            // ChannelListInit will read the channel file again.
            if (channelList != null)
                channelList.Clear();
            if (lvChannelList != null)
                lvChannelList.Items.Clear();
        }

        /// <summary>
        /// Runs each time the box becomes checked, warning that date and time in the data are
        /// ignored in favour of the computer's time.
        /// </summary>
        private void cbDateAndTimeFormat_Checked(object sender, System.Windows.RoutedEventArgs e)
        {
            System.Windows.MessageBox.Show(
                dictionary.Translate("Note:DateAndTimeWillBeIgnored!") +
                Environment.NewLine +
                dictionary.Translate("ProgramWillUseComputerTime"),
                dictionary.Translate("Warning"));
        }

        /// <summary>
        /// Backspace, Delete and Left always pass. Other keys are blocked only once the text is
        /// longer than 30, so a key typed at length 30 is still accepted and the text can reach 31
        /// characters.
        /// </summary>
        private void tb_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            TextBox tb = sender as TextBox;
            if (e.Key == Key.Back) return;
            if (e.Key == Key.Delete) return;
            if (e.Key == Key.Left) return;
            if (tb.Text.Length > 30)
                e.Handled = true;
        }

        private void tbIP_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            TextBox tb = sender as TextBox;
            if (e.Key == Key.Back) return;
            if (e.Key == Key.Delete) return;
            if (e.Key == Key.Left) return;
            if (e.Key == Key.Right) return;
            if (e.Key == Key.Tab) return;
            if (tb.Text.Length < 15) { }
            else
            {
                e.Handled = true;
            }
            if ((e.Key >= Key.D0 && e.Key <= Key.D9) || (e.Key >= Key.NumPad0 && e.Key <= Key.NumPad9) || (e.Key == Key.OemPeriod))
                return;

            e.Handled = true;
        }


        /// <summary>
        /// Gathers every problem into one message instead of stopping at the first. It returns
        /// false after showing that message, and true when nothing was found.
        /// </summary>
        private bool CheckDataUnitParameters()
        {
            string strCheck = "";
            if (tbName.Text == "") strCheck += "- '" + lblName.Content + "' " + dictionary.Translate("cannotBeEmpty") + Environment.NewLine;
            if (tbName.Text.Length > 30) strCheck += "- '" + lblName.Content + "' " + dictionary.Translate("tooManyCharacters") + Environment.NewLine;

            if (cbConnections.SelectedIndex == -1) strCheck += "- '" + lblConnection.Content + "' " + dictionary.Translate("notSelected") + Environment.NewLine;
            if (cbProtocols.SelectedIndex == -1) strCheck += "- '" + lblProtocol.Content + "' " + dictionary.Translate("notSelected") + Environment.NewLine;
            // The timeout must parse as an int because CreateUnit converts it with
            // Convert.ToInt32.
            if (!int.TryParse(tbTimeout.Text, out _)) strCheck += "- '" + lblTimeout.Content + "' " + dictionary.Translate("invalidFormat") + Environment.NewLine;
            string strTranslations = "";
            int j = 0;
            foreach (TabItem ti in tcTranslations.Items)
            {
                TextBox tb = ti.Content as TextBox;
                if (tb.Text != "") strTranslations += dictionary.GetLanguageList()[j].shortCut + ":" + tb.Text + ",";
                j++;
            }

            // Connection-specific checks run only when both a connection and a protocol are
            // selected.
            if (cbConnections.SelectedIndex != -1 && cbProtocols.SelectedIndex != -1)
            {
                UnitList.Protocols protocol = UnitList.GetProtocol(UnitList.protocolsETHTexts[cbProtocols.SelectedIndex]);
                UnitList.Connections connection = UnitList.GetConnection(UnitList.connectionsTexts[cbConnections.SelectedIndex]);
                if (connection == UnitList.Connections.ETH)
                {
                    if (tbIP.Text == "") strCheck += "- '" + lblIP.Content + "' " + dictionary.Translate("cannotBeEmpty") + Environment.NewLine;
                    else if (!IPFunctions.CheckIpValidation(tbIP.Text)) strCheck += "- '" + lblIP.Content + "' " + dictionary.Translate("invalidFormat") + Environment.NewLine;

                    // An ABPLC unit needs no ports because it is addressed through the PLC path.
                    if (protocol == UnitList.Protocols.ABPLC)
                    {
                    }
                    else
                    {
                        if (tbPorts.Text == "") strCheck += "- '" + tbPorts.Text + "' " + dictionary.Translate("cannotBeEmpty") + Environment.NewLine;
                    }
                }
                else if (connection == UnitList.Connections.COM)
                {
                    // Every serial combo box must have a selection because CreateUnit indexes the
                    // ComConvert arrays with these values.
                    if (cbDefaultPort.SelectedIndex == -1) strCheck += "- '" + lblDefaultPort.Content + "' " + dictionary.Translate("notSelected") + Environment.NewLine;
                    if (cbBaudrate.SelectedIndex == -1) strCheck += "- '" + lblBaudrate.Content + "' " + dictionary.Translate("notSelected") + Environment.NewLine;
                    if (cbDataBits.SelectedIndex == -1) strCheck += "- '" + lblDataBits.Content + "' " + dictionary.Translate("notSelected") + Environment.NewLine;
                    if (cbParity.SelectedIndex == -1) strCheck += "- '" + lblParity.Content + "' " + dictionary.Translate("notSelected") + Environment.NewLine;
                    if (cbStopBits.SelectedIndex == -1) strCheck += "- '" + lblStopBits.Content + "' " + dictionary.Translate("notSelected") + Environment.NewLine;
                    if (cbSeparators.SelectedIndex == -1) strCheck += "- '" + lblSeparator.Content + "' " + dictionary.Translate("notSelected") + Environment.NewLine;
                }
            }
            if (strCheck != "")
            {
                System.Windows.MessageBox.Show(dictionary.Translate("WrongParameters!") + Environment.NewLine + strCheck, dictionary.Translate("Warning!"));
                return false;
            }
            else return true;
        }

        /// <summary>
        /// Requires a passing CheckDataUnitParameters, since a SelectedIndex of -1 would index
        /// outside the arrays. Each call builds a fresh object, so fields not edited here, such as
        /// manufacturer, isSelected and isOnline, are reset.
        /// </summary>
        private UnitListType CreateUnit()
        {
            UnitListType newUnit = new UnitListType();
            UnitList.Protocols protocol = UnitList.Protocols.Unknown;
            UnitList.Connections connection = UnitList.GetConnection(UnitList.connectionsTexts[cbConnections.SelectedIndex]);
            newUnit.connectionType = UnitList.connectionsTexts[cbConnections.SelectedIndex];
            if (connection == UnitList.Connections.COM)
            {
                protocol = UnitList.GetProtocol(UnitList.protocolsCOMTexts[cbProtocols.SelectedIndex]);
                newUnit.protocol = UnitList.protocolsCOMTexts[cbProtocols.SelectedIndex];
            }
            else if (connection == UnitList.Connections.ETH)
            {
                protocol = UnitList.GetProtocol(UnitList.protocolsETHTexts[cbProtocols.SelectedIndex]);
                newUnit.protocol = UnitList.protocolsETHTexts[cbProtocols.SelectedIndex];
            }
            if (createNewUnit)
            {
                // A newly generated id may match the channel file of a unit removed earlier.
                // Deleting that file keeps ChannelListInit from loading its old channels into the
                // new unit.
                newUnit.id = GetUnitId(connection, protocol, unitList);
                if (protocol != UnitList.Protocols.MPC)
                {
                    newUnit.channelListFilename = newUnit.id + ".txt";
                    string filename = Path.Combine(mainData.mainDirectoryPath, mainData.unitsFolder, newUnit.channelListFilename);
                    if (File.Exists(filename)) File.Delete(filename);
                }
            }
            else
            {
                newUnit.id = oldUnit.id;
                if (protocol != UnitList.Protocols.MPC)
                {
                    string file = Path.Combine(mainData.mainDirectoryPath, mainData.unitsFolder, oldUnit.channelListFilename);
                    // An edited unit keeps its channel filename only if the file still exists;
                    // otherwise the name falls back to id + ".txt".
                    if (File.Exists(file)) newUnit.channelListFilename = oldUnit.channelListFilename;
                    else newUnit.channelListFilename = newUnit.id + ".txt";
                }
            }

            if (protocol == UnitList.Protocols.MPC)
            {
                // MPC units share channel files by system and unit type. For example, system index
                // 1 with "Pump" gives the path "MpcMetric" combined with "Pump.txt", which
                // ChannelListInit then resolves under the units folder.
                string strSys = cbUnitSystem.SelectedIndex == 0 ? "MpcOilfield" : "MpcMetric";
                string strType = (string)cbUnitType.SelectedItem;
                newUnit.channelListFilename = Path.Combine(strSys, strType + ".txt");
            }

            newUnit.name = tbName.Text;
            newUnit.nameUser = "";
            int j = 0;
            // Builds nameUser as "shortcut:text," for each non-empty translation tab, in language
            // order. For example, texts only in tabs 0 and 2 give "s0:A,s2:C,", where s0 and s2
            // are those languages' shortcuts.
            foreach (TabItem ti in tcTranslations.Items)
            {
                TextBox tb = ti.Content as TextBox;
                if (tb.Text != "")
                {
                    newUnit.nameUser += dictionary.GetLanguageList()[j].shortCut + ":" + tb.Text + ",";
                }
                j++;
            }
            newUnit.nameTranslation = dictionary.ExcludeTranslation(newUnit.nameUser, newUnit.name);
            newUnit.manufacturer = "";
            newUnit.isSelected = false;
            newUnit.isOnline = false;
            // These branches compare the stored text directly, so they run only if
            // connectionsTexts holds exactly "COM" or "ETH".
            if (newUnit.connectionType == "COM")
            {
                newUnit.comPortName = ComConvert.comPorts[cbDefaultPort.SelectedIndex];
                newUnit.comPortBaudRate = ComConvert.baudrates[cbBaudrate.SelectedIndex];
                newUnit.comPortDataBits = ComConvert.databits[cbDataBits.SelectedIndex];
                newUnit.comPortParity = ComConvert.paritys[cbParity.SelectedIndex];
                newUnit.comPortStopBits = ComConvert.StringToStopBits(ComConvert.stopBits[cbStopBits.SelectedIndex]);
            }
            else if (newUnit.connectionType == "ETH")
            {
                newUnit.ethIP = tbIP.Text;
                if (protocol == UnitList.Protocols.ABPLC)
                {
                    newUnit.PlcPath = tbPlcPath.Text;
                    newUnit.CpuType = (CpuType)cbCpuType.SelectedItem;
                }
                else
                {
                    // Splits on commas and removes spaces, then keeps only positive integers. For
                    // example, "2002, 2003, " gives 2002 and 2003; the empty last piece fails
                    // TryParse and is skipped. Input with no valid numbers leaves an empty list.
                    string[] ports1 = tbPorts.Text.Split(',');
                    if (newUnit.ethPorts == null) newUnit.ethPorts = new List<int>();
                    newUnit.ethPorts.Clear();
                    foreach (string portt in ports1)
                    {
                        int ptt = -1;
                        if (int.TryParse(portt.Replace(" ", ""), out ptt))
                        {
                            if (ptt > 0)
                                newUnit.ethPorts.Add(ptt);
                        }
                    }
                }
                if (protocol == UnitList.Protocols.MPC)
                {
                    newUnit.MPCUnit = (string)cbUnitType.SelectedItem;
                    // The unit numbers start at 1 while the index starts at 0, hence the +1.
                    newUnit.MPCUnitIndex = cbUnitNumber.SelectedIndex + 1;
                    newUnit.MPCUnitSystem = cbUnitSystem.SelectedIndex;
                }
            }

            // Reset for every protocol. Only Ascii units get a separator, a time format and a data
            // timeout of -1 or 100.
            newUnit.timeFormat = "";
            if (protocol == UnitList.Protocols.Ascii)
            {
                if (cbDateAndTimeFormat.IsChecked.GetValueOrDefault())
                    newUnit.timeFormat = GetFormatFromSelectedSeparator(cbDateTimeSeparators.SelectedIndex);
                newUnit.separatorString = ComConvert.separators[cbSeparators.SelectedIndex];
                if (rbEndLine.IsChecked.GetValueOrDefault()) newUnit.dataTimeout = -1;
                else newUnit.dataTimeout = 100;
            }

            // This cannot throw a format error here because CheckDataUnitParameters already
            // required int.TryParse to succeed on this text.
            newUnit.timeout = Convert.ToInt32(tbTimeout.Text);

            return newUnit;
        }

        /// <summary>
        /// Builds the id from a prefix chosen by protocol, and for Ascii and WITS also by
        /// connection, plus the smallest counter from 1 not already taken. The comparison ignores
        /// case: with existing ids "eta1" and "ETA3", an ETH Ascii unit gets "ETA2". When no prefix
        /// applies, the id is just the number.
        /// </summary>
        public static string GetUnitId(UnitList.Connections connection, UnitList.Protocols protocol, List<UnitListType> unitList)
        {
            string namePrefix = "";
            if (protocol == UnitList.Protocols.Ascii)
            {
                if (connection == UnitList.Connections.COM) namePrefix = "CAS";
                else if (connection == UnitList.Connections.ETH) namePrefix = "ETA";
            }
            else if (protocol == UnitList.Protocols.Goes) namePrefix = "ETG";
            else if (protocol == UnitList.Protocols.ModbusAscii) namePrefix = "CMA";
            else if (protocol == UnitList.Protocols.ModbusRtu) namePrefix = "CMR";
            else if (protocol == UnitList.Protocols.ModbusTCP) namePrefix = "EMT";
            else if (protocol == UnitList.Protocols.WITS)
            {
                if (connection == UnitList.Connections.COM) namePrefix = "CWI";
                else if (connection == UnitList.Connections.ETH) namePrefix = "EWI";
            }
            else if (protocol == UnitList.Protocols.HTTP_mCTU) namePrefix = "ETH";
            else if (protocol == UnitList.Protocols.ABPLC) namePrefix = "EAB";
            else if (protocol == UnitList.Protocols.MPC) namePrefix = "EMP";
            int cnt = 1;
            int i = unitList.FindIndex(x => x.id.ToLower() == (namePrefix.ToLower() + cnt.ToString()));
            while (i != -1)
            {
                cnt++;
                i = unitList.FindIndex(x => x.id.ToLower() == (namePrefix.ToLower() + cnt.ToString()));
            }
            return namePrefix + cnt.ToString();
        }

        /// <summary>
        /// Validates and builds the unit before switching tabs, because the channel tab reads
        /// newUnit for its title, filename and channel controls.
        /// </summary>
        private void btnNext0_Click(object sender, RoutedEventArgs e)
        {
            if (CheckDataUnitParameters())
            {
                newUnit = CreateUnit();
                tcAll.SelectedItem = tcTabChannelList;
                ChannelListInit();
            }
        }

        private void btnOK_0_Click(object sender, RoutedEventArgs e)
        {
            if (CheckDataUnitParameters())
            {
                newUnit = CreateUnit();
                // Saving from the first tab returns a null channel list to the caller.
                channelList = null;
                if (MyMessageBox.ShowWindow(this, dictionary.Translate("DoYouWantToSaveChanges?"), dictionary.Translate("Save")))
                {
                    done = true;
                    this.Close();
                }
            }
        }

        /// <summary>
        /// Shows the unit's name and id, selects the current language if the list has that many
        /// entries, and loads the channel file only if no list is held in memory. Nothing is
        /// displayed when the file is missing and no list exists.
        /// </summary>
        private void ChannelListInit()
        {
            tbTitle.Text = newUnit.name + " (" + newUnit.id + ")";
            cbLanguages2.ItemsSource = dictionary.GetLanguageList();
            if (cbLanguages2.Items.Count > dictionary.GetLanguage())
                cbLanguages2.SelectedIndex = dictionary.GetLanguage();
            if (channelList == null)
            {
                string filepath = Path.Combine(mainData.mainDirectoryPath, mainData.unitsFolder, newUnit.channelListFilename);
                if (File.Exists(filepath))
                {
                    UnitList ul = new UnitList(dictionary);
                    channelList = ul.ReadChannelList(filepath);
                }
            }
            if (channelList != null)
            {
                try
                {
                    DisplayChannelList();
                }
                catch (StackOverflowException ex)
                {
                    System.Windows.MessageBox.Show(ex.Message);
                }
            }
        }

        /// <summary>
        /// Fills the view only when there are channels and the view is empty. This keeps Back
        /// followed by Next from adding duplicate controls; callers that want a reload clear the
        /// view first.
        /// </summary>
        private void DisplayChannelList()
        {
            if (channelList != null)
            {
                if (channelList.Count > 0)
                {
                    if (lvChannelList.Items.Count == 0)
                    {
                        // A worker thread adds one control per Dispatcher.Invoke and sleeps 1 ms
                        // between items, so the UI thread can repaint the progress bar while the
                        // window stays disabled. Invoke is synchronous, so i does not change while
                        // the UI thread reads channelList[i].
                        Thread th = new Thread(() =>
                        {
                            lvChannelList.Dispatcher.Invoke(new Action(() =>
                            {
                                pbProgress.Maximum = channelList.Count;
                                gdProgress.Visibility = Visibility.Visible;
                                pbProgress.Value = 0;
                                lblProgress.Content = "0%";
                                btnOK.IsEnabled = false;
                                this.IsEnabled = false;
                            }), null);
                            bool isActive = true;
                            for (int i = 0; i < channelList.Count; i++)
                            {
                                this.Dispatcher.Invoke(new Action(() =>
                                {
                                    pbProgress.Value++;
                                    ucAddOrEditChannelField cf = new ucAddOrEditChannelField(this, Resources, mainData, dictionary, newUnit, unitList, channelList[i], lvChannelList);
                                    cf.MouseLeftButtonDown += cf_MouseLeftButtonDown;
                                    cf.IsOpened = false;
                                    cf.ChannelName = channelList[i].name;
                                    lvChannelList.Items.Add(cf);
                                    // Progress uses i before the item counts, so four channels
                                    // show 0%, 25%, 50% and 75%, and the grid is hidden once the
                                    // loop ends.
                                    lblProgress.Content = Math.Round(((double)i / channelList.Count) * 100, 0) + "%";
                                    // IsVisible is read on the UI thread and copied out. The loop
                                    // stops adding items once the window is no longer shown.
                                    isActive = IsVisible;
                                }), null);
                                Thread.Sleep(1);
                                if (!isActive)
                                {
                                    break;
                                }
                            }
                            // Numbers the added controls and re-enables the window, including when
                            // the loop stopped early.
                            this.Dispatcher.Invoke(new Action(() =>
                            {
                                RefreshChannelList();
                                gdProgress.Visibility = Visibility.Collapsed;
                                btnOK.IsEnabled = true;
                                this.IsEnabled = true;
                            }), null);
                        });
                        // As a background thread it does not keep the process alive if the
                        // application exits during loading.
                        th.IsBackground = true;
                        th.Start();
                    }
                }
            }
        }

        /// <summary>
        /// Renumbers and refreshes the buttons when a channel control is clicked while an item is
        /// selected.
        /// </summary>
        private void cf_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (lvChannelList.SelectedIndex != -1)
                RefreshChannelList();
        }

        private void btnAddNewChannel_Click(object sender, RoutedEventArgs e)
        {
            ChannelListType.TypeOfChannel type = ChannelListType.TypeOfChannel.Standard;
            UnitList.Protocols protocol = UnitList.GetProtocol(newUnit.protocol);
            ChooseChannelType cct = new ChooseChannelType(dictionary, newUnit, Resources);
            cct.Owner = this;
            // A channel is added only if the type dialog reports a chosen type.
            if (cct.ShowWindow(out type))
            {
                AddChannel(type);
            }
        }

        private void AddChannel(ChannelListType.TypeOfChannel channelType)
        {
            ChannelListType newChannel = new ChannelListType();
            newChannel.channelType = channelType;
            // Modbus channel types start with unit id 1.
            if (channelType == ChannelListType.TypeOfChannel.ModbusOutput || channelType == ChannelListType.TypeOfChannel.Modbus) newChannel.ModbusUnitId = 1;
            ucAddOrEditChannelField cf = new ucAddOrEditChannelField(this, Resources, mainData, dictionary, newUnit, unitList, newChannel, lvChannelList);
            cf.ChannelName = "CH " + lvChannelList.Items.Count.ToString();
            cf.CurrentLanguage = cbLanguages2.SelectedIndex;
            cf.HorizontalAlignment = HorizontalAlignment.Stretch;
            // The new control opens expanded, is selected and scrolled into view. The name set
            // above is replaced by RefreshChannelList's numbering.
            cf.IsOpened = true;
            lvChannelList.Items.Add(cf);
            lvChannelList.SelectedIndex = lvChannelList.Items.Count - 1;
            lvChannelList.ScrollIntoView(lvChannelList.Items[lvChannelList.Items.Count - 1]);
            RefreshChannelList();
        }

        /// <summary>
        /// Renumbers every control by its current position, starting at "CH 1", and applies the
        /// selected language. It runs after each add, move, remove or language change.
        /// </summary>
        private void RefreshChannelList()
        {
            for (int i = 0; i < lvChannelList.Items.Count; i++)
            {
                ucAddOrEditChannelField cf = lvChannelList.Items[i] as ucAddOrEditChannelField;
                cf.ChannelName = "CH " + (i + 1).ToString();
                cf.CurrentLanguage = cbLanguages2.SelectedIndex;
            }
            RefreshButtons();
        }

        private void lvChannelList_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Clicking the list itself clears the selection, which disables the remove and move
            // buttons.
            lvChannelList.SelectedIndex = -1;
            RefreshChannelList();
        }

        private void btnMoveUp_Click(object sender, RoutedEventArgs e)
        {
            if (lvChannelList.SelectedIndex > 0)
            {
                int index = lvChannelList.SelectedIndex;
                object infoToMove = lvChannelList.SelectedItem;
                // Removing the item clears the selection, so the selection is set again on the
                // item's new position.
                lvChannelList.Items.Remove(lvChannelList.SelectedItem);
                lvChannelList.Items.Insert(index - 1, infoToMove);
                lvChannelList.SelectedIndex = index - 1;
            }
            RefreshChannelList();
        }

        private void btnMoveDown_Click(object sender, RoutedEventArgs e)
        {
            if (lvChannelList.SelectedIndex < lvChannelList.Items.Count - 1)
            {
                int index = lvChannelList.SelectedIndex;
                object infoToMove = lvChannelList.SelectedItem;
                // RefreshButtons keeps this button disabled on the last item, so the insert
                // position stays within the list.
                lvChannelList.Items.Remove(lvChannelList.SelectedItem);
                lvChannelList.Items.Insert(index + 1, infoToMove);
                lvChannelList.SelectedIndex = index + 1;
            }
            RefreshChannelList();
        }

        private void btnRemove_Click(object sender, RoutedEventArgs e)
        {
            if (lvChannelList.SelectedIndex != -1)
            {
                lvChannelList.Items.RemoveAt(lvChannelList.SelectedIndex);
            }
            RefreshChannelList();
        }

        private void btnLoadFromFile_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Forms.OpenFileDialog openFileDialog1 = new System.Windows.Forms.OpenFileDialog();
            openFileDialog1.DefaultExt = ".txt";
            openFileDialog1.Filter = "Text documents (.txt)|*.txt";
            if (openFileDialog1.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                UnitList ul = new UnitList(dictionary);
                // A loaded file replaces the list in memory. The view is cleared because
                // DisplayChannelList only fills an empty view.
                channelList = ul.ReadChannelList(openFileDialog1.FileName);
                lvChannelList.Items.Clear();
                ChannelListInit();
            }
        }

        private void cbLanguages2_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            RefreshChannelList();
        }

        /// <summary>
        /// All three buttons are disabled when nothing is selected. With a selection, Up is enabled
        /// when it is not first and Down when it is not last.
        /// </summary>
        private void RefreshButtons()
        {
            if (lvChannelList.SelectedIndex == -1)
            {
                btnRemove.IsEnabled = false;
                btnMoveDown.IsEnabled = false;
                btnMoveUp.IsEnabled = false;
            }
            else
            {
                btnRemove.IsEnabled = true;
                if (lvChannelList.SelectedIndex > 0)
                {
                    btnMoveUp.IsEnabled = true;
                }
                if (lvChannelList.SelectedIndex < lvChannelList.Items.Count - 1)
                {
                    btnMoveDown.IsEnabled = true;
                }
            }
        }

        /// <summary>
        /// Asks every control for its channel in display order and keeps the valid ones. It keeps
        /// going after a failure, and the result is false if any control refused.
        /// </summary>
        private bool GetChannelList(out List<ChannelListType> channelList)
        {
            bool isOk = true;
            channelList = new List<ChannelListType>();
            for (int i = 0; i < lvChannelList.Items.Count; i++)
            {
                ucAddOrEditChannelField cf = lvChannelList.Items[i] as ucAddOrEditChannelField;
                ChannelListType cType;
                if (cf.GetChannel(out cType))
                {
                    channelList.Add(cType);
                }
                else isOk = false;
            }

            return isOk;
        }

        private void btnBack_Click(object sender, RoutedEventArgs e)
        {
            // Returns to the unit parameters tab; the channel controls stay in the view for the
            // next visit.
            tcAll.SelectedItem = tcTabUnitParameters;
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            List<ChannelListType> _channelList;
            if (GetChannelList(out _channelList))
            {
                // The channel list is replaced and saving is offered only when every channel
                // control produced a valid channel.
                channelList = _channelList;
                if (MyMessageBox.ShowWindow(this, dictionary.Translate("DoYouWantToSaveChanges?"), dictionary.Translate("Save")))
                {
                    done = true;
                    this.Close();
                }
            }
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            // Closes without setting done, so the caller receives false.
            this.Close();
        }

        private void btnConnectionTest_Click(object sender, RoutedEventArgs e)
        {
            // The test uses the channels on screen only if all are valid and there is at least
            // one. Otherwise it keeps the list in memory, which may be file-loaded or null.
            if (CheckDataUnitParameters())
            {
                newUnit = CreateUnit();
                List<ChannelListType> _channelList;
                if (GetChannelList(out _channelList))
                {
                    if (_channelList.Count > 0)
                        channelList = _channelList;
                }
                // The test and restart buttons swap places while the test window is open;
                // ct_Closed swaps them back.
                btnConnectionTest.Visibility = Visibility.Collapsed;
                btnConnectionTestRestart.Visibility = Visibility.Visible;
                ct = new ConnectionTest(mainData, dictionary);
                ct.Closed += ct_Closed;
                ct.Owner = this;
                ct.ShowWindow(newUnit, channelList);
            }
        }

        /// <summary>
        /// Stops the closed test window's work and restores the start button.
        /// </summary>
        void ct_Closed(object sender, EventArgs e)
        {
            btnConnectionTest.Visibility = Visibility.Visible;
            btnConnectionTestRestart.Visibility = Visibility.Collapsed;
            ConnectionTest cnTest = sender as ConnectionTest;
            cnTest.Stop();
            cnTest = null;
        }

        /// <summary>
        /// Reuses the open test window: stops and clears it, rebuilds the unit and channels from
        /// the current controls, and starts again. It does nothing if no test was opened, and the
        /// window stays stopped if validation fails.
        /// </summary>
        private void btnConnectionTestRestart_Click(object sender, RoutedEventArgs e)
        {
            if (ct != null)
            {
                ct.Stop();
                ct.Clear();
                if (CheckDataUnitParameters())
                {
                    newUnit = CreateUnit();
                    List<ChannelListType> _channelList;
                    if (GetChannelList(out _channelList))
                    {
                        if (_channelList.Count > 0)
                            channelList = _channelList;
                    }
                    ct.Start(newUnit, channelList);
                }
            }
        }

        private void lvChannelList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            RefreshButtons();
        }

        /// <summary>
        /// Pump numbers range 1 to 32 and BoostPump numbers 1 to 2; other types keep the previous
        /// range. The channel list is dropped because MPC channel files depend on the unit type.
        /// </summary>
        private void cbUnitType_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if ((string)cbUnitType.SelectedItem == "Pump")
                cbUnitNumber.ItemsSource = Enumerable.Range(1, 32).ToArray();
            else if ((string)cbUnitType.SelectedItem == "BoostPump")
                cbUnitNumber.ItemsSource = Enumerable.Range(1, 2).ToArray();
            channelList = null;
            lvChannelList.Items.Clear();
        }
    }
}
