/*
 * Shows one output channel's row for editing its switching thresholds and showing its on/off
 * state. The constructor fills and enables only the min/max boxes that each of the three work
 * modes uses. CheckData colours those boxes, and btnSave_Click writes the parsed values to one of
 * two places: the device config, for device outputs, or the channel's own threshold fields, for
 * local outputs. The state label is set by one of two RefreshOutputState overloads: one reads the
 * channel's computed OutValue, the other reads a byte array of device output states. Both
 * overloads set WPF label properties directly, so callers must run them on the UI thread.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;

namespace cm
{
    /// <summary>
    /// Логика взаимодействия для ucOutputSetPointField.xaml
    /// </summary>
    public partial class ucOutputSetPointField : UserControl
    {
        private dravevo.MainData mainData;
        /// <summary>
        /// Used only when saving a device output, to reach the data port that sends the changed
        /// config.
        /// </summary>
        private dravevo.DataReaderPort dataReaderPort;
        private dravevo.ChannelListType channel;
        /// <summary>
        /// Read and changed only in the device branch of btnSave_Click. The three threshold pairs
        /// of local outputs live on channel instead.
        /// </summary>
        private PLCComm.DataPort.OutputChannelConfig channelConfig;
        /// <summary>
        /// Supplies DigitsPrograms, the digit count used when thresholds are put into the text
        /// boxes.
        /// </summary>
        private dravevo.DataExportOptionsType dataFormatOptions = null;




        /// <summary>
        /// channelConfig is null for outputs not held on the device. For device outputs it is the
        /// config read when the window loaded.
        /// </summary>
        public ucOutputSetPointField(dravevo.MainData mainData, dravevo.DataReaderPort dataReaderPort, dravevo.ChannelListType channel,
            PLCComm.DataPort.OutputChannelConfig channelConfig)
        {
            this.mainData = mainData;
            // Built from mainData with Excel settings. Only its DigitsPrograms value is used here.
            dataFormatOptions = new dravevo.DataExportOptionsType(mainData, dravevo.DataExportOptionsType.SettingsType.Excel);

            this.dataReaderPort = dataReaderPort;
            this.channel = channel;
            this.channelConfig = channelConfig;

            // Must run before the named controls are touched, because WPF creates tbChannelName
            // and the threshold boxes inside InitializeComponent.
            InitializeComponent();

            this.tbChannelName.Text = channel.nameTranslated;

            // A box is filled and enabled only if its work mode uses that bound. Boxes for unused
            // bounds stay empty and disabled.
            if (channel.WorkMode == dravevo.ChannelListType.OutputWorkModes.Min || channel.WorkMode == dravevo.ChannelListType.OutputWorkModes.MinMax)
                this.tbMinValue.Text = dravevo.ConvertDouble.ToDouble(channel.OutputMinThreshold, dataFormatOptions.DigitsPrograms).ToString();
            else
                this.tbMinValue.IsEnabled = false;

            // Max bounds follow the same rule as min bounds. Example: WorkMode Min fills
            // tbMinValue and leaves tbMaxValue empty and disabled. MinMax fills both boxes.
            if (channel.WorkMode == dravevo.ChannelListType.OutputWorkModes.Max || channel.WorkMode == dravevo.ChannelListType.OutputWorkModes.MinMax)
                this.tbMaxValue.Text = dravevo.ConvertDouble.ToDouble(channel.OutputMaxThreshold, dataFormatOptions.DigitsPrograms).ToString();
            else
                this.tbMaxValue.IsEnabled = false;

            // The second and third modes repeat the rule for their own box pairs and thresholds,
            // independently of the first mode.
            if (channel.WorkMode2 == dravevo.ChannelListType.OutputWorkModes.Min || channel.WorkMode2 == dravevo.ChannelListType.OutputWorkModes.MinMax)
                this.tbMinValue2.Text = dravevo.ConvertDouble.ToDouble(channel.OutputMinThreshold2, dataFormatOptions.DigitsPrograms).ToString();
            else
                this.tbMinValue2.IsEnabled = false;

            if (channel.WorkMode2 == dravevo.ChannelListType.OutputWorkModes.Max || channel.WorkMode2 == dravevo.ChannelListType.OutputWorkModes.MinMax)
                this.tbMaxValue2.Text = dravevo.ConvertDouble.ToDouble(channel.OutputMaxThreshold2, dataFormatOptions.DigitsPrograms).ToString();
            else
                this.tbMaxValue2.IsEnabled = false;

            if (channel.WorkMode3 == dravevo.ChannelListType.OutputWorkModes.Min || channel.WorkMode3 == dravevo.ChannelListType.OutputWorkModes.MinMax)
                this.tbMinValue3.Text = dravevo.ConvertDouble.ToDouble(channel.OutputMinThreshold3, dataFormatOptions.DigitsPrograms).ToString();
            else
                this.tbMinValue3.IsEnabled = false;

            if (channel.WorkMode3 == dravevo.ChannelListType.OutputWorkModes.Max || channel.WorkMode3 == dravevo.ChannelListType.OutputWorkModes.MinMax)
                this.tbMaxValue3.Text = dravevo.ConvertDouble.ToDouble(channel.OutputMaxThreshold3, dataFormatOptions.DigitsPrograms).ToString();
            else
                this.tbMaxValue3.IsEnabled = false;
        }



        /// <summary>
        /// Shows the locally computed state, where an OutValue of 1 means on and any other value
        /// means off.
        /// </summary>
        public void RefreshOutputState()
        {
            // The comparison is exact, so an OutValue of 0, 2 or any other value shows OFF.
            if(this.channel.OutValue == 1)
            {
                this.lblCurrentValue.Content = "ON";
                this.lblCurrentValue.Foreground = Brushes.Green;
            }
            else
            {
                this.lblCurrentValue.Content = "OFF";
                this.lblCurrentValue.Foreground = Brushes.Red;
            }
        }

        /// <summary>
        /// DMHOutputChannelNumber is 1-based in data, so channel 3 reads data[2]. An index past the
        /// end of data, or a non-device channel, leaves the label unchanged. Channel numbers of 0
        /// or below would give a negative index.
        /// </summary>
        public void RefreshOutputState(byte[] data)
        {
            if(channel.IsDMHOutput)
            {
                // Example: DMHOutputChannelNumber 5 with a 4-byte array gives 4 < 4, which is
                // false, so the label keeps its last text.
                if(channel.DMHOutputChannelNumber-1 < data.Length)
                {
                    // Only a byte of exactly 1 counts as ON. Any other byte, such as 0 or 255,
                    // shows OFF.
                    if(data[channel.DMHOutputChannelNumber - 1] == 1)
                    {
                        this.lblCurrentValue.Content = "ON";
                        this.lblCurrentValue.Foreground = Brushes.Green;
                    }
                    else
                    {
                        this.lblCurrentValue.Content = "OFF";
                        this.lblCurrentValue.Foreground = Brushes.Red;
                    }
                }
            }
        }


        /// <summary>
        /// Checks only the boxes their modes use. Every bad field is marked red rather than
        /// stopping at the first one, so the operator sees them all. Returns true only when all
        /// used fields parse.
        /// </summary>
        private bool CheckData()
        {
            // Set by any failed parse and never cleared, so one bad box makes the whole check fail
            // even when later boxes parse.
            bool error = false;
            // Boxes whose mode does not use them are skipped, so their empty text cannot fail
            // validation.
            if (this.channel.WorkMode == dravevo.ChannelListType.OutputWorkModes.Min || this.channel.WorkMode == dravevo.ChannelListType.OutputWorkModes.MinMax)
            {
                double v;
                if (dravevo.ConvertDouble.TryConvertToDouble(this.tbMinValue.Text, out v))
                {
                    this.tbMinValue.Foreground = Brushes.Black;
                }
                else
                {
                    this.tbMinValue.Foreground = Brushes.Red;
                    error = true;
                }
            }
            
            // A MinMax mode enters both this block and the min block, so both of its boxes must
            // parse.
            if (this.channel.WorkMode == dravevo.ChannelListType.OutputWorkModes.Max || this.channel.WorkMode == dravevo.ChannelListType.OutputWorkModes.MinMax)
            {
                double v;
                if (dravevo.ConvertDouble.TryConvertToDouble(this.tbMaxValue.Text, out v))
                {
                    this.tbMaxValue.Foreground = Brushes.Black;
                }
                else
                {
                    this.tbMaxValue.Foreground = Brushes.Red;
                    error = true;
                }
            }


            // The second pair is checked even for device outputs, although the save step writes
            // only the first pair for them.
            if (this.channel.WorkMode2 == dravevo.ChannelListType.OutputWorkModes.Min || this.channel.WorkMode2 == dravevo.ChannelListType.OutputWorkModes.MinMax)
            {
                double v;
                if (dravevo.ConvertDouble.TryConvertToDouble(this.tbMinValue2.Text, out v))
                {
                    this.tbMinValue2.Foreground = Brushes.Black;
                }
                else
                {
                    this.tbMinValue2.Foreground = Brushes.Red;
                    error = true;
                }
            }

            if (this.channel.WorkMode2 == dravevo.ChannelListType.OutputWorkModes.Max || this.channel.WorkMode2 == dravevo.ChannelListType.OutputWorkModes.MinMax)
            {
                double v;
                if (dravevo.ConvertDouble.TryConvertToDouble(this.tbMaxValue2.Text, out v))
                {
                    this.tbMaxValue2.Foreground = Brushes.Black;
                }
                else
                {
                    this.tbMaxValue2.Foreground = Brushes.Red;
                    error = true;
                }
            }


            // The third pair is checked under the same rule, using WorkMode3.
            if (this.channel.WorkMode3 == dravevo.ChannelListType.OutputWorkModes.Min || this.channel.WorkMode3 == dravevo.ChannelListType.OutputWorkModes.MinMax)
            {
                double v;
                if (dravevo.ConvertDouble.TryConvertToDouble(this.tbMinValue3.Text, out v))
                {
                    this.tbMinValue3.Foreground = Brushes.Black;
                }
                else
                {
                    this.tbMinValue3.Foreground = Brushes.Red;
                    error = true;
                }
            }

            if (this.channel.WorkMode3 == dravevo.ChannelListType.OutputWorkModes.Max || this.channel.WorkMode3 == dravevo.ChannelListType.OutputWorkModes.MinMax)
            {
                double v;
                if (dravevo.ConvertDouble.TryConvertToDouble(this.tbMaxValue3.Text, out v))
                {
                    this.tbMaxValue3.Foreground = Brushes.Black;
                }
                else
                {
                    this.tbMaxValue3.Foreground = Brushes.Red;
                    error = true;
                }
            }

            // Inverted so that true means every used box parsed.
            return !error;
        }


        /// <summary>
        /// For device outputs only the first min/max pair is written, narrowed to float and sent
        /// with a 1000 ms timeout. For local outputs all three pairs are written to the channel.
        /// Nothing happens if validation fails, or if a device output has no config.
        /// </summary>
        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            if(CheckData())
            {
                // Device outputs are written to the device config, while local outputs are written
                // to the channel's threshold fields.
                if(channel.IsDMHOutput)
                {
                    // A device output with no config gets no feedback: the boxes may be black and
                    // valid, yet nothing is written or sent.
                    if(channelConfig != null)
                    {
                        // The -1 starting values are never stored, because each one is assigned
                        // only inside its own parsed branch.
                        double minValue = -1;
                        double maxValue = -1;

                        if (this.channel.WorkMode == dravevo.ChannelListType.OutputWorkModes.Min || this.channel.WorkMode == dravevo.ChannelListType.OutputWorkModes.MinMax)
                        {
                            // CheckData has already parsed this text. If parsing still fails, the
                            // method returns without sending, but MinValue may already have been
                            // changed on the config object.
                            if (!dravevo.ConvertDouble.TryConvertToDouble(this.tbMinValue.Text, out minValue))
                                return;
                            // The cast to float can change the value slightly. For example, 0.1
                            // becomes the nearest float, not exactly 0.1.
                            channelConfig.MinValue = (float)minValue;
                        }

                        if (this.channel.WorkMode == dravevo.ChannelListType.OutputWorkModes.Max || this.channel.WorkMode == dravevo.ChannelListType.OutputWorkModes.MinMax)
                        {
                            if (!dravevo.ConvertDouble.TryConvertToDouble(this.tbMaxValue.Text, out maxValue))
                                return;
                            // If WorkMode is Min, this block is skipped, and MaxValue keeps
                            // whatever value the config already held.
                            channelConfig.MaxValue = (float)maxValue;
                        }

                        // Sends the whole config, so any bound left unchanged above is sent again
                        // with its existing value.
                        dataReaderPort.dataObject.dataPort.Send_OutputChannelConfig(channelConfig, 1000);
                    }
                }
                else
                {
                    // An early return here leaves any thresholds assigned above already changed on
                    // the channel.
                    double minValue = -1;
                    double maxValue = -1;

                    // Writes the first pair. The value stored is the parsed box text, so saving
                    // unchanged text stores the number as it was formatted with DigitsPrograms,
                    // not any earlier, more precise value.
                    if (this.channel.WorkMode == dravevo.ChannelListType.OutputWorkModes.Min || this.channel.WorkMode == dravevo.ChannelListType.OutputWorkModes.MinMax)
                    {
                        if (!dravevo.ConvertDouble.TryConvertToDouble(this.tbMinValue.Text, out minValue))
                            return;
                        // Assigned at once, before the remaining boxes are parsed, so thresholds
                        // are updated one at a time rather than together.
                        this.channel.OutputMinThreshold = minValue;
                    }

                    if (this.channel.WorkMode == dravevo.ChannelListType.OutputWorkModes.Max || this.channel.WorkMode == dravevo.ChannelListType.OutputWorkModes.MinMax)
                    {
                        if (!dravevo.ConvertDouble.TryConvertToDouble(this.tbMaxValue.Text, out maxValue))
                            return;
                        this.channel.OutputMaxThreshold = maxValue;
                    }


                    // The second pair is governed by WorkMode2 alone. A disabled box is never
                    // read.
                    if (this.channel.WorkMode2 == dravevo.ChannelListType.OutputWorkModes.Min || this.channel.WorkMode2 == dravevo.ChannelListType.OutputWorkModes.MinMax)
                    {
                        if (!dravevo.ConvertDouble.TryConvertToDouble(this.tbMinValue2.Text, out minValue))
                            return;
                        this.channel.OutputMinThreshold2 = minValue;
                    }

                    if (this.channel.WorkMode2 == dravevo.ChannelListType.OutputWorkModes.Max || this.channel.WorkMode2 == dravevo.ChannelListType.OutputWorkModes.MinMax)
                    {
                        if (!dravevo.ConvertDouble.TryConvertToDouble(this.tbMaxValue2.Text, out maxValue))
                            return;
                        this.channel.OutputMaxThreshold2 = maxValue;
                    }


                    // The third pair is governed by WorkMode3 alone, by the same rule.
                    if (this.channel.WorkMode3 == dravevo.ChannelListType.OutputWorkModes.Min || this.channel.WorkMode3 == dravevo.ChannelListType.OutputWorkModes.MinMax)
                    {
                        if (!dravevo.ConvertDouble.TryConvertToDouble(this.tbMinValue3.Text, out minValue))
                            return;
                        this.channel.OutputMinThreshold3 = minValue;
                    }

                    if (this.channel.WorkMode3 == dravevo.ChannelListType.OutputWorkModes.Max || this.channel.WorkMode3 == dravevo.ChannelListType.OutputWorkModes.MinMax)
                    {
                        if (!dravevo.ConvertDouble.TryConvertToDouble(this.tbMaxValue3.Text, out maxValue))
                            return;
                        // No send step follows in this branch. The new thresholds stay on the
                        // channel object.
                        this.channel.OutputMaxThreshold3 = maxValue;
                    }
                }
            }
        }
    }
}
