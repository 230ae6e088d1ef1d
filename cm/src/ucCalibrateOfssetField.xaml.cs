/*
 * Shows one input channel's live value and lets the user shift its offset so that the current
 * reading becomes a typed target. The row subscribes to both the port's dataReceived and
 * dataRepeated events. Each handler finds the channel's position in channelListDAS, takes the
 * value at that index in the data array, keeps it unrounded and displays it rounded. Save adds the
 * difference between the target and that stored value to the offset. Reset restores the offset
 * loaded from file.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace cm
{
    /// <summary>
    /// Логика взаимодействия для ucCalibrateOfssetField.xaml
    /// </summary>
    public partial class ucCalibrateOfssetField : UserControl
    {
        private dravevo.MainData mainData;
        /// <summary>
        /// Built with the Excel export settings. Only DigitsPrograms is used here, to round the
        /// displayed value.
        /// </summary>
        private dravevo.DataExportOptionsType dataFormatOptions = null;

        private dravevo.DataReaderPort dataReaderPort;

        private dravevo.ChannelListType channel;



        public ucCalibrateOfssetField(dravevo.MainData mainData, dravevo.DataReaderPort dataReaderPort, dravevo.ChannelListType channel)
        {
            this.mainData = mainData;
            dataFormatOptions = new dravevo.DataExportOptionsType(mainData, dravevo.DataExportOptionsType.SettingsType.Excel);

            this.dataReaderPort = dataReaderPort;
            this.channel = channel;

            InitializeComponent();

            this.tbChannelName.Text = channel.nameTranslated;

            // The handlers are attached to the shared port for the life of this control.
            dataReaderPort.dataReceived += new dravevo.DataReaderPort.DataReceived(dataReaderPort_dataReceived);
            dataReaderPort.dataRepeated += new dravevo.DataReaderPort.DataRepeated(dataReaderPort_dataRepeated);
        }



        /// <summary>
        /// Last unrounded reading for this channel. It stays 0 until the first data arrives.
        /// </summary>
        double currentValue;

        private void dataReaderPort_dataReceived(dravevo.DataReaderPort port, double[] data)
        {
            for (int i = 0; i < dataReaderPort.dataReaderChannelList.channelListDAS.Count; i++)
            {
                // The channel's position in channelListDAS is its index into the data array.
                if (dataReaderPort.dataReaderChannelList.channelListDAS[i] == this.channel)
                {
                    // Skips the update when the data array is shorter than the channel list.
                    if(i < data.Length)
                    {
                        currentValue = data[i];  // Store the original non-rounding value

                        // Invoke runs the label update on the control's UI thread and waits until
                        // it finishes.
                        this.Dispatcher.Invoke(() =>
                        {
                            this.lblCurrentValue.Content = dravevo.ConvertDouble.ToDouble(data[i], dataFormatOptions.DigitsPrograms);
                        });
                    }
                }
            }
        }

        private void dataReaderPort_dataRepeated(dravevo.DataReaderPort port, double[] data)
        {
            for (int i = 0; i < dataReaderPort.dataReaderChannelList.channelListDAS.Count; i++)
            {
                if (dataReaderPort.dataReaderChannelList.channelListDAS[i] == this.channel)
                {
                    if (i < data.Length)
                    {
                        currentValue = data[i];  // Store the original non-rounding value

                        this.Dispatcher.Invoke(() =>
                        {
                            this.lblCurrentValue.Content = dravevo.ConvertDouble.ToDouble(data[i], dataFormatOptions.DigitsPrograms);
                        });
                    }
                }
            }
        }



        /// <summary>
        /// Marks the text red when it does not parse as a number, and black when it does.
        /// </summary>
        private bool CheckData()
        {
            double v;
            if(dravevo.ConvertDouble.TryConvertToDouble(tbNewValue.Text, out v))
            {
                tbNewValue.Foreground = Brushes.Black;
                return true;
            }
            else
            {
                tbNewValue.Foreground = Brushes.Red;
                return false;
            }
        }

        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            if (CheckData())
            {
                double newValue;
                dravevo.ConvertDouble.TryConvertToDouble(tbNewValue.Text, out newValue);
                // Example: with an offset of 1.0, a current reading of 10.2 and a typed value of
                // 10.0, the offset becomes 0.8. Each save adjusts relative to the most recent
                // reading.
                this.channel.Offset += (newValue - this.currentValue);
            }
        }

        private void btnReset_Click(object sender, RoutedEventArgs e)
        {
            this.channel.Offset = this.channel.OffsetFromFile;
        }
    }
}
