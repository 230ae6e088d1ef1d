/*
 * Lets the user choose the filter value for one input channel. The drop-down always offers 0
 * through 10 and is extended up to the channel's FilterChannelList. A new selection is written
 * straight into the channel's Filter.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace cm
{
    /// <summary>
    /// Логика взаимодействия для ucChannelSettingsField.xaml
    /// </summary>
    public partial class ucChannelSettingsField : UserControl
    {
        private dravevo.MainData mainData;

        private dravevo.DataReaderPort dataReaderPort;

        private dravevo.ChannelListType channel;

        int[] filterValues = { 0, 1, 2, 3, 4, 5, 6, 7, 8, 9, 10 };



        public ucChannelSettingsField(dravevo.MainData mainData, dravevo.DataReaderPort dataReaderPort, dravevo.ChannelListType channel)
        {
            this.mainData = mainData;

            this.dataReaderPort = dataReaderPort;
            this.channel = channel;

            InitializeComponent();

            this.tbChannelName.Text = channel.nameTranslated;

            foreach (int v in filterValues)
                this.cbFilter.Items.Add(v);

            // For example, a FilterChannelList of 15 adds 11 through 15. Values of 10 or below add
            // nothing.
            for (int v = filterValues.Last() + 1; v <= channel.FilterChannelList; v++)
                this.cbFilter.Items.Add(v);

            // The handler is attached after the initial selection, so setting it does not write
            // back. If Filter is not among the items, nothing is selected.
            this.cbFilter.SelectedItem = this.channel.Filter;
            this.cbFilter.SelectionChanged += CbFilter_SelectionChanged;
        }

        private void CbFilter_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            channel.Filter = (int)this.cbFilter.SelectedItem;
        }
    }
}
