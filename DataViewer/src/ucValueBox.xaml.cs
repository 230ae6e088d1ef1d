using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Controls;
using System.Windows.Media;
using dravevo;
using dct;

namespace DataViewer
{
    /// <summary>
    /// Digital value box of one channel: its name, latest value and unit on the channel colour,
    /// framed red while an alarm is on. A channel whose unit is a text list shows the text of the
    /// value (the list file is [unit].txt in the config folder, lines "value;text").
    /// </summary>
    public partial class ucValueBox : UserControl
    {
        private bool isText;
        private List<UnitList.ValueTextType> textList = new List<UnitList.ValueTextType>();

        public ucValueBox(JobType job, ChannelViewType channel, LngDictionary dictionary, bool isText)
        {
            InitializeComponent();
            this.isText = isText;
            tbName.Text = channel.channelNameUser;
            tbUnit.Text = isText ? "" : channel.channelUnitNameUser;
            ToolTip = job.name + ": " + channel.unitNameUser + " (" + channel.unitConnection + ") " + channel.channelNameUser;
            MainData mainData = MainWindow.Instance.mainData;
            if (isText) textList = UnitList.GetTextList(Path.Combine(mainData.mainDirectoryPath, mainData.configFolder, channel.channelUnitName + ".txt"), dictionary);
        }

        public void ChannelColor(SolidColorBrush color)
        {
            bdBox.Background = color;
        }

        /// <summary>
        /// Shows the value (NaN: no value) and frames the box red while an alarm is on
        /// </summary>
        public void SetValue(double value, bool alarm)
        {
            if (double.IsNaN(value)) tbValue.Text = "---";
            else if (isText)
            {
                var item = textList.Find(x => x.value == (int)Math.Round(value));
                tbValue.Text = item != null ? item.text : ((int)Math.Round(value)).ToString();
            }
            else tbValue.Text = value.ToString("0.###");
            bdBox.BorderBrush = alarm ? Brushes.Red : Brushes.Transparent;
        }
    }
}
