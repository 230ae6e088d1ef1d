/*
 * A WPF control that shows the latest value of one channel and lets the user set its total or
 * reset it to zero. The constructor subscribes one handler to both the received and the repeated
 * data events of the reader port. Each event finds the channel's position in the port's channel
 * list, takes that element of the sample array and posts the formatted value to the UI thread. Set
 * parses the text box and passes the number to SetTotal, and Reset passes 0.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace cm
{
    /// <summary>
    /// One row of a totalizer or virtual channel: its live value, and a new value set (or reset
    /// to 0) through DataReaderPort.SetTotal, which also writes device totals to the DMH.
    /// </summary>
    public partial class ucSetTotalField : UserControl
    {
        private dravevo.DataExportOptionsType dataFormatOptions = null;
        private dravevo.DataReaderPort dataReaderPort;
        private dravevo.ChannelListType channel;

        public ucSetTotalField(dravevo.MainData mainData, dravevo.DataReaderPort dataReaderPort, dravevo.ChannelListType channel, PLCComm.DataPort.ChannelConfig channelConfig)
        {
            // Only DigitsPrograms is read from these Excel export options, as the digit count used
            // to format the shown value.
            dataFormatOptions = new dravevo.DataExportOptionsType(mainData, dravevo.DataExportOptionsType.SettingsType.Excel);
            this.dataReaderPort = dataReaderPort;
            this.channel = channel;

            InitializeComponent();

            this.tbChannelName.Text = channel.nameTranslated;

            dataReaderPort.dataReceived += new dravevo.DataReaderPort.DataReceived(dataReaderPort_data);
            dataReaderPort.dataRepeated += new dravevo.DataReaderPort.DataRepeated(dataReaderPort_data);
        }

        private void dataReaderPort_data(dravevo.DataReaderPort port, double[] data)
        {
            // The index is looked up again on every event. -1 means the channel is not in the
            // list, and the length check skips a data array shorter than the list.
            int i = dataReaderPort.dataReaderChannelList.channelListDAS.IndexOf(this.channel);
            if (i != -1 && i < data.Length)
            {
                double value = data[i];
                // The events may arrive off the UI thread, so the label is set through the
                // dispatcher.
                this.Dispatcher.Invoke(() =>
                {
                    this.lblCurrentValue.Content = dravevo.ConvertDouble.ToDouble(value, dataFormatOptions.DigitsPrograms);
                });
            }
        }

        private void btnSet_Click(object sender, RoutedEventArgs e)
        {
            if (dravevo.ConvertDouble.TryConvertToDouble(tbNewValue.Text, out double newValue))
            {
                tbNewValue.Foreground = Brushes.Black;
                dataReaderPort.SetTotal(channel.name, newValue);
            }
            else
            {
                // Red text marks input that did not parse, and SetTotal is not called for it.
                tbNewValue.Foreground = Brushes.Red;
            }
        }

        private void btnReset_Click(object sender, RoutedEventArgs e)
        {
            dataReaderPort.SetTotal(channel.name, 0);
        }
    }
}
