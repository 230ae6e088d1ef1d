/*
 * Builds a settings window for the data reader port's channels, with tabs for totals, outputs,
 * input channel settings, input offset calibration and virtual channels. When the window loads, it
 * creates one row control per channel. For totals and outputs backed by the device, it first reads
 * the configuration through the port. A tab is hidden when its list is empty. A one-second timer
 * refreshes the output rows while the window is open. It is started only if output rows exist and
 * is stopped when the window closes.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace cm
{
    /// <summary>
    /// Логика взаимодействия для Settings.xaml
    /// </summary>
    public partial class Settings : Window
    {
        private dravevo.MainData mainData;
        private dct.LngDictionary dictionary;

        /// <summary>
        /// Ticks every second on the UI thread. It is configured in the constructor but started
        /// only from Window_Loaded.
        /// </summary>
        private DispatcherTimer timer1 = new DispatcherTimer();

        private dravevo.DataReaderPort dataReaderPort;

        public Settings(dravevo.MainData mainData, dct.LngDictionary dictionary, dravevo.DataReaderPort dataReaderPort)
        {
            timer1.Tick += new System.EventHandler(this.timer1_Timer);
            timer1.Interval = TimeSpan.FromMilliseconds(1000);

            this.mainData = mainData;
            this.dictionary = dictionary;
            this.dataReaderPort = dataReaderPort;

            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // With no totals the Totals tab is hidden, which also keeps it from being chosen as
            // the start tab below.
            if(dataReaderPort.dataReaderChannelList.channelListTotals.Count > 0)
            {
                foreach(dravevo.ChannelListType channel in dataReaderPort.dataReaderChannelList.channelListTotals)
                {
                    if(channel.IsDMHTotal)
                    {
                        PLCComm.DataPort.ChannelConfig channelConfig;
                        // If reading the channel configuration fails, no row is added, so that
                        // channel is simply absent from the Totals list.
                        if(dataReaderPort.dataObject.dataPort.Read_ChannelConfig_WithoutNameAndUnit(channel.DMHChannelNumber, 1000, out channelConfig))
                        {
                            ucSetTotalField uscsf = new ucSetTotalField(this.mainData, dataReaderPort, channel, channelConfig);
                            lvTotals.Items.Add(uscsf);
                        }
                        else
                        {
                            // error
                        }
                    }
                    else
                    {
                        // Totals not backed by the device get a row with a null configuration.
                        ucSetTotalField uscsf = new ucSetTotalField(this.mainData, dataReaderPort, channel, null);
                        lvTotals.Items.Add(uscsf);
                    }
                }
            }
            else
            {
                this.tiTotals.Visibility = Visibility.Hidden;
            }

            if(dataReaderPort.dataReaderChannelList.channelListOutputs.Count > 0)
            {
                foreach(dravevo.ChannelListType channel in dataReaderPort.dataReaderChannelList.channelListOutputs)
                {
                    if (channel.IsDMHOutput)
                    {
                        PLCComm.DataPort.OutputChannelConfig channelConfig;
                        if (dataReaderPort.dataObject.dataPort.Read_OutputChannelConfig(channel.DMHOutputChannelNumber, 1000, out channelConfig))
                        {
                            // Thresholds read from the device overwrite the values held in the
                            // shared channel object, so other users of that channel see them too.
                            channel.OutputMinThreshold = channelConfig.MinValue;
                            channel.OutputMaxThreshold = channelConfig.MaxValue;

                            // Maps the device's integer Mode onto the enum member with the same
                            // underlying value. For example, Mode 2 selects the member whose value
                            // is 2. If no member matches, WorkMode keeps its previous value.
                            foreach(dravevo.ChannelListType.OutputWorkModes v in Enum.GetValues(typeof(dravevo.ChannelListType.OutputWorkModes)))
                            {
                                if((int)v == channelConfig.Mode)
                                {
                                    channel.WorkMode = v;
                                    break;
                                }
                            }

                            ucOutputSetPointField usfosf = new ucOutputSetPointField(this.mainData, dataReaderPort, channel, channelConfig);
                            lvOutputs.Items.Add(usfosf);
                        }
                        else
                        {
                            // error
                        }
                    }
                    else
                    {
                        ucOutputSetPointField usfosf = new ucOutputSetPointField(this.mainData, dataReaderPort, channel, null);
                        lvOutputs.Items.Add(usfosf);
                    }
                }

                // Checks the rows actually added, not the channel count, because failed device
                // reads add no row. If every read failed, the timer never starts.
                if(lvOutputs.Items.Count > 0)
                    timer1.Start();
            }
            else
            {
                this.tiOutputs.Visibility = Visibility.Hidden;
            }



            // Input channels are walked twice, once for the settings rows and once for the
            // calibration rows. These two tabs are never hidden, even when there are no inputs.
            foreach(dravevo.ChannelListType channel in dataReaderPort.dataReaderChannelList.channelListInputs)
            {
                ucChannelSettingsField ucsf = new ucChannelSettingsField(mainData, dataReaderPort, channel);
                lvChannelSettings.Items.Add(ucsf);
            }
            foreach (dravevo.ChannelListType channel in dataReaderPort.dataReaderChannelList.channelListInputs)
            {
                ucCalibrateOfssetField ucsf = new ucCalibrateOfssetField(mainData, dataReaderPort, channel);
                lvCalibrateOffset.Items.Add(ucsf);
            }
            if (dataReaderPort.dataReaderChannelList.channelListVirtualChannels.Count > 0)
            {
                foreach (dravevo.ChannelListType channel in dataReaderPort.dataReaderChannelList.channelListVirtualChannels)
                {
                    // Virtual channels reuse the totals row control with a null configuration.
                    ucSetTotalField uscsf = new ucSetTotalField(this.mainData, dataReaderPort, channel, null);
                    lvVirtualChannels.Items.Add(uscsf);
                }
            }
            else
            {
                this.tiVirtual.Visibility = Visibility.Hidden;
            }

            // The start tab is the first of Totals, then Outputs, that was not hidden above.
            // Otherwise Channel Settings is used.
            if (this.tiTotals.Visibility == Visibility.Visible)
                this.tcTabs.SelectedItem = this.tiTotals;
            else
            {
                if (this.tiOutputs.Visibility == Visibility.Visible)
                    this.tcTabs.SelectedItem = this.tiOutputs;
                else
                    this.tcTabs.SelectedItem = this.tiChannelSettings;
            }

        }

        /// <summary>
        /// Only the first output channel decides whether the rows are refreshed from device data.
        /// This index is only reached once output rows exist, since the timer starts only then.
        /// </summary>
        private void timer1_Timer(object sender, EventArgs e)
        {
            if(dataReaderPort.dataReaderChannelList.channelListOutputs[0].IsDMHOutput)
            {
                if(dataReaderPort.dataObject.dataPort != null)
                {
                    // If the port is missing, disconnected or the read fails, the rows are not
                    // refreshed on this tick. They keep their last shown state.
                    if(dataReaderPort.dataObject.dataPort.IsConnected)
                    {
                        PLCComm.DataPort.OutputsState outputsState;
                        if (dataReaderPort.dataObject.dataPort.Read_OutputsState(1, 1000, out outputsState))
                        {
                            foreach (ucOutputSetPointField uc in lvOutputs.Items)
                            {
                                uc.RefreshOutputState(outputsState.data);
                            }
                        }
                    }
                }
            }
            else
            {
                // Outputs not backed by the device refresh from their own channel data, with no
                // device read.
                foreach (ucOutputSetPointField uc in lvOutputs.Items)
                {
                    uc.RefreshOutputState();
                }
            }
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Stops the timer so that ticks do not keep reading the port after the window is gone.
        /// </summary>
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            timer1.Stop();
        }
    }
}
