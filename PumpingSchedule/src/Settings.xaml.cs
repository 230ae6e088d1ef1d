/*
 * Each channel of the job's kind gets a check box for the custom page. A channel whose unit the
 * converter knows also gets a row in the units grid, with a combo box of the units of the same
 * physical size. The two dictionaries keyed by channel carry these boxes from the constructor to
 * btnOK_Click. That handler writes the choices into the channel objects themselves and sets
 * DialogResult, so nothing changes before OK.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace PumpingSchedule
{
    /// <summary>
    /// Settings of the pumping-schedule view: the unit shown for each channel and the channels of
    /// the custom page. Only the channels of the job's kind (job simulation or job) are offered.
    /// </summary>
    public partial class Settings : Window
    {
        private dravevo.LDData ldData;
        private List<dravevo.PumpingScheduleType.ChannelIntType> channels;
        private Dictionary<dravevo.PumpingScheduleType.ChannelIntType, ComboBox> unitBoxes = new Dictionary<dravevo.PumpingScheduleType.ChannelIntType, ComboBox>();
        private Dictionary<dravevo.PumpingScheduleType.ChannelIntType, CheckBox> customBoxes = new Dictionary<dravevo.PumpingScheduleType.ChannelIntType, CheckBox>();

        public Settings(dravevo.LDData ldData, dct.LngDictionary dictionary, dravevo.UnitConverter unitConverter, string startTabItemTag, bool isJobSimulation)
        {
            InitializeComponent();
            this.ldData = ldData;

            // FindAll keeps the very channel objects of ldData's settings, so the writes in
            // btnOK_Click land in ldData.
            channels = ldData.pumpingScheduleSettings.ChannelListSettings.FindAll(x => isJobSimulation ? x.IsInGroupJobSimulation : x.IsInGroupAll);

            foreach (var channel in channels)
            {
                // A name with an ID is split after three and six characters and only the rest is
                // translated, e.g. "ABC123Pressure" gives "ABC 123 " plus the translation of
                // "Pressure". Names of six characters or fewer are translated whole, which also
                // keeps Substring(3, 3) in range.
                string channelName = channel.IsInGroupNameWithID && channel.name.Length > 6
                    ? channel.name.Remove(3) + " " + channel.name.Substring(3, 3) + " " + dictionary.Translate(channel.name.Remove(0, 6))
                    : dictionary.Translate(channel.name);

                // Every channel gets a check box, so btnOK_Click can index customBoxes without a
                // lookup check.
                customBoxes[channel] = new CheckBox { Content = channelName, IsChecked = channel.IsCustom, Margin = new Thickness(2) };
                spCustom.Children.Add(customBoxes[channel]);

                // a channel without a known unit keeps its own
                if (channel.unit == "-" || unitConverter == null || !unitConverter.TryGetUnitParameters(channel.unit, out dravevo.UnitConverter.unitType unit)) continue;

                var cb = new ComboBox { Margin = new Thickness(2) };
                // Each entry is a pair: [0] is the unit key, kept in Tag and compared with
                // selectedUnit, and [1] is its text. If no key matches, nothing is selected.
                foreach (string[] unitName in unitConverter.GetUnitNames(unit.physicalSize))
                {
                    var item = new ComboBoxItem { Content = dictionary.ExcludeTranslation(unitName[1], unitName[0]), Tag = unitName[0] };
                    cb.Items.Add(item);
                    if (unitName[0] == channel.selectedUnit) cb.SelectedItem = item;
                }
                unitBoxes[channel] = cb;

                // Each unit row adds one grid row; the label goes in column 0 and the box in
                // column 1 of the row just added.
                gdUnits.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                var label = new Label { Content = channelName };
                Grid.SetRow(label, gdUnits.RowDefinitions.Count - 1);
                Grid.SetRow(cb, gdUnits.RowDefinitions.Count - 1);
                Grid.SetColumn(cb, 1);
                gdUnits.Children.Add(label);
                gdUnits.Children.Add(cb);
            }

            // A tag that matches no tab leaves the tab control on its default tab.
            foreach (TabItem tab in tcSettings.Items)
            {
                if ((string)tab.Tag == startTabItemTag) tcSettings.SelectedItem = tab;
            }
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            foreach (var channel in channels)
            {
                channel.IsCustom = customBoxes[channel].IsChecked == true;
                // Channels without a unit box, or whose box has nothing selected, keep their
                // selectedUnit.
                if (unitBoxes.TryGetValue(channel, out ComboBox cb) && cb.SelectedItem is ComboBoxItem item) channel.selectedUnit = (string)item.Tag;
            }
            DialogResult = true;
        }
    }
}
